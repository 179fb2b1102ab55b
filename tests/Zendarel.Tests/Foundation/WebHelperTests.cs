using System.Linq;
using System.Text;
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
            using (var server = new PageServer(path =>
            {
                string charset = path.Trim('/');
                return Encoding.GetEncoding(charset).GetBytes(charset == "gbk" ? "a" + body : body);
            }))
            {
                Assert.Equal(body, WebHelper.Download(server.Url + "utf-8"));
                Assert.Equal("a" + body, WebHelper.Download(server.Url + "gbk"));
            }
        }
    }
}
