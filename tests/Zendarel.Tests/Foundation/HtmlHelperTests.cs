/*
 * Tests the HTML helper. The first test checks that text extraction drops style, script and one
 * named tag together with their content, keeps the words of the page and decodes entities. The
 * second test checks that link collection resolves each href and image source against a base URL,
 * keys each link by its Uri, optionally keeps only one host, and can take only the links that a
 * regex with a "url" group matches.
 */
using System;
using System.Text.RegularExpressions;
using Xunit;
using Zendarel.Helpers;

namespace Zendarel.Tests.Foundation
{
    public class HtmlHelperTests
    {
        [Fact]
        public void TextComesOutWithoutTagsWithWordsKeptAndEntitiesDecoded()
        {
            string html = "<html><head><style>p { color: red }</style><script>var div = 1;</script></head>"
                + "<body><nav>menu</nav><div class=\"x\">Use p and div</div><p>a &lt; b &amp;&amp; c&nbsp;&gt; d</p><span>e</span><br/></body></html>";
            // "nav" names one more tag whose content is dropped with it. In the expected string,
            // div, p and br each give a line break while the span gives none, and &nbsp; comes out
            // as a plain space.
            string text = HtmlHelper.GetTextFromHtml(html, "nav");
            Assert.Equal("|Use p and div||a < b && c > d|e|", text.Replace(Environment.NewLine, "|"));
            // The entity name is matched without regard to case, and a numeric reference decodes
            // by its code point, so 60 gives "<".
            Assert.Equal("\"", HtmlHelper.ParseEscapeCharacter("&QUOT;"));
            Assert.Equal("<", HtmlHelper.ParseEscapeCharacter("&#60;"));
        }

        [Fact]
        public void LinksComeWithImagesAndMatchedLinksFollowThePattern()
        {
            Uri baseUrl = new Uri("http://example.com/a/");
            string html = "<a href=\"/news/1.html\">News</a><a href='page.old_backup'>Old</a><a href=\"http://other.com/x\">Other</a><a href=\"/b.html\">Two\nlines</a>"
                + "<img alt=\"Logo\" src=\"/img/logo.png\"><img src='/img/none.png'>";

            // Four links come back: the href to other.com and the image without alt are absent
            // from the count of 4. The newline inside the anchor text is kept as it stands.
            var links = HtmlHelper.GetLinks(baseUrl, html);
            Assert.Equal(4, links.Count);
            Assert.Equal("Two\nlines", links[new Uri("http://example.com/b.html")]);
            Assert.Equal("News", links[new Uri("http://example.com/news/1.html")]);
            Assert.Equal("Logo", links[new Uri("http://example.com/img/logo.png")]);
            // With the host filter "EXAMPLE.com", written in another case, the other.com link is
            // left out and three remain.
            Assert.Equal(3, HtmlHelper.GetLinks(baseUrl, "EXAMPLE.com", html).Count);

            var matched = HtmlHelper.MatchLinks(baseUrl, html, new Regex(@"(?<url>(http://example\.com)?/news/\d+\.html)"));
            Assert.Equal(new[] { new Uri("http://example.com/news/1.html") }, matched.Keys);
        }
    }
}
