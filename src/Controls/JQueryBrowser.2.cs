using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Zendarel.Exceptions;
using Zendarel.Helpers;

namespace Zendarel.Controls
{
    /// <summary>
    /// This class wraps WebBrowser, and holds extra features.
    /// </summary>
    public class JQueryBrowser : WebBrowser
    {
        #region for designer
        /// <summary>
        /// for designer
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// for designer
        /// </summary>
        void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // JQueryBrowser
            // 
            this.Size = new System.Drawing.Size(592, 424);
            this.ResumeLayout(false);

        }

        /// <summary>
        /// for designer
        /// </summary>
        System.ComponentModel.IContainer components = null;

        #endregion

        /// <summary>
        /// avoid invalid url of browser itself and webpage without document
        /// </summary>
        const string DEF_ABOUT_BLANK = "about:blank";

        /// <summary>
        /// CSS class for highlight only
        /// </summary>
        internal const string JQUERY_SELECTED_CLASS = "zendarel_highlight_div";

        /// <summary>
        /// If true, WebBrowser will not report the errors encountered while navigating.
        /// </summary>
        public bool AlertSuppressed { get; set; }

        /// <summary>
        /// If true, JavaScript confirm will return true forcibly.
        /// </summary>
        public bool ConfirmSuppressed { get; set; }

        /// <summary>
        /// If true, WebBrowser will ignore new window creation.
        /// </summary>
        public bool WindowOpenSuppressed { get; set; }

        #region HotTrack
        /// <summary>
        /// Assigns whether user can specify element with MouseOver event
        /// HotTrackEnabled and CurrentElement are used to enable users to specify an arbitrary html element with that conditional.
        /// </summary>
        public bool HotTrackEnabled { get; set; }

        /// <summary>
        /// Highlight style of the current element
        /// </summary>
        private bool m_HighlightEnabled;

        /// <summary>
        /// Assigns whether the current element is highlighted
        /// HotTrackEnabled and CurrentElement are used to enable users to specify an arbitrary html element with that conditional.
        /// </summary>
        public bool HighlightEnabled
        {
            get { return m_HighlightEnabled; }
            set
            {
                m_HighlightEnabled = value;
                if (CurrentElement != null) CurrentElement.Highlight(HighlightEnabled);
            }
        }

        /// <summary>
        /// Set only through CurrentElement, so every assignment re-applies the highlight and raises
        /// CurrentElementChanged.
        /// </summary>
        private JHtmlElement m_CurrentElement;

        /// <summary>
        /// HTML Element currently highlighted
        /// HotTrackEnabled and CurrentElement are used to enable users to specify an arbitrary html element with that conditional.
        /// </summary>
        public JHtmlElement CurrentElement
        {
            get { return m_CurrentElement; }
            set
            {
                m_CurrentElement = value;
                // There is no equality check, so assigning the same element, or null, still raises
                // CurrentElementChanged.
                OnCurrentElement();
            }
        }
        #endregion

        /// <summary>
        /// When navigate to a new window in a browser, set the current browser into that window
        /// </summary>
        public bool CaptureNewWindow { get; set; }

        /// <summary>
        /// AvailableStatusChanged event handler
        /// </summary>
        public event EventHandler AvailableStatusChanged;

        private bool m_Available = true;
        /// <summary>
        /// If set false, this browser behaves inactive
        /// </summary>
        public bool Available
        {
            get { return m_Available; }
            set
            {
                // AvailableStatusChanged is raised only when the value actually changes.
                if (value != m_Available) // status changed
                {
                    m_Available = value;
                    if (AvailableStatusChanged != null) AvailableStatusChanged(this, new EventArgs());
                }
                // Stop runs on every assignment of false, even when the browser was already
                // unavailable.
                if (!m_Available) Stop();
            }
        }

        /// <summary>
        /// JQueryBrowser fires this event when an exception occurs
        /// </summary>
        public event EventHandler<ExceptionEventArgs> OnError;

        /// <summary>
        /// Initializes a new instance of the <see cref="JQueryBrowser"/> class.
        /// </summary>
        public JQueryBrowser()
        {
            components = null;

            m_HighlightEnabled = true;

            HighlightEnabled = true;
            HotTrackEnabled = true;

            Available = true;
            AlertSuppressed = false;
            ConfirmSuppressed = false;
            WindowOpenSuppressed = false;
        }

