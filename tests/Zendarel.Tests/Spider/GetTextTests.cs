/*
 * Checks that GetText reduces a served HTML page to its body text and returns an empty string once
 * the server is gone.
 */
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using BRIDAVAN.Products.SpiderShell;
using Xunit;
using Zendarel.Tests.Foundation;

namespace Zendarel.Tests.Spider
{
    [Collection("WinForms")]
    public class GetTextTests
    {
        [Fact]
        public void GetTextGivesThePlainTextOfAPageAndEmptyWhenItCannotBeReached()
        {
            var log = new ListBox();
            var core = new SpiderDMLCore { Logger = new ListBoxLogger(log) };
            string url;
            using (var server = new PageServer(path => Encoding.UTF8.GetBytes("<html><head><title>Page</title><style>p { color: red }</style></head><body><p>你好 Hello</p><div>World</div></body></html>")))
            {
                url = server.Url;
                // Whitespace runs are collapsed before comparing, so only the words count; the
                // title "Page" and the style rule must not appear.
                Assert.Equal("你好 Hello World", Regex.Replace(core.GetText(url), @"\s+", " ").Trim());
            }

            // The server is closed: the connection is refused.
            Assert.Equal("", core.GetText(url));
            // Two log entries are expected from the two calls.
            Assert.Equal(2, log.Items.Count);
        }
    }
}
