/*
 * Pulls link targets and plain text out of HTML strings with regular expressions, and runs script
 * inside a WinForms HtmlDocument. GetLinks and MatchLinks resolve each matched URL against a base
 * URI, filter it on the last segment of its path, and collect it in a dictionary keyed by URI with
 * the link or alt text as value. GetTextFromHtml strips markup with one combined regex, using
 * IsLineBreak to turn break tags into newlines and ParseEscapeCharacter to decode entities. Select
 * and Execute each lock the document, reuse one script element, rewrite its text and invoke a
 * newly named function. HasJQuery builds on Execute, and GetJQueryExpression builds on
 * GetElementIndex.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Runtime.CompilerServices;
using Zendarel.Exceptions;

namespace Zendarel.Helpers
{
    public static class HtmlHelper
    {
        /// <summary>
        /// The name jQuery stays reachable under once the page's own $ is handed back. Select and
        /// Execute append it to their scripts as a bare statement, which does nothing.
        /// </summary>
        public static string m_JQueryNoConflict = "jQueryNoConflict";

        /// <summary>
        /// Only quoted href values match, in double or single quotes. The text group stops at the
        /// first closing anchor tag after the opening one, across line breaks.
        /// </summary>
        private static Regex reAnchors = new Regex(
            @"<a\s+[^>]*href=(""(?<url>[^""]*)""|'(?<url>[^']*)')[^>]*>(?<text>.*?)</a>",
            RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.Compiled);
        /// <summary>
        /// The alt text is found by a lookahead that starts right after "&lt;img", so it matches
        /// whether alt comes before or after src. When the tag has no alt, the optional group
        /// leaves text empty.
        /// </summary>
        private static Regex reImages = new Regex(
            @"<img(?:(?=[^>]*\salt=(""(?<text>[^""]*)""|'(?<text>[^']*)')))?\s+[^>]*src=(""(?<url>[^""]*)""|'(?<url>[^']*)')[^>]*>",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);
        /// <summary>
        /// Matches a final dot followed by 1 to 10 letters or the digits 1 through 9. For example,
        /// "/index.html" matches, while "/v1.0" does not because 0 is outside the class.
        /// </summary>
        private static Regex reExtension = new Regex(
            @"\.([a-z1-9]{1,10})$",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);
        /// <summary>
        /// Matches one or more adjacent opening or closing tags from the list. No word boundary
        /// follows the tag name, so "&lt;pre&gt;" also matches through "p", and "&lt;track&gt;"
        /// through "tr".
        /// </summary>
        private static Regex reIsHtmlTagLineBreak = new Regex(
            @"(</?(br|p|div|h1|h2|h3|h4|h5|h6|tr)[^(<>)]*/?>)+",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// Anchors are read first and images second, so an anchor's text takes priority for a
        /// shared URI. A match whose URL cannot be resolved or processed is skipped by the empty
        /// catch. A null html throws from Matches, which sits outside the try.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IDictionary<Uri, string> GetLinks(Uri baseUrl, string html)
        {
            IDictionary<Uri, string> _links = new Dictionary<Uri, string>();
            MatchCollection matches = reAnchors.Matches(html);
            foreach (Match match in matches)
            {
                try
                {
                    string url = match.Groups["url"].Value;
                    Uri uri = new Uri(baseUrl, url);
                    // The page name keeps the last slash. For example, LocalPath
                    // "/docs/index.html" gives "/index.html", and "/docs/" gives "/".
                    string pagename = uri.LocalPath.Substring(uri.LocalPath.LastIndexOf('/'));

                    // A link is kept if its name ends in ".js", has an extension that reExtension
                    // accepts, or contains no dot at all. "/a.php" and "/about" pass. "/v1.0" is
                    // dropped because it has a dot but fails reExtension.
                    if (pagename.EndsWith(".js") || reExtension.Match(pagename).Success || pagename.IndexOf('.') == -1)
                    {
                        // When several anchors resolve to the same URI, the first one's text
                        // stays.
                        if (!_links.ContainsKey(uri))
                        {
                            _links.Add(uri, match.Groups["text"].Value.Trim());
                        }
                    }
                }
                catch { }
            }
            matches = reImages.Matches(html);
            foreach (Match match in matches)
            {
                try
                {
                    string url = match.Groups["url"].Value;
                    Uri uri = new Uri(baseUrl, url);
                    string alt = match.Groups["text"].Value.Trim();
                    // Tags are removed after trimming. For example, alt "<b>x</b> y" becomes "x
                    // y".
                    alt = System.Text.RegularExpressions.Regex.Replace(alt, @"<.*?>", string.Empty,
                        System.Text.RegularExpressions.RegexOptions.Compiled);

                    // An image adds its URI only when its alt text is non-empty. An anchor entry that
                    // already exists keeps its text unless that text is empty.
                    if (!string.IsNullOrEmpty(alt))
                    {
                        if (_links.ContainsKey(uri))
                        {
                            if (string.IsNullOrEmpty(_links[uri]))
                            {
                                _links[uri] = alt;
                            }
                        }
                        else
                        {
                            _links.Add(uri, alt);
                        }
                    }
                }
                catch { }
            }
            return _links;
        }

        /// <summary>
        /// Works like the two-argument overload, but drops any resolved URI whose host differs from
        /// host, compared without regard to case. The host check runs before the page-name filter.
        /// A relative link takes the host of baseUrl, so it passes when host equals that host.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IDictionary<Uri, string> GetLinks(Uri baseUrl, string host, string html)
        {
            IDictionary<Uri, string> _links = new Dictionary<Uri, string>();
            MatchCollection matches = reAnchors.Matches(html);
            foreach (Match match in matches)
            {
                try
                {
                    string url = match.Groups["url"].Value;
                    Uri uri = new Uri(baseUrl, url);
                    if (!uri.Host.Equals(host, StringComparison.CurrentCultureIgnoreCase))
                    {
                        continue;
                    }

                    string pagename = uri.LocalPath.Substring(uri.LocalPath.LastIndexOf('/'));
                    if (pagename.EndsWith(".js") || reExtension.Match(pagename).Success || pagename.IndexOf('.') == -1)
                    {
                        if (!_links.ContainsKey(uri))
                        {
                            _links.Add(uri, match.Groups["text"].Value.Trim());
                        }
                    }
                }
                catch { }
            }
            matches = reImages.Matches(html);
            foreach (Match match in matches)
            {
                try
                {
                    string url = match.Groups["url"].Value;
                    Uri uri = new Uri(baseUrl, url);
                    if (!uri.Host.Equals(host, StringComparison.CurrentCultureIgnoreCase))
                    {
                        continue;
                    }

                    string alt = match.Groups["text"].Value.Trim();
                    alt = System.Text.RegularExpressions.Regex.Replace(alt, @"<.*?>", string.Empty,
                        System.Text.RegularExpressions.RegexOptions.Compiled);

                    if (!string.IsNullOrEmpty(alt))
                    {
                        if (_links.ContainsKey(uri))
                        {
                            if (string.IsNullOrEmpty(_links[uri]))
                            {
                                _links[uri] = alt;
                            }
                        }
                        else
                        {
                            _links.Add(uri, alt);
                        }
                    }
                }
                catch { }
            }
            return _links;
        }

        /// <summary>
        /// The caller's regex must define a "url" group. A "text" group is optional, and without it
        /// each value is an empty string. Unlike GetLinks, only this regex is applied, and image
        /// tags are not scanned separately.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IDictionary<Uri, string> MatchLinks(Uri baseUrl, string html, Regex re)
        {
            IDictionary<Uri, string> urlReferrerDictionary = new Dictionary<Uri, string>();

            MatchCollection mcs = re.Matches(html);
            foreach (Match mc in mcs)
            {
                try
                {
                    string rval = mc.Groups["url"].Value;
                    Uri uri = new Uri(baseUrl, rval);
                    string url = uri.ToString();

                    // The same regex must also match the resolved absolute URL in full, because
                    // its first match has to be as long as the whole string. For example, a
                    // pattern that only matches href="..." markup can never match a bare URL, so
                    // every candidate would be skipped.
                    if (re.Match(url).Value.Length != url.Length)
                    {
                        continue;
                    }

                    // The page name is cut at the last slash and filtered the same way as in
                    // GetLinks.
                    string pagename = uri.LocalPath.Substring(uri.LocalPath.LastIndexOf('/'));
                    if (pagename.EndsWith(".js") || reExtension.Match(pagename).Success || pagename.IndexOf('.') == -1)
                    {
                        if (!urlReferrerDictionary.ContainsKey(uri))
                        {
                            urlReferrerDictionary.Add(uri, mc.Groups["text"].Value.Trim());
                        }
                    }
                }
                catch { }
            }

            return urlReferrerDictionary;
        }

        /// <summary>
        /// Decodes the five named or decimal entities listed in the switch. Any other input returns
        /// an empty string, including hex forms such as "&amp;#x22;", unknown entities and whole
        /// tags. GetTextFromHtml relies on this to delete markup it matches.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string ParseEscapeCharacter(string escChar)
        {
            // Lower-casing lets "&AMP;" and "&Amp;" decode like "&amp;". A null argument throws
            // here.
            escChar = escChar.ToLower();
            switch (escChar)
            {
                case @"&quot;":
                case @"&#34;":
                    return "\"";

                case @"&amp;":
                case @"&#38;":
                    return @"&";

                case @"&lt;":
                case @"&#60;":
                    return @"<";

                case @"&gt;":
                case @"&#62;":
                    return @">";

                case @"&nbsp;":
                case @"&#160;":
                    // The non-breaking space entity decodes to a plain space.
                    return @" ";

                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Reverses ParseEscapeCharacter for the same five characters, so decoding the result gives
        /// the original character back. Every other character, including '!' and '=', is returned
        /// as a one-character string.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string EscapeCharacter(char toEscape)
        {
            switch (toEscape)
            {
                case '"':
                    return "&quot;";
                case '&':
                    return "&amp;";
                case '<':
                    return "&lt;";
                case '>':
                    return "&gt;";
                case ' ':
                    return "&nbsp;";
                case '!':
                case '=':
                default:
                    return toEscape.ToString();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsLineBreak(string htmlTag)
        {
            // The first match must cover the whole input. "<br/><p>" returns true, and "<br> x"
            // returns false. An empty string returns true because a failed match has length 0. A
            // null argument throws.
            return reIsHtmlTagLineBreak.Match(htmlTag).Length == htmlTag.Length;
        }

        /// <summary>
        /// Execute appends a hidden marker input only when jQuery is defined in the page. The
        /// marker then stays in the body, so later calls on the same document find it and also
        /// return true. A null doc throws from Execute.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool HasJQuery(HtmlDocument doc)
        {
            string jQueryScript = @"if ( typeof jQuery != 'undefined' ) {
    $('body').append( $('<input id=""___has_jquery___"" type=""hidden"" value=""yes"" />') );
}";

            // The script is a statement, so it runs through Execute, and the marker tells the result.
            Execute(doc, jQueryScript);
            object obj = doc.GetElementById("___has_jquery___");
            if (obj != null)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Inserts the script element with id "jQuery" only once. Later calls find the element and
        /// leave its text as it is. The script text comes from AssemblyHelper.GetText. The lock is
        /// taken on doc, as Select, Execute and RegisterScript do, so these helpers do not
        /// interleave their element changes on one document.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void RegisterJQuery(HtmlDocument doc)
        {
            if (doc == null)
            {
                throw new ZendarelHtmlException(@"A regra informada é inválida");
            }

            HtmlElement element = null;

            lock (doc)
            {
                element = doc.GetElementById("jQuery");
                if (element == null)
                {
                    element = doc.CreateElement("script");
                    element.Id = "jQuery";

                    element.SetAttribute("language", "javascript");
                    element.SetAttribute("text", AssemblyHelper.GetText("JQUERY_SCRIPT"));

                    doc.Body.AppendChild(element);
                }
            }
        }

        /// <summary>
        /// Unlike RegisterJQuery, this replaces the element's text on every call, so each key names
        /// one slot that the latest call overwrites. The doc argument is not checked, so a null doc
        /// throws from the lock statement.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void RegisterScript(HtmlDocument doc, string key, string scriptText)
        {
            HtmlElement element;

            lock (doc)
            {
                element = doc.GetElementById(key);
                if (element == null)
                {
                    element = doc.CreateElement("script");
                    element.Id = key;

                    element.SetAttribute("language", "javascript");

                    doc.Body.AppendChild(element);
                }

                element.SetAttribute("text", scriptText);
            }
        }

        /// <summary>
        /// Wraps the script as the return expression of a new function, then invokes it. The result
        /// is whatever InvokeScript returns from the page. One shared element per document holds
        /// only the latest function, because its text is replaced on each call.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static object Select(HtmlDocument doc, string jQueryScript)
        {
            if (doc == null)
            {
                throw new ZendarelHtmlException(@"A regra informada é inválida");
            }

            lock (doc)
            {
                HtmlElement element = doc.GetElementById("___jquery_select___");
                if (element == null)
                {
                    element = doc.CreateElement("script");
                    element.Id = "___jquery_select___";

                    element.SetAttribute("language", "javascript");

                    doc.Body.AppendChild(element);
                }

                // The tick count goes into the function name, so each call defines a function with
                // a different name.
                string functionName = string.Format("jquery_select_function_{0}", DateTime.Now.Ticks);
                // Doubled braces are literal braces in string.Format. The script is one
                // expression, and its value is passed back.
                element.SetAttribute("text", string.Format("function {0}() {{\r\n{2}\r\nreturn {1}\r\n}}", functionName, jQueryScript, m_JQueryNoConflict));
                return doc.InvokeScript(functionName);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Execute(HtmlDocument doc, string jQueryScript)
        {
            if (doc == null)
            {
                throw new ZendarelHtmlException(@"A regra informada é inválida");
            }

            lock (doc)
            {
                HtmlElement element = doc.GetElementById("___jquery_execute___");
                if (element == null)
                {
                    element = doc.CreateElement("script");
                    element.Id = "___jquery_execute___";

                    element.SetAttribute("language", "javascript");

                    doc.Body.AppendChild(element);
                }

                // Builds the same wrapper as Select, but jQueryScript runs as statements and comes
                // before the bare m_JQueryNoConflict line. Nothing is returned.
                string functionName = string.Format("jquery_execute_function_{0}", DateTime.Now.Ticks);
                element.SetAttribute("text", string.Format("function {0}() {{\r\n{1}\r\n{2}\r\n}}", functionName, jQueryScript, m_JQueryNoConflict));
                doc.InvokeScript(functionName);
            }
        }

        /// <summary>
        /// exceptTags is a regex alternation fragment such as "noscript|iframe". It is inserted
        /// without escaping, and the regex is rebuilt on every call.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetTextFromHtml(string html, string exceptTags)
        {
            string sExceptTags = @"script|style|{0}";
            string sLineBreakTags = @"br|p|div|h1|h2|h3|h4|h5|h6|tr";
            string sTabs = @"tab";
            string sEscapeCharacters = @"&#?\w+;";
            sExceptTags = string.Format(sExceptTags, exceptTags);
            // The alternatives are tried in order: an excepted element with its contents, closed
            // by the same name through the backreference; a break tag; a tab tag; an entity; then
            // any other tag or "<!" form. For example, "<p>A&amp;B<script>x</script></p>" becomes
            // a newline, then "A&B", then a newline.
            Regex re = new Regex(
                string.Format(@"<({0})\b[^>]*>.*?</\1\s*>|</?({1})\b[^>]*>|(<({2})[^>]*/?>)|({3})|<[!/]?[a-z][^>]*>", 
                    new object[] { sExceptTags, sLineBreakTags, sTabs, sEscapeCharacters }),
                RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);

            // A match that IsLineBreak accepts becomes a newline. Any other match becomes
            // ParseEscapeCharacter's result: an entity decoded, any tag or element removed.
            return re.Replace(html, delegate(Match m)
            {
                // This tests the matched text again, not which group matched. A tag from the last
                // alternative, such as "<pre>", also becomes a newline because IsLineBreak accepts
                // it.
                if (IsLineBreak(m.Value))
                {
                    return Environment.NewLine;
                }
                else
                {
                    return ParseEscapeCharacter(m.Value);
                }
            });
        }

        /// <summary>
        /// Walks from the element up to the root, putting one "tag:eq(n)" step in front of the path
        /// for each level and joining the steps with " &gt; ". For example, the second DIV under
        /// BODY under HTML gives "$('HTML:eq(0) &gt; BODY:eq(0) &gt; DIV:eq(1)')[0]", where [0]
        /// picks the DOM element out of the jQuery set.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetJQueryExpression(HtmlElement element)
        {
            if (element == null)
            {
                return string.Empty;
            }

            StringBuilder sb = new StringBuilder();
            for (HtmlElement el = element; el != null; el = el.Parent)
            {
                int index = HtmlHelper.GetElementIndex(el);

                if (sb.Length == 0)
                {
                    sb.Append(string.Format("{0}:eq({1})", el.TagName, index));
                }
                else
                {
                    sb.Insert(0, string.Format("{0}:eq({1}) > ", el.TagName, index));
                }
            }

            return string.Format("$('{0}')[0]", sb.ToString());
        }

        /// <summary>
        /// Counts the earlier siblings that share the element's tag name, ignoring case, and stops
        /// at the element itself. For example, with children P, DIV, P and then the element, a P,
        /// the result is 2. An element with no parent returns 0.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int GetElementIndex(HtmlElement element)
        {
            HtmlElement parent = element.Parent;
            if (parent == null)
            {
                return 0;
            }

            int index = 0;
            foreach (HtmlElement sibling in parent.Children)
            {
                if (sibling.TagName.Equals(element.TagName, StringComparison.InvariantCultureIgnoreCase)
                    && sibling != element)
                {
                    index++;
                }
                else if (sibling == element)
                {
                    break;
                }
            }
            return index;
        }
    }

}