        /// <summary>
        /// When currentElement is changed, do something(draw frame, for example).
        /// </summary>
        public event EventHandler CurrentElementChanged;

        /// <summary>
        /// Calls the events when the current element changed
        /// </summary>
        private void OnCurrentElement()
        {
            // do some visual operation
            if (CurrentElement != null) CurrentElement.Highlight(HighlightEnabled);

            // call the event
            if (CurrentElementChanged != null) CurrentElementChanged(this, new EventArgs());
        }

        /// <summary>
        /// Flag for the document loaded at the browser component(not in jQuery and HtmlDocument)
        /// This flag is usefull when call Ready().
        /// </summary>
        private bool m_JDocumentReady = false;

        /// <summary>
        /// Gets if the document ready to use jQuery.
        /// </summary>
        public bool JDocumentReady
        {
            get { return m_JDocumentReady; }
            private set { m_JDocumentReady = value; }
        }

        /// <summary>
        /// replacement for Navigate
        /// </summary>
        /// <param name="urlString"></param>
        /// <param name="newWindow"></param>
        public new void Navigate(string urlString, bool newWindow)
        {
            // Reset clears JDocumentReady before the navigation starts, so Ready() waits for the
            // new page rather than returning on the old one. It also clears the current element
            // and turns hot tracking and highlighting off.
            Reset();
            base.Navigate(urlString, newWindow);
        }

        /// <summary>
        /// replacement for Navigate
        /// </summary>
        /// <param name="urlString"></param>
        public new void Navigate(string urlString)
        {
            Navigate(urlString, false);
        }

        /// <summary>
        /// When a new window opened, capture it into this browser
        /// </summary>
        /// <param name="e"></param>
        protected override void OnNewWindow(CancelEventArgs e)
        {
            if (CaptureNewWindow)
            {
                // CancelEventArgs carries no target URL. When the focused element has an href, the
                // separate window is cancelled and that URL is loaded here instead.
                var active = this.Document == null ? null : this.Document.ActiveElement;
                var url = active == null ? null : active.GetAttribute("href");
                if (string.IsNullOrEmpty(url))
                {
                    base.OnNewWindow(e);
                    return;
                }
                e.Cancel = true;
                Navigate(url);
            }
            else
            {
                base.OnNewWindow(e);
            }
        }

        /// <summary>
        /// clears the visual presentation of the document and reloads the current page.
        /// </summary>
        public override void Refresh()
        {
            Refresh(WebBrowserRefreshOption.Completely);
        }

        /// <summary>
        /// clears the visual presentation of the document and reloads the current page using the specified reload option.
        /// </summary>
        /// <param name="opt"></param>
        public new void Refresh(WebBrowserRefreshOption opt)
        {
            // Reset comes before the reload so Ready() waits for the reloaded document.
            Reset();
            base.Refresh(opt);
            RaiseLogEventHandlerLog("HtmlBrowser.Refresh(): {0}", Url);
        }

        /// <summary>
        /// stops opening the current page in the Web browser control.
        /// </summary>
        public new void Stop()
        {
            base.Stop();
            RaiseLogEventHandlerLog("HtmlBrowser.Stop()");
        }

        /// <summary>
        /// Gets or sets the URL of the current document.
        /// </summary>
        public new Uri Url
        {
            get { return base.Url; }
            set
            {
                // Reset comes before assigning the new address, for the same reason as in
                // Navigate.
                Reset();
                base.Url = value;
                RaiseLogEventHandlerLog("HtmlBrowser.Url: {0}", value);
            }
        }

        /// <summary>
        /// The event handler the WebBrowser fires before navigating
        /// </summary>
        /// <param name="e"></param>
        protected override void OnNavigating(WebBrowserNavigatingEventArgs e)
        {
            if (Available)
            {
                // This also covers navigations started by the page itself, such as links or
                // scripts, not only calls to Navigate. While unavailable, the Navigating event is
                // not raised but the navigation is not cancelled here.
                Reset();
                base.OnNavigating(e);
            }
            RaiseLogEventHandlerLog("HtmlBrowser.OnNavigating(): {0}   readyState: {1}", e.Url, this.ReadyState);
        }

