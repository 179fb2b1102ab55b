/*
 * A user control that stacks an address toolbar, a status strip and a horizontal split area, with
 * a JQueryBrowser in the top panel and a multiline text box in the bottom one. The Go button turns
 * the address text into an absolute URI and assigns it to the browser's Url. When the control
 * loads, the text box's current contents become the process-wide Console input.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Zendarel.Controls
{
	/// <summary>
	/// JQuery浏览器控制台。
	/// </summary>
	public class JQueryBrowserConsole : UserControl
	{
		#region 私有字段

		private IContainer components = null;
		private ToolStrip navigateToolBar;
		private ToolStripLabel urlCaption;
		private ToolStripTextBox urlToolBarText;
		private ToolStripButton goToolBarButton;
		private StatusStrip statusBar;
		private SplitContainer splitContainer;
		private JQueryBrowser jQueryBrowser;
		private TextBox textBox;
		
		#endregion 私有字段
		
		#region 构造器和析构器的定义
		
		/// <summary>
		/// 默认的构造函数。
		/// </summary>
		public JQueryBrowserConsole()
		{
			this.components = null;

			InitializeComponent();
		}

		/// <summary>
		/// 释放所有正在使用的资源。
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// Only the designer container is disposed here; the child controls are released by
			// base.Dispose through the Controls collection.
			if(disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}
		
		#endregion 构造器和析构器的定义
		
		
		#region 组件设计器生成的代码

		/// <summary>
		/// 初始化Forms设计器支持所需的方法 - 不要
		/// 使用代码编辑器修改此方法的内容。
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(JQueryBrowserConsole));
			this.navigateToolBar = new System.Windows.Forms.ToolStrip();
			this.urlCaption = new System.Windows.Forms.ToolStripLabel();
			this.urlToolBarText = new System.Windows.Forms.ToolStripTextBox();
			this.goToolBarButton = new System.Windows.Forms.ToolStripButton();
			this.statusBar = new System.Windows.Forms.StatusStrip();
			this.splitContainer = new System.Windows.Forms.SplitContainer();
			this.jQueryBrowser = new Zendarel.Controls.JQueryBrowser();
			this.textBox = new System.Windows.Forms.TextBox();
			this.navigateToolBar.SuspendLayout();
			this.splitContainer.Panel1.SuspendLayout();
			this.splitContainer.Panel2.SuspendLayout();
			this.splitContainer.SuspendLayout();
			this.SuspendLayout();
			// 
			// navigateToolBar
			// 
			this.navigateToolBar.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.urlCaption,
            this.urlToolBarText,
            this.goToolBarButton});
			this.navigateToolBar.Location = new System.Drawing.Point(0, 0);
			this.navigateToolBar.Name = "navigateToolBar";
			this.navigateToolBar.Size = new System.Drawing.Size(842, 25);
			this.navigateToolBar.TabIndex = 0;
			this.navigateToolBar.Text = "navigateToolBar";
			// 
			// urlCaption
			// 
			this.urlCaption.Name = "urlCaption";
			this.urlCaption.Size = new System.Drawing.Size(50, 22);
			this.urlCaption.Text = "Address:";
			// 
			// urlToolBarText
			// 
			this.urlToolBarText.Name = "urlToolBarText";
			this.urlToolBarText.Size = new System.Drawing.Size(500, 25);
			// 
			// goToolBarButton
			// 
			this.goToolBarButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
			this.goToolBarButton.Image = ((System.Drawing.Image)(resources.GetObject("goToolBarButton.Image")));
			this.goToolBarButton.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.goToolBarButton.Name = "goToolBarButton";
			this.goToolBarButton.Size = new System.Drawing.Size(24, 22);
			this.goToolBarButton.Text = "Go";
			this.goToolBarButton.Click += new System.EventHandler(this.GoToolBarButton_Click);
			// 
			// statusBar
			// 
			this.statusBar.Location = new System.Drawing.Point(0, 518);
			this.statusBar.Name = "statusBar";
			this.statusBar.Size = new System.Drawing.Size(842, 22);
			this.statusBar.TabIndex = 1;
			this.statusBar.Text = "statusBar";
			// 
			// splitContainer
			// 
			this.splitContainer.Dock = System.Windows.Forms.DockStyle.Fill;
			this.splitContainer.Location = new System.Drawing.Point(0, 25);
			this.splitContainer.Name = "splitContainer";
			this.splitContainer.Orientation = System.Windows.Forms.Orientation.Horizontal;
			// 
			// splitContainer.Panel1
			// 
			this.splitContainer.Panel1.Controls.Add(this.jQueryBrowser);
			// 
			// splitContainer.Panel2
			// 
			this.splitContainer.Panel2.Controls.Add(this.textBox);
			this.splitContainer.Size = new System.Drawing.Size(842, 493);
			this.splitContainer.SplitterDistance = 359;
			this.splitContainer.TabIndex = 2;
			// 
			// jQueryBrowser
			// 
			this.jQueryBrowser.Url = new System.Uri("about:blank", System.UriKind.Absolute);
			this.jQueryBrowser.CurrentElement = null;
			this.jQueryBrowser.Dock = System.Windows.Forms.DockStyle.Fill;
			this.jQueryBrowser.HighlightEnabled = true;
			this.jQueryBrowser.HotTrackEnabled = true;
			this.jQueryBrowser.Location = new System.Drawing.Point(0, 0);
			this.jQueryBrowser.MinimumSize = new System.Drawing.Size(20, 20);
			this.jQueryBrowser.Name = "jQueryBrowser";
			this.jQueryBrowser.Size = new System.Drawing.Size(842, 359);
			this.jQueryBrowser.TabIndex = 0;
			// 
			// textBox
			// 
			this.textBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.textBox.Location = new System.Drawing.Point(0, 0);
			this.textBox.MaxLength = 9999999;
			this.textBox.Multiline = true;
			this.textBox.Name = "textBox";
			this.textBox.Size = new System.Drawing.Size(842, 130);
			this.textBox.TabIndex = 0;
			// 
			// BrowserConsole
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.splitContainer);
			this.Controls.Add(this.statusBar);
			this.Controls.Add(this.navigateToolBar);
			this.Name = "BrowserConsole";
			this.Size = new System.Drawing.Size(842, 540);
			this.Load += new System.EventHandler(this.BrowserConsole_Load);
			this.navigateToolBar.ResumeLayout(false);
			this.navigateToolBar.PerformLayout();
			this.splitContainer.Panel1.ResumeLayout(false);
			this.splitContainer.Panel2.ResumeLayout(false);
			this.splitContainer.Panel2.PerformLayout();
			this.splitContainer.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion 组件设计器生成的代码

		
		#region 事件处理函数
		private void GoToolBarButton_Click(object sender, EventArgs e)
		{
			// Text that is not an absolute URI, including an empty address bar,
			// does not navigate.
			Uri uri;
			if(Uri.TryCreate(this.urlToolBarText.Text, UriKind.Absolute, out uri))
			{
				this.jQueryBrowser.Url = uri;
			}
		}
		
		/// <summary>
		/// The reader takes a snapshot of the text at load time, so text typed later never reaches
		/// Console.In, and the replacement applies to the whole process.
		/// </summary>
		private void BrowserConsole_Load(object sender, EventArgs e)
		{
			// 将TextBox中的内容作为Console.In的内容
			Console.SetIn(new System.IO.StringReader(this.textBox.Text));
		}
		#endregion 事件处理函数
	}
}
