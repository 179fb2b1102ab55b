using System;
using System.Windows.Forms;
using BRIDAVAN.Products.SpiderStudio.DML;
using Zendarel.Controls;

namespace BRIDAVAN.Products.SpiderShell
{
    /// <summary>
    /// SpiderShell's window: the default browser on the first tab, a box for comma-separated keywords,
    /// Run and Stop, and the log.
    /// </summary>
    public class MainForm : Form
    {
        internal readonly JQueryBrowser browser = new JQueryBrowser { Dock = DockStyle.Fill };
        internal readonly TextBox keywordBox = new TextBox { Width = 400 };
        internal readonly Button runButton = new Button { Text = "Run" };
        internal readonly Button stopButton = new Button { Text = "Stop" };
        internal readonly ListBox logList = new ListBox { Dock = DockStyle.Bottom, Height = 160 };

        private readonly TabControl tabs = new TabControl { Dock = DockStyle.Fill };
        private readonly ILogger logger;
        private readonly IBrowserManager browsers;

        public MainForm()
        {
            Text = "SpiderShell";
            Width = 900;
            Height = 700;

            var defaultPage = new TabPage("Default");
            defaultPage.Controls.Add(browser);
            tabs.TabPages.Add(defaultPage);

            var bar = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 32 };
            bar.Controls.AddRange(new Control[] { keywordBox, runButton, stopButton });

            // The filling control first: docking goes from the last control added to the first.
            Controls.AddRange(new Control[] { tabs, logList, bar });

            logger = new ListBoxLogger(logList);
            browsers = new BrowserManager(tabs);

            runButton.Click += RunButton_Click;
            // Available=false is the script's own user break; closing the window breaks it too.
            stopButton.Click += (sender, e) => browser.Available = false;
            FormClosing += (sender, e) => browser.Available = false;
        }

        /// <summary>
        /// Runs the script on the UI thread; its waits pump messages, so Stop still works. Run stays
        /// disabled meanwhile, since a second run would nest inside the first.
        /// </summary>
        private void RunButton_Click(object sender, EventArgs e)
        {
            runButton.Enabled = false;
            try
            {
                new SpiderDMLCore { Default = browser, Logger = logger, Browsers = browsers }.Run(keywordBox.Text);
            }
            catch (Exception ex)
            {
                // For instance when no program opens the written file.
                logger.Log(ex.Message, LogType.Info);
            }
            finally
            {
                runButton.Enabled = true;
            }
        }
    }
}