        /// <summary>
        /// Registers the jQuery and helper elements here
        /// </summary>
        /// <param name="e"></param>
        protected override void OnDocumentCompleted(WebBrowserDocumentCompletedEventArgs e)
        {
            base.OnDocumentCompleted(e);
            RaiseLogEventHandlerLog("HtmlBrowser.OnDocumentCompleted():  {0}   readyState: {1}", e.Url, this.ReadyState);

            HtmlHelper.RegisterJQuery(Document);

            RaiseLogEventHandlerLog("HtmlBrowser.OnDocumentCompleted():  {0}  did register jquery", e.Url);

            // The body is assumed to exist at this point; an empty div carrying the highlight
            // class is appended to it.
            var testElement = Document.CreateElement(string.Format("<div class='{0}'></div>", JQUERY_SELECTED_CLASS));
            Document.Body.AppendChild(testElement);

            Document.MouseOver += new HtmlElementEventHandler
            (
                delegate(object a, HtmlElementEventArgs b)
                {
                    // ToElement is the element the pointer moves onto and is null when it leaves
                    // the document. Each mouse-over creates a new JHtmlElement, so
                    // CurrentElementChanged fires on every move.
                    if (HotTrackEnabled && b.ToElement != null)
                        CurrentElement = new JHtmlElement(b.ToElement, this);
                }
            );

            // This must follow RegisterJQuery. The page's own $ is handed back, and jQuery stays
            // reachable under the m_JQueryNoConflict name that SelectNodes builds its script with.
            HtmlHelper.RegisterScript(Document, "noconflict", string.Format("{0} = jQuery.noConflict(false);", HtmlHelper.m_JQueryNoConflict));

            // These overrides are installed only after the document completes, so script that ran
            // during loading still saw the original functions. The flags are read on each
            // completion, so a change takes effect with the next loaded document.
            if (AlertSuppressed)
            {
                HtmlHelper.Execute(Document, "window.alert = function(){ return true; };");
                RaiseLogEventHandlerLog("document.alert = function(){ return true; }");
            }

            if (ConfirmSuppressed)
            {
                HtmlHelper.Execute(Document, "window.confirm = function(msg){ return true; };");
                RaiseLogEventHandlerLog("document.confirm= function(){ return true; }");
            }

            if (WindowOpenSuppressed)
            {
                HtmlHelper.Execute(Document, "window.open = function(msg){ return null; };");
                RaiseLogEventHandlerLog("window.open= function(){ return null; }");
            }

            // DocumentCompleted can fire more than once per page, for example once per frame.
            // JDocumentReady is set only when the whole browser reports Complete.
            if (ReadyState == WebBrowserReadyState.Complete)
            {
                JDocumentReady = true;
                RaiseLogEventHandlerLog("HtmlBrowser.OnDocumentCompleted():  {0}   Document Loaded   readyState: {1}", e.Url, this.ReadyState);
            }
        }

        /// <summary>
        /// Selects html elements with regard to the jQueryExpression
        /// </summary>
        /// <param name="jQueryExpression"></param>
        /// <returns></returns>
        public List<JQueryContext> SelectNodes(string jQueryExpression)
        {
            var Matches = new List<JQueryContext>();

            #region Select
            try
            {
                // if not available, return blank list
                if (!Available) return Matches;

                var escaped = (jQueryExpression ?? "").Replace("'", "\\'");
                var coll = HtmlHelper.Select(Document, string.Format("{0}._live('{1}')", HtmlHelper.m_JQueryNoConflict, escaped));
                if (coll != null)
                {
                    // The result is a script object, so Length and Item are read by late binding.
                    var length = coll.GetType().InvokeMember("Length", BindingFlags.GetProperty, null, coll, new object[] { });
                    if (length != null)
                    {
                        var ct = int.Parse(length.ToString());

                        for (int i = 0; i < ct; i++)
                        {
                            object elem = coll.GetType().InvokeMember("Item", BindingFlags.InvokeMethod, null, coll, new object[] { i });
                            // Each match keeps an indexed expression so JQueryContext can select
                            // that element again later. For example, the third match of "div.a"
                            // becomes "<alias>._live('div.a')[2]".
                            var jquery = string.Format("{0}._live('{1}')[{2}]", HtmlHelper.m_JQueryNoConflict, escaped, i);
                            Matches.Add(new JQueryContext(Document, jquery, elem));
                        }
                    }
                }

                RaiseLogEventHandlerLog("Selected elements. found:{0} jquery:{1}._live().  selector:{2}", Matches.Count, HtmlHelper.m_JQueryNoConflict, jQueryExpression);
            }
            catch (Exception exception)
            {
                // The list is never null. On an error it holds whatever matches were added before
                // the exception.
                RaiseLogEventHandlerLog("Selected elements. found:{0} error:{1}.  selector:{2}", Matches.Count, exception.Message, jQueryExpression);

                if (OnError != null)
                {
                    OnError(this, new ExceptionEventArgs { Error = exception });
                }
            }
            #endregion
            return Matches;
        }

