/*
 * Exercises the jQuery browser controls without loading any page. With no document, selection
 * reports one error and an empty result and logs what it searched for. Ready waits out its
 * timeout, or ends early once Available turns false. JQueryContext reads and writes members of
 * whatever element object it is given. The console control shows with hot tracking and
 * highlighting on, and Go with an empty address does not navigate.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;
using Xunit;
using Zendarel.Controls;

namespace Zendarel.Tests.Spider
{
    [Collection("WinForms")]
    public class ControlsTests
    {
        [Fact]
        public void WithoutADocumentSelectionIsEmptyAndWaitsEndOnTimeoutOrUserBreak()
        {
            // This is the Windows Forms timer, whose ticks run on the message loop, so the tick
            // that ends the second wait can only fire if Ready pumps messages while it waits.
            using (var browser = new JQueryBrowser())
            using (var timer = new Timer { Interval = 200 })
            {
                int errors = 0, changes = 0;
                var log = new List<string>();
                browser.OnError += delegate { errors++; };
                browser.AvailableStatusChanged += delegate { changes++; };
                browser.RaiseLog += (sender, e) => log.Add(e.LogText);

                // With no document, SelectNodes returns nothing, raises OnError once and logs the
                // count and selector.
                Assert.Empty(browser.SelectNodes("div"));
                Assert.Equal(1, errors);
                Assert.True(browser.SelectSingleNode("div").IsEmpty());
                Assert.Contains("Selected elements. found:0 selector:div.", log);

                var watch = Stopwatch.StartNew();
                // Ready(1) returns false after about one second, so the range allows 1 to 3
                // seconds.
                Assert.False(browser.Ready(1));
                Assert.InRange(watch.Elapsed.TotalSeconds, 1, 3);

                // Setting Available false twice in one tick raises AvailableStatusChanged only
                // once, so the event fires on a change of value.
                timer.Tick += delegate { browser.Available = false; browser.Available = false; };
                timer.Start();
                watch.Restart();
                // Ready(60) returns false within 0.1 to 2 seconds once the 200 ms timer clears
                // Available.
                Assert.False(browser.Ready(60));
                Assert.InRange(watch.Elapsed.TotalSeconds, 0.1, 2);
                Assert.Equal(1, changes);
            }
        }

        /// <summary>
        /// The lower-case member names match those JQueryContext reads and writes on the element;
        /// getAttribute returns null for a name never set.
        /// </summary>
        public class PlainElement
        {
            readonly Dictionary<string, object> attributes = new Dictionary<string, object>();

            public string tagName { get; set; }
            public string innerText { get; set; }
            public string innerHTML { get; set; }
            public object getAttribute(string name) { object value; return attributes.TryGetValue(name, out value) ? value : null; }
            public void setAttribute(string name, object value) { attributes[name] = value; }
        }

        [Fact]
        public void ContextReadsAndWritesTheElementObjectItIsGiven()
        {
            var element = new PlainElement { tagName = "A", innerText = "old", innerHTML = "<b>old</b>" };
            // Built with no browser, the context works here only on the element object it holds.
            var context = new JQueryContext(null, "x._live('a')[0]", element);

            context.Text("new");
            context.Html("<i>new</i>");
            context.Attr("href", "http://127.0.0.1/");

            Assert.Equal("A", context.TagName());
            Assert.Equal("new", context.Text());
            Assert.Equal("<i>new</i>", context.Html());
            Assert.Equal("http://127.0.0.1/", context.Attr("href"));
            // An attribute never set yields null from getAttribute, which Attr returns as an empty
            // string.
            Assert.Equal("", context.Attr("title"));
        }

        [Fact]
        public void ConsoleConstructsAndShowsWithHotTrackingOn()
        {
            using (var form = new Form())
            {
                var console = new JQueryBrowserConsole { Dock = DockStyle.Fill };
                form.Controls.Add(console);
                // Show followed by DoEvents handles pending window messages so the controls are
                // created and visible before the checks.
                form.Show();
                Application.DoEvents();

                // Passing true makes Find search nested child controls by their Name.
                var browser = (JQueryBrowser)console.Controls.Find("jQueryBrowser", true)[0];
                Assert.True(console.Visible && browser.Visible);
                Assert.True(browser.HotTrackEnabled && browser.HighlightEnabled);

                // Go with an empty address bar does not navigate.
                var toolBar = (ToolStrip)console.Controls.Find("navigateToolBar", true)[0];
                // Clicking Go with an empty address bar leaves the browser's Url null.
                toolBar.Items["goToolBarButton"].PerformClick();
                Assert.Null(browser.Url);
            }
        }
    }
}
