using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using BRIDAVAN.Products.SpiderShell;
using Xunit;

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
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            string url = string.Format("http://127.0.0.1:{0}/", ((IPEndPoint)probe.LocalEndpoint).Port);
            probe.Stop();

            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add(url);
                listener.Start();
                listener.BeginGetContext(result =>
                {
                    var context = listener.EndGetContext(result);
                    byte[] page = Encoding.UTF8.GetBytes("<html><head><title>Page</title><style>p { color: red }</style></head><body><p>你好 Hello</p><div>World</div></body></html>");
                    context.Response.ContentType = "text/html; charset=utf-8";
                    context.Response.OutputStream.Write(page, 0, page.Length);
                    context.Response.Close();
                }, null);

                Assert.Equal("你好 Hello World", Regex.Replace(core.GetText(url), @"\s+", " ").Trim());
            }

            // The listener is closed: the connection is refused.
            Assert.Equal("", core.GetText(url));
            Assert.Equal(2, log.Items.Count);
        }
    }
}