        /// <summary>
        /// Select a single html element with regard to the jQueryExpression.
        /// </summary>
        /// <param name="jQueryExpression"></param>
        /// <returns></returns>
        public JQueryContext SelectSingleNode(string jQueryExpression)
        {
            // This placeholder has no document and is returned when the browser is unavailable,
            // nothing matches, or an error occurs. Only a null or empty expression yields null.
            JQueryContext context = new JQueryContext(null, "");

            try
            {
                if (!Available)
                    return context;

                if (string.IsNullOrEmpty(jQueryExpression))
                {
                    context = null;
                }
                else
                {
                    System.Collections.Generic.List<JQueryContext> matches = SelectNodes(jQueryExpression);
                    if (matches.Count > 0)
                    {
                        context = matches[0];
                    }
                }

                RaiseLogEventHandlerLog("Selected elements. found:{0} selector:{1}.", context == null || context.IsEmpty() ? 0 : 1, jQueryExpression);
            }
            catch (Exception ex)
            {
                RaiseLogEventHandlerLog("Selected elements. error:{0} selector:{1}.", ex.Message, jQueryExpression);

                if (OnError != null)
                {
                    OnError(this, new ExceptionEventArgs { Error = ex });
                }
            }
            return context;
        }

        /// <summary>
        /// wait for the document completion
        /// </summary>
        public void Ready()
        {
            // With double.MaxValue the wait ends only when the document is ready or Available
            // turns false.
            Ready(double.MaxValue);
        }

        /// <summary>
        /// wait for the document completion
        /// </summary>
        /// <param name="timeoutSeconds">timeout in seconds</param>
        /// <returns></returns>
        public bool Ready(double timeoutSeconds)
        {
            DateTime start = DateTime.Now;
            // DoEvents pumps messages because DocumentCompleted is delivered on this UI thread;
            // sleeping alone would never see the flag change. Other handlers may run re-entrantly
            // during the wait. If the document is already ready, this returns true at once.
            while (!this.JDocumentReady)
            {
                Application.DoEvents();
                Thread.Sleep(10);

                // check timeout
                if ((DateTime.Now - start).TotalSeconds > timeoutSeconds)
                {
                    RaiseLogEventHandlerLog("Exited from Ready(double timeoutSeconds) because of timeout. {0}", timeoutSeconds);
                    return false;
                }

                // if not available, return
                if (!Available) return false;
            }
            RaiseLogEventHandlerLog("Exit from Ready()");
            return true;
        }

        /// <summary>
        /// if any element matched the condition of jQueryExpression, wait for the document completion
        /// </summary>
        /// <param name="jQueryExpression"></param>
        /// <param name="timeoutSeconds"></param>
        /// <returns></returns>
        public bool Ready(string jQueryExpression, double timeoutSeconds = double.MaxValue)
        {
            // The placeholder returned by SelectSingleNode has no document, so HasDocument counts
            // only real matches.
            return Ready(jQueryExpression, HasDocument, timeoutSeconds);
        }

        /// <summary>
        /// Checks whether the context belongs to a document
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        private static bool HasDocument(JQueryContext context)
        {
            return context.Document != null;
        }

        /// <summary>
        /// if any element matched the condition of jQueryExpression, and the element's text matched with the given regular expression, wait for the document completion
        /// </summary>
        /// <param name="jQueryExpression"></param>
        /// <param name="regexString"></param>
        /// <returns></returns>
        public bool Ready(string jQueryExpression, string regexString)
        {
            return Ready(jQueryExpression, regexString, double.MaxValue);
        }

        /// <summary>
        /// if any element matched the condition of jQueryExpression, and the element's text matched with the given regular expression, wait for the document completion
        /// </summary>
        /// <param name="jQueryExpression"></param>
        /// <param name="regexString"></param>
        /// <param name="timeoutSeconds"></param>
        /// <returns></returns>
        public bool Ready(string jQueryExpression, string regexString, double timeoutSeconds)
        {
            // Only the first element of each sub-expression is tested against the pattern.
            var regex = new Regex(regexString);
            return Ready(jQueryExpression, context => regex.Match(context.Text()).Success, timeoutSeconds);
        }

