/*
 * Extends the WinForms WebBrowser so a page can be queried and waited on through jQuery. After
 * each load, OnDocumentCompleted injects jQuery through HtmlHelper, replaces window.alert, confirm
 * and open according to the suppression flags, and hooks mouse-over so the hovered element becomes
 * CurrentElement and is highlighted. Navigate, Refresh, the Url setter and OnNavigating call
 * Reset, which clears JDocumentReady and the current element; OnDocumentCompleted sets the flag
 * again once ReadyState is Complete. The Ready overloads poll that flag, or jQuery selections,
 * while pumping the calling thread's message queue with Application.DoEvents. Diagnostics go out
 * through RaiseLog, and selection failures through OnError.
 */
#pragma warning disable 1591

namespace Zendarel.Controls
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Drawing;
	using System.Text.RegularExpressions;
	using System.Windows.Forms;
	using System.Threading;
	using Zendarel.Helpers;
	using Zendarel.Exceptions;

	public class JQueryBrowser: WebBrowser
	{
		private const string m_AboutBlank = "about:blank";
		private const string m_HighlightElementId = "zendarel_highlight_div";
		private IContainer components = null;
		private int m_intAlerts = 0;
		private Dictionary<string, string> m_BookMarks = new Dictionary<string, string>();
		private bool m_HighLight = true;
		private bool m_CaptureNewWindow = false;
		private JHtmlElement m_CurrentElement = null;
		private bool m_AlertSuppressed = false;
		private bool m_ConfirmSuppressed = false;
		private bool m_WindowOpenSuppressed = false;
		private bool m_Available = true;
		private bool m_HotTrackEnabled = false;
		private bool m_JDocumentReady = false;

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.SuspendLayout();
			// 
			// JQueryBrowser
			// 
			this.Size = new System.Drawing.Size(592, 424);
			this.ResumeLayout(false);
		}

		public bool AlertSuppressed
		{
			get { return m_AlertSuppressed; }
			set { m_AlertSuppressed = value; }
		}

		public bool ConfirmSuppressed
		{
			get { return m_ConfirmSuppressed; }
			set { m_ConfirmSuppressed = value; }
		}

		public bool WindowOpenSuppressed
		{
			get { return m_WindowOpenSuppressed; }
			set { m_WindowOpenSuppressed = value; }
		}

		public bool HotTrackEnabled
		{
			get { return m_HotTrackEnabled; }
			set { m_HotTrackEnabled = value; }
		}

		public bool HighlightEnabled
		{
			get
			{
				return m_HighLight;
			}
			set
			{
				m_HighLight = value;
				if (CurrentElement != null)
				{
					CurrentElement.Highlight(HighlightEnabled);
				}
			}
		}

		public JHtmlElement CurrentElement
		{
			get { return m_CurrentElement; }
			set
			{
				// The change handler runs on every assignment, even when the same element is set
				// again, so highlighting is redone and CurrentElementChanged is raised each time.
				m_CurrentElement = value;
				OnCurrentElementChanged();
			}
		}

		public bool CaptureNewWindow
		{
			get { return m_CaptureNewWindow; }
			set
			{
				m_CaptureNewWindow = value;
			}
		}

		public event EventHandler AvailableStatusChanged;

		public bool Available
		{
			get { return m_Available; }

			set
			{
				// AvailableStatusChanged is raised only on a real change, but Stop below runs on
				// every assignment of false, even when the control was already unavailable.
				if (value != m_Available)
				{
					m_Available = value;

					if (AvailableStatusChanged != null)
					{
						AvailableStatusChanged(this, new EventArgs());
					}
				}

				if (!m_Available)
				{
					this.Stop();
				}
			}
		}

		public event EventHandler<ExceptionEventArgs> OnError;
		public JQueryBrowser()
		{
			components = null;
			// These setters run their logic: CurrentElement is still null, so nothing is
			// highlighted, and Available already equals true, so no event is raised and Stop is
			// not called.
			HighlightEnabled = true;
			HotTrackEnabled = true;
			Available = true;

			AlertSuppressed = false;
			ConfirmSuppressed = false;
			WindowOpenSuppressed = false;
		}

		public event EventHandler CurrentElementChanged;

		private void OnCurrentElementChanged()
		{
			//重绘边框
			if (CurrentElement != null)
			{
				CurrentElement.Highlight(HighlightEnabled);
			}

			if (CurrentElementChanged != null)
			{
				CurrentElementChanged(this, new EventArgs());
			}
		}

		public bool JDocumentReady
		{
			get { return m_JDocumentReady; }
			private set { m_JDocumentReady = value; }
		}

		public new void Navigate(string urlString, bool newWindow)
		{
			Reset();
			base.Navigate(urlString, newWindow);
		}

		public new void Navigate(string urlString)
		{
			Navigate(urlString, false);
		}

		/// <summary>
		/// When the active element has an href, cancels the pop-up and loads that href in this control instead.
		/// </summary>
		protected override void OnNewWindow(CancelEventArgs e)
		{
			if (CaptureNewWindow)
			{
				HtmlElement active = this.Document.ActiveElement;
				string url = active == null ? null : active.GetAttribute("href");
				if (string.IsNullOrEmpty(url))
				{
					base.OnNewWindow(e);
					return;
				}
				e.Cancel = true;
				// This goes through the Navigate override, so Reset runs before the captured href
				// loads in this control.
				this.Navigate(url);
			}
			else
			{
				base.OnNewWindow(e);
			}
		}

		public override void Refresh()
		{
			Refresh(WebBrowserRefreshOption.Completely);
		}

		public new void Refresh(WebBrowserRefreshOption opt)
		{
			Reset();
			base.Refresh(opt);
			Log("Refresh {0} ...", Url);
		}

		public new void Stop()
		{
			base.Stop();
			Log("清除导航中的所有元素...");
		}

		public new Uri Url
		{
			get { return base.Url; }

			set
			{
				Reset();
				base.Url = value;
				Log("Url Set {0} ...", value);
			}
		}

		protected override void OnNavigating(WebBrowserNavigatingEventArgs e)
		{
			// When unavailable, Reset and base.OnNavigating are skipped, so Navigating subscribers
			// are not notified, but e.Cancel is not set and the navigation itself still proceeds.
			if (Available)
			{
				Reset();
				base.OnNavigating(e);
			}
			Log("OnNavigating {0} : {1} ...", e.Url, ReadyState);
		}

		protected override void OnDocumentCompleted(WebBrowserDocumentCompletedEventArgs e)
		{
			base.OnDocumentCompleted(e);
			Log("OnDocumentCompleted {0}: {1} ...", e.Url, ReadyState);

			// DocumentCompleted can fire once per frame, so this injection repeats for each one,
			// while JDocumentReady is set only when the whole control reports Complete.
			HtmlHelper.RegisterJQuery(Document);
			Log("HtmlHelper.RegisterJQuery: {0} ...", e.Url);

			//register callback function as a html element
			HtmlElement headElement = Document.CreateElement(
				string.Format("<script type='text/javascript'>{0}</script>", "function OnJavaScriptAlert (txt) { }"));
			Document.Body.AppendChild(headElement);
			Document.MouseOver += OnDocumentMouseOver;

			// Alert redirection is registered before the suppression steps, so when
			// AlertSuppressed is set, the empty function installed below replaces it.
			HtmlHelper.RegisterScript(Document, "jquery alert", string.Format("window.alert = function(txt) {{ {0}.OnJavaScriptAlert(txt); }};", HtmlHelper.m_JQueryNoConflict));

			if (AlertSuppressed)
			{
				HtmlHelper.Execute(Document, "window.alert = function(txt) { }");
				Log("window.alert SuppressAlerts");
			}
			if (ConfirmSuppressed)
			{
				// Returning true makes every confirm dialog count as accepted without being shown.
				HtmlHelper.Execute(Document, "window.confirm = function(txt) { return true; }");
				Log("window.confirm ConfirmSuppressed");
			}
			if (WindowOpenSuppressed)
			{
				HtmlHelper.Execute(Document, "window.open = function(txt) { }");
				Log("window.open WindowOpenSuppressed");
			}

			if (this.ReadyState == WebBrowserReadyState.Complete)
			{
				JDocumentReady = true;

				Log("JDocumentReady = true: {0} : {1} ...", e.Url, ReadyState);
			}
		}

		private void OnDocumentMouseOver(object sender, HtmlElementEventArgs e)
		{
			if (HotTrackEnabled &&
				(e.ToElement != null))
			{
				// After Reset, HotTrackEnabled is false, so hover tracking stays off until a
				// caller enables it again.
				CurrentElement = new JHtmlElement(e.ToElement, this);
			}
		}

		public List<JQueryContext> SelectNodes(string jQueryExpression)
		{
			var rst = new List<JQueryContext>();

			try
			{
				if (!Available)
				{
					return rst;
				}

				// The expression is pasted raw between the parentheses, so a selector must carry
				// its own JavaScript quotes: passing 'a' with quotes yields alias('a').
				var node = HtmlHelper.Select(this.Document, string.Format("{0}({1})", HtmlHelper.m_JQueryNoConflict, jQueryExpression));
				if (node != null)
				{
					// The result is a script object, so length and Item are read through
					// late-bound reflection rather than typed members.
					var length = node.GetType().InvokeMember(
						"length",
						System.Reflection.BindingFlags.GetProperty,
						null,
						node,
						new Object[] { });
					if (length != null)
					{
						//获取值
						int iLength = int.Parse(length.ToString());
						for (int i = 0; i < iLength; i++)
						{
							var item = node.GetType().InvokeMember(
								"Item",
								System.Reflection.BindingFlags.InvokeMethod,
								null,
								node,
								new Object[] { i });
							// Each context keeps an expression that re-addresses its element, for
							// example alias('a')[2] for the third match.
							var ocsNamespace = string.Format("{0}({1})[{2}]", HtmlHelper.m_JQueryNoConflict, jQueryExpression, i);

							rst.Add(new JQueryContext(this.Document, ocsNamespace, item));
						}
					}
				}

				Log("SelectNodes: Found {0} items with {1} at {2} ...", rst.Count, HtmlHelper.m_JQueryNoConflict, jQueryExpression);
			}
			catch (Exception e)
			{
				// A failure part-way returns the contexts gathered so far instead of throwing.
				Log("SelectNodes: Found {0} items with => {1} <= on {2} ...", rst.Count, e.Message, jQueryExpression);
				if (OnError != null)
				{
					OnError(this, new ExceptionEventArgs { Error = e });
				}
			}

			return rst;
		}
		public JQueryContext SelectSingleNode(string jQueryExpression)
		{
			// The placeholder has a null Document and comes back when the control is unavailable
			// or nothing matches; an empty expression returns null instead.
			JQueryContext node = new JQueryContext(null, "");

			try
			{
				if (!Available)
				{
					return node;
				}

				if (string.IsNullOrEmpty(jQueryExpression))
				{
					node = null;
				}
				else
				{
					var nodes = SelectNodes(jQueryExpression);
					if (nodes.Count > 0)
					{
						node = nodes[0];
					}
				}

				Log("SelectSingleNode: Found {0} items with => {1} ...", node == null ? 0 : 1, jQueryExpression);
			}
			catch (Exception ex)
			{
				Log("SelectSingleNode: {0} with => {1} ...", ex.Message, jQueryExpression);
				if (OnError != null)
				{
					OnError(this, new ExceptionEventArgs { Error = ex });
				}
			}
			return node;
		}

		public void Ready()
		{
			// This passes double.MaxValue, so there is no effective timeout, and the result is
			// discarded.
			Ready(double.MaxValue);
		}

		public bool Ready(double timeoutSeconds)
		{
			DateTime started = DateTime.Now;

			//Ready如果没有元素，会无限期地等下去，建议用下面的Ready方法
			while (!JDocumentReady)
			{
				Application.DoEvents();
				Thread.Sleep(10);

				// The elapsed time is checked every 10 ms, after messages have been pumped, so a
				// timeout is detected within about one poll of its limit.
				if ((DateTime.Now - started).TotalSeconds > timeoutSeconds)
				{
					Log("Ready [{0}s] ...", timeoutSeconds);
					return false;
				}

				//避免后续的浏览器事件执行
				if (!Available)
				{
					return false;
				}
			}

			Log("Ready [OK] ...");
			return true;
		}

		public bool Ready(string jQueryExpression, double timeoutSeconds = double.MaxValue)
		{
			// This checker rejects the placeholder context returned when nothing matched, because
			// that context has a null Document.
			return Ready(jQueryExpression, new JQueryContextChecker(delegate(JQueryContext context) { return context.Document != null; }), timeoutSeconds);
		}

		public bool Ready(string jQueryExpression, string regexString)
		{
			return Ready(jQueryExpression, regexString, double.MaxValue);
		}

		public bool Ready(string jQueryExpression, string regexString, double timeoutSeconds)
		{
			// Regex.Match is unanchored, so any partial match in the element text satisfies the
			// check.
			return Ready(jQueryExpression, new JQueryContextChecker(delegate(JQueryContext context) { return Regex.Match(context.Text(), regexString).Success; }), timeoutSeconds);
		}

		public bool Ready(string jQueryExpression, JQueryContextChecker checker, double timeoutSeconds)
		{
			DateTime started = DateTime.Now;

			while ((DateTime.Now - started).TotalSeconds <= timeoutSeconds)
			{
				try
				{
					// Semicolons separate alternative expressions. For "'#a';'#b'", each is tried
					// in order, and the first whose context passes the checker ends the wait with
					// true.
					var jQueryArray = jQueryExpression.Split(new char[]{';'});
					foreach (var jqueryExpressionItem in jQueryArray)
					{
						var context = SelectSingleNode(jqueryExpressionItem);
						if (context != null)
						{
							if (checker(context))
							{
								Log("ReadyExpectingText [OK] ...");
								return true;
							}
						}

						//避免后续的浏览器事件执行
						if (!Available)
						{
							return false;
						}
					}
				}
				catch { }

				Application.DoEvents();
				Thread.Sleep(10);
			}

			Log("ReadyExpectingText [{0}s] ...", timeoutSeconds);

			return false;
		}

		public void Reset()
		{
			JDocumentReady = false;
			// The field is written directly, bypassing the HighlightEnabled setter, so the
			// previous element is not asked to change its highlight before CurrentElement is
			// cleared.
			m_HighLight = false;
			HotTrackEnabled = false;
			// Assigning null still raises CurrentElementChanged, so listeners see the selection
			// cleared on every navigation.
			CurrentElement = null;
			Log("Reset ok ...");
		}

		public delegate bool JQueryContextChecker(JQueryContext context);

		#region "Log"

		// Declare the event.
		public event JQueryBrowser.RaiseLogEventHandler RaiseLog;
		public delegate void RaiseLogEventHandler(object sender, JQueryBrowserLogEventArgs e);

		//Raise the event in a "safe way"
		private void Log(string msg)
		{
			if (RaiseLog != null)
			{
				RaiseLog(this, new JQueryBrowserLogEventArgs(msg));
			}
		}

		/// <summary>
		/// Calls with no format arguments bind to the single-string overload, so text containing
		/// braces is not passed through String.Format.
		/// </summary>
		private void Log(string msg, params object[] args)
		{
			Log(String.Format(msg, args));
		}

		#endregion

		#region "Bookmarks"

		public void SetBookmark(string name)
		{
			// Url can be null before any navigation, and OriginalString is then dereferenced on
			// null.
			string urlString = Url.OriginalString;

			// Setting an existing name replaces its URL, so each name holds at most one bookmark.
			if (m_BookMarks.ContainsKey(name))
			{
				m_BookMarks[name] = urlString;
			}
			else
			{
				m_BookMarks.Add(name, urlString);
			}
		}

		public void GotoBookmark(string name)
		{
			// An unknown name throws KeyNotFoundException from the dictionary indexer.
			string urlString = m_BookMarks[name];

			this.Navigate(urlString);
		}

		public void ClearBookmarks()
		{
			m_BookMarks.Clear();
		}

		public Dictionary<string, string> GetBookmarks()
		{
			// Callers receive the live dictionary rather than a copy, so their changes alter the
			// stored bookmarks.
			return m_BookMarks;
		}

		#endregion
	}
}
