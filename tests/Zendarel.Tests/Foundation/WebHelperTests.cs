using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;
using Zendarel.Helpers;

namespace Zendarel.Tests.Foundation
{
    public class WebHelperTests
    {
        [Fact]
        public void ChineseUtf8AndGbkPagesComeBackIntactAcrossReadBoundaries()
        {
            // 3-byte UTF-8 characters from offset 0, and GBK's 2-byte ones after one ASCII byte,
            // both cross the 1 KB read boundaries.
            string body = string.Concat(Enumerable.Repeat("中文网页的编码检测，下载以后内容不变。", 80));
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            string url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
            probe.Stop();
            var server = new HttpListener();
            server.Prefixes.Add(url);
            server.Start();
            new Thread(() =>
            {
                for (int i = 0; i < 2; i++)
                {
                    HttpListenerContext context = server.GetContext();
                    string charset = context.Request.Url.AbsolutePath.Trim('/');
                    byte[] page = Encoding.GetEncoding(charset).GetBytes(charset == "gbk" ? "a" + body : body);
                    context.Response.ContentLength64 = page.Length;
                    context.Response.OutputStream.Write(page, 0, page.Length);
                    context.Response.Close();
                }
            }) { IsBackground = true }.Start();
            try
            {
                Assert.Equal(body, WebHelper.Download(url + "utf-8"));
                Assert.Equal("a" + body, WebHelper.Download(url + "gbk"));
            }
            finally
            {
                server.Close();
            }
        }
    }
}