        /// <summary>
        /// JQueryContext check delegate
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public delegate bool JQueryContextChecker(JQueryContext context);

        /// <summary>
        /// if any element matched the condition of jQueryExpression, and the element's text matched with the given regular expression, wait for the document completion
        /// </summary>
        /// <param name="jQueryExpression"></param>
        /// <param name="checker"></param>
        /// <returns></returns>
        public bool Ready(string jQueryExpression, JQueryContextChecker checker, double timeoutSeconds)
        {
            // Unlike Ready(double), this does not look at JDocumentReady, so it can succeed before
            // the page has finished loading.
            if (jQueryExpression == null) throw new ArgumentNullException("jQueryExpression");
            DateTime start = DateTime.Now;
            // The timeout is checked only between full passes, so the total wait can exceed it by
            // one pass plus the pause.
            while ((DateTime.Now - start).TotalSeconds <= timeoutSeconds)
            {
                try
                {
                    // Alternatives are separated by ';'. For "div.a;span.b", each is tried in
                    // order and the first passing element ends the wait. A selector that itself
                    // contains ';' cannot be used here.
                    string[] exprs = jQueryExpression.Split(';');

                    foreach (var expr in exprs)
                    {
                        JQueryContext element = SelectSingleNode(expr);
                        if (element != null)
                        {
                            if (checker(element))
                            {
                                RaiseLogEventHandlerLog("Exit from Ready(string jQueryExpression, Regex regex, double timeoutSeconds) -- found matches");
                                return true;
                            }
                        }

                        // check - user break?
                        if (!Available) return false;
                    }
                }
                catch { }
                // Exceptions from selection or the checker are swallowed above, and the pass is
                // retried after this pause.
                Application.DoEvents();
                Thread.Sleep(10);
            }
            RaiseLogEventHandlerLog("Exit from Ready(string jQueryExpression, Regex regex, double timeoutSeconds) -- found no match before timeout in {0} seconds.", timeoutSeconds);
            return false;
        }

        /// <summary>
        /// Reset everything
        /// </summary>
        public void Reset()
        {
            JDocumentReady = false;
            // The backing field is written so the current element is not re-highlighted.
            // CurrentElementChanged is still raised on every Reset, and so on every navigation.
            m_HighlightEnabled = false;
            HotTrackEnabled = false;
            CurrentElement = null;
            RaiseLogEventHandlerLog("Reset browser.");
        }

        public delegate void RaiseLogEventHandler(object sender, JQueryBrowserLogEventArgs e);

        /// <summary>
        /// JQueryBrowser log event handler
        /// </summary>
        public event RaiseLogEventHandler RaiseLog;

        /// <summary>
        /// A call with only a string binds to this overload instead of the params one and skips
        /// string.Format. That lets messages containing braces, such as the script text logged in
        /// OnDocumentCompleted, be logged as-is.
        /// </summary>
        private void RaiseLogEventHandlerLog(string arg)
        {
            if (RaiseLog != null)
                RaiseLog(this, new JQueryBrowserLogEventArgs(arg));
        }

        private void RaiseLogEventHandlerLog(string env, params object[] args)
        {
            RaiseLogEventHandlerLog(string.Format(env, args));
        }

        Dictionary<string, string> bookmarks = new Dictionary<string, string>();

        /// <summary>
        /// set a navigating point
        /// </summary>
        /// <param name="name"></param>
        public void SetBookmark(string name)
        {
            // Url must be set here. OriginalString keeps the address as given; for example, '|' is
            // not escaped to %7C.
            string url = Url.OriginalString; // save original, not escaped. e.g. '|' stay as same

            // An existing name is overwritten with the current address.
            if (bookmarks.ContainsKey(name))
                bookmarks[name] = url;
            else
                bookmarks.Add(name, url);
        }

        /// <summary>
        /// Navigate to a navigating point
        /// </summary>
        /// <param name="name"></param>
        public void GotoBookmark(string name)
        {
            // An unknown name throws KeyNotFoundException and nothing is navigated.
            string url = bookmarks[name];
            Navigate(url);
        }

        /// <summary>
        /// Clear all navigating points
        /// </summary>
        public void ClearBookmarks()
        {
            bookmarks.Clear();
        }

        /// <summary>
        /// Gets all navigating points
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, string> GetBookmarks()
        {
            // This returns the live dictionary, so changes made by the caller alter the stored
            // bookmarks.
            return bookmarks;
        }
    }
}
