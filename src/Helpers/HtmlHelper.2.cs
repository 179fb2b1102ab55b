/*
 * Extracts hyperlinks from HTML text, turns HTML into plain text, and drives a WinForms
 * HtmlDocument through injected scripts. GetLinks and MatchLinks run the same two-pass scheme: a
 * regex pass collects URLs with a title group, then an anchor pass fills empty titles from link
 * text, resolving every reference against baseUrl. Select and Execute place a uniquely named
 * function inside a script element, then call it with InvokeScript; HasJQuery works through
 * Select. GetTextFromHtml strips text through IsLineBreak and ParseEscapeCharacter, and
 * GetJQueryExpression builds a path from GetElementIndex.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Zendarel.Exceptions;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;

namespace Zendarel.Helpers
{
    /// <summary>
    /// HTML处理帮助类
    /// </summary>
    public static class HtmlHelper
    {
        #region Public Fields

        /// <summary>
        /// Inserted as the third format argument into every function body that Select and Execute
        /// generate. The field is public and writable, so changing it affects all later calls.
        /// </summary>
        public static string m_JQueryNoConflict = "$j=jQuery;";

        #endregion Public Fields

        #region Public Methods

        /// <summary>
        /// 匹配页面中的任何超链接,以字典类型返回全体超链接
        /// </summary>
        /// <param name="baseUrl">页面url</param>
        /// <param name="html">页面html内容code</param>
        /// <returns>返回页面中的所有超链接，以键=超链接,值=标题的字典形式返回</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IDictionary<Uri, string> GetLinks(Uri baseUrl, string html)
        {
            // Keys are resolved absolute Uris, compared by Uri equality, so two spellings that
            // resolve alike share one entry.
            IDictionary<Uri, string> resultList = new Dictionary<Uri, string>();
            var matches = re_href.Matches(html);
            foreach (Match m in matches)
            {
                // Any exception skips only the current match. This covers a reference that cannot
                // be resolved into a Uri, and a LocalPath without the searched character, where
                // LastIndexOf gives -1 and Substring throws.
                try
                {
                    var strRef = m.Groups[ptW5hJ5AZXyKdw.Obfuscation.Decode(@"4Hy35D7018aI0htwOwQhLxg2")].Value;
                    var url = new Uri(baseUrl, strRef);
                    // suffix runs from the last occurrence of the decoded character to the end of
                    // the path.
                    string suffix = url.LocalPath.Substring(url.LocalPath.LastIndexOf(ptW5hJ5AZXyKdw.Obfuscation.Decode(@"pjKil6M3pqw=")));
                    // A suffix containing ".ashx" is dropped unless it ends with ".js" or matches
                    // re_js. Every other suffix is kept.
                    if (!suffix.EndsWith(@".js") && !re_js.Match(suffix).Success
                        && suffix.IndexOf(@".ashx") != -1)
                        continue;

                    // The first match of a URL wins; later duplicates in this pass are ignored
                    // even when their titles differ.
                    if (!resultList.ContainsKey(url))
                    {
                        resultList.Add(url, m.Groups[ptW5hJ5AZXyKdw.Obfuscation.Decode(@"CElWGIxqtg7i24vwSIvlJQ==")].Value.Trim());
                    }
                }
                catch
                { }
            }

            // The second pass never overwrites a non-empty title from the first pass, and it adds
            // URLs only when they carry visible text.
            matches = re_atag.Matches(html);
            foreach (Match m in matches)
            {
                try
                {
                    var strRef = m.Groups[ptW5hJ5AZXyKdw.Obfuscation.Decode(@"h9lWIArDhzw=")].Value;
                    var url = new Uri(baseUrl, strRef);
                    string text = m.Groups[ptW5hJ5AZXyKdw.Obfuscation.Decode(@"9ym2gV8dNDM=")].Value.Trim();
                    // Removes each script block from the link text; the lazy quantifier stops at
                    // the nearest closing tag, so text between two blocks survives.
                    text = Regex.Replace(text, @"<script[^>]*>[\s\S]*?</\s*script\s*>", string.Empty, RegexOptions.Compiled);

                    if (!string.IsNullOrEmpty(text))
                    {
                        if (resultList.ContainsKey(url))
                        {
                            // A URL already present keeps its title unless that title is empty.
                            // For example, an empty title from the href pass is replaced here by
                            // "Home" from the anchor text.
                            if (string.IsNullOrEmpty(resultList[url]))
                            {
                                resultList[url] = text;
                            }
                        }
                        else
                        {
                            resultList.Add(url, text);
                        }
                    }
                }
                catch
                { }
            }
            return resultList;
        }

        /// <summary>
        /// 匹配页面中相同DomainName的超链接,以字典类型返回全体超链接
        /// </summary>
        /// <param name="baseUrl">页面url</param>
        /// <param name="html">页面html内容</param>
        /// <returns>返回页面中的所有超链接，以键=超链接,值=标题的字典形式返回</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IDictionary<Uri, string> GetLinks(Uri baseUrl, string host, string html)
        {
            // Follows the same two passes as the other GetLinks, except that only links whose
            // resolved host equals host are kept.
            IDictionary<Uri, string> resultList = new Dictionary<Uri, string>();
            var matches = re_href.Matches(html);
            foreach (Match m in matches)
            {
                try
                {
                    var strRef = m.Groups[ptW5hJ5AZXyKdw.Obfuscation.Decode(@"4Hy35D7018aI0htwOwQhLxg2")].Value;

                    var url = new Uri(baseUrl, strRef);
                    // A relative reference inherits baseUrl's host, so it passes whenever baseUrl
                    // is on host. The comparison uses the current culture and ignores case.
                    if (url.Host.Equals(host, StringComparison.CurrentCultureIgnoreCase))
                    {
                        string suffix = url.LocalPath.Substring(url.LocalPath.LastIndexOf(ptW5hJ5AZXyKdw.Obfuscation.Decode(@"pjKil6M3pqw=")));
                        if (!suffix.EndsWith(@".js") && !re_js.Match(suffix).Success
                            && suffix.IndexOf(@".ashx") != -1)
                            continue;
                        if (!resultList.ContainsKey(url))
                        {
                            resultList.Add(url, m.Groups[ptW5hJ5AZXyKdw.Obfuscation.Decode(@"CElWGIxqtg7i24vwSIvlJQ==")].Value.Trim());
                        }
                    }
                }
                catch
                { }
            }

            matches = re_atag.Matches(html);
            foreach (Match m in matches)
            {
                try
                {
                    var strRef = m.Groups[ptW5hJ5AZXyKdw.Obfuscation.Decode(@"h9lWIArDhzw=")].Value;
                    var url = new Uri(baseUrl, strRef);
                    // The host filter is applied before the link text is read, so other hosts add
                    // nothing in this pass either.
                    if (url.Host.Equals(host, StringComparison.CurrentCultureIgnoreCase))
                    {
                        string text = m.Groups[ptW5hJ5AZXyKdw.Obfuscation.Decode(@"9ym2gV8dNDM=")].Value.Trim();
                        text = Regex.Replace(text, @"<script[^>]*>[\s\S]*?</\s*script\s*>", string.Empty, RegexOptions.Compiled);

                        if (!string.IsNullOrEmpty(text))
                        {
                            if (resultList.ContainsKey(url))
                            {
                                if (string.IsNullOrEmpty(resultList[url]))
                                {
                                    resultList[url] = text;
                                }
                            }
                            else
                            {
                                resultList.Add(url, text);
                            }
                        }
                    }
                }
                catch
                { }
            }
            return resultList;
        }

        /// <summary>
        /// 匹配页面中全部满足正则的超链接
        /// </summary>
        /// <param name="baseUrl">页面url</param>
        /// <param name="html">页面html内容</param>
        /// <param name="re">匹配超链接的正则</param>
        /// <returns>返回页面中的所有满足正则的超链接，以键=超链接,值=标题的字典形式返回</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IDictionary<Uri, string> MatchLinks(Uri baseUrl, string html, Regex re)
        {
            // Runs a single pass with the caller's regex. re must define the same named groups
            // this method reads for the reference and the title.
            IDictionary<Uri, string> resultList = new Dictionary<Uri, string>();
            var matches = re.Matches(html);
            foreach (Match m in matches)
            {
                try
                {
                    var strRef = m.Groups[ptW5hJ5AZXyKdw.Obfuscation.Decode(@"4Hy35D7018aI0htwOwQhLxg2")].Value;
                    var url = new Uri(baseUrl, strRef);
                    string sStr = url.ToString();
                    if (re.Match(sStr).Value.Length != sStr.Length)
                        continue;

                    string suffix = url.LocalPath.Substring(url.LocalPath.LastIndexOf(ptW5hJ5AZXyKdw.Obfuscation.Decode(@"pjKil6M3pqw=")));
                    if (!suffix.EndsWith(@".js") && !re_js.Match(suffix).Success
                        && suffix.IndexOf(@".ashx") != -1)
                        continue;

                    if (!resultList.ContainsKey(url))
                    {
                        resultList.Add(url, m.Groups[ptW5hJ5AZXyKdw.Obfuscation.Decode(@"CElWGIxqtg7i24vwSIvlJQ==")].Value.Trim());
                    }
                }
                catch
                { }
            }
            return resultList;
        }

        /// <summary>
        /// 将转移符号解析成真正含义的符号 (如&gt;解析为>,&amp;解析为&)
        /// </summary>
        /// <param name="escChar">待解析的转移符</param>
        /// <returns>解析后的结果</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string ParseEscapeCharacter(string escChar)
        {
            // Lower-casing lets "&AMP;" and "&Amp;" decode like "&amp;". A null argument throws
            // here.
            escChar = escChar.ToLower();
            // Any input that is not one of these ten forms, including tags and other entities such
            // as "&copy;", yields an empty string. GetTextFromHtml relies on this to delete them.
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
                    return @" ";

                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// 将特殊符号转义
        /// </summary>
        /// <param name="toEscape">需转义的符号</param>
        /// <returns>转义后结果</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string EscapeCharacter(char toEscape)
        {
            // Only five characters are escaped; each other character comes back unchanged as a
            // one-character string.
            switch (toEscape)
            {
                case '\"': return @"&quot;";
                case '&': return @"&amp;";
                case '<': return @"&lt;";
                case '>': return @"&gt;";
                // A plain space becomes "&nbsp;", which ParseEscapeCharacter turns back into a
                // space.
                case ' ': return @"&nbsp;";
                default: return toEscape.ToString();
            }
        }

        /// <summary>
        /// 判断是否是换行符号
        /// </summary>
        /// <param name="htmlTag">匹配出来的html标签</param>
        /// <returns>该匹配是否是换行的标签</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsLineBreak(string htmlTag)
        {
            // True only when re_newline's first match covers the whole tag. An empty string gives
            // a failed match of length 0 and so returns true; a null argument throws.
            bool result = re_newline.Match(htmlTag).Length == htmlTag.Length;
            return result;
        }

        /// <summary>
        /// 判断网页中是否注册了jQuery插件
        /// </summary>
        /// <param name="doc">html文档</param>
        /// <returns>是否注册了jQuery插件</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool HasJQuery(HtmlDocument doc)
        {
            // Any non-null value returned by the script counts as present, whatever that value is.
            string expr = ptW5hJ5AZXyKdw.Obfuscation.Decode(@"YloD6WKbVmE=");
            if (Select(doc, expr) != null)
                return true;

            return false;
        }

        /// <summary>
        /// 将jQuery插件注册到网页中
        /// </summary>
        /// <param name="doc">html文档</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void RegisterJQuery(HtmlDocument doc)
        {
            // A null document is rejected before locking, because lock would otherwise throw.
            if (doc == null) throw new ZendarelHtmlException(@"扩展脚本注册失败");

            // Serializes with the other methods here that lock the same document object, so two
            // callers cannot both create the element.
            lock (doc)
            {
                // A new script element is built only when no element has the looked-up id;
                // otherwise the call changes nothing.
                var element = doc.GetElementById(ptW5hJ5AZXyKdw.Obfuscation.Decode(@"gFn89fN3KnWceoa8bIMCikKWI87fRdDJOoguk20S0ho="));
                if (element == null)
                {
                    element = doc.CreateElement(ptW5hJ5AZXyKdw.Obfuscation.Decode(@"ql8jPnVyEfY="));
                    element.Id = ptW5hJ5AZXyKdw.Obfuscation.Decode(@"gFn89fN3KnWceoa8bIMCitIJc+GzD6aMx9A22vnATI4=");
                    element.SetAttribute(ptW5hJ5AZXyKdw.Obfuscation.Decode(@"wJvy8+QkxLQ="), ptW5hJ5AZXyKdw.Obfuscation.Decode(@"+qQ4fs7QBYs="));
                    // The attribute's value comes from AssemblyHelper.GetText with a decoded key.
                    element.SetAttribute(ptW5hJ5AZXyKdw.Obfuscation.Decode(@"vN8ut17fBxhKQ7IHsXZgZg=="), AssemblyHelper.GetText(ptW5hJ5AZXyKdw.Obfuscation.Decode(@"mC19ktI12koOYZxheh8Dgw2WGeEPdZW7yM2xRZnFSKk=")));
                    // This needs the document to have a body; appending to a null Body throws.
                    doc.Body.AppendChild(element);
                }
            }
        }

        /// <summary>
        /// 将指定的用于返回值为数值的JavaScript脚本代码注册至文档内
        /// </summary>
        /// <param name="doc">将被注册的文档</param>
        /// <param name="key">脚本键</param>
        /// <param name="scriptText">脚本代码</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void RegisterScript(HtmlDocument doc, string key, string scriptText)
        {
            // doc is not checked; a null document makes lock throw ArgumentNullException.
            lock (doc)
            {
                // key doubles as the element id, so each distinct key gets its own script element.
                var element = doc.GetElementById(key);
                if (element == null)
                {
                    element = doc.CreateElement(ptW5hJ5AZXyKdw.Obfuscation.Decode(@"ql8jPnVyEfY="));
                    element.Id = key;
                    element.SetAttribute(ptW5hJ5AZXyKdw.Obfuscation.Decode(@"wJvy8+QkxLQ="), ptW5hJ5AZXyKdw.Obfuscation.Decode(@"o/1SaqAgxiztWS82Ei+QDw=="));
                    doc.Body.AppendChild(element);
                }
                // Set on every call, even when the element already existed, so the latest
                // scriptText for a key replaces the earlier one.
                element.SetAttribute(ptW5hJ5AZXyKdw.Obfuscation.Decode(@"OimCCcbSvzk="), scriptText);
            }
        }

        /// <summary>
        /// 选择给定jQuery表达式的元素
        /// </summary>
        /// <param name="doc">所在文档</param>
        /// <param name="jQueryScript">jQuery表达式</param>
        /// <returns>表达式执行后返回的值</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static object Select(HtmlDocument doc, string jQueryScript)
        {
            if (doc == null) throw new ZendarelHtmlException(@"扩展脚本执行失败。");

            lock (doc)
            {
                // One shared script element is reused across calls; only its content changes.
                var element = doc.GetElementById(ptW5hJ5AZXyKdw.Obfuscation.Decode(@"nDDPa0ZelDg1LAq8rmdMUQ=="));
                if (element == null)
                {
                    element = doc.CreateElement(ptW5hJ5AZXyKdw.Obfuscation.Decode(@"ql8jPnVyEfY="));
                    element.Id = ptW5hJ5AZXyKdw.Obfuscation.Decode(@"nDDPa0ZelDg1LAq8rmdMUa2tnDzB9kWtjuS5acRCIHU=");
                    element.SetAttribute(ptW5hJ5AZXyKdw.Obfuscation.Decode(@"wJvy8+QkxLQ="), ptW5hJ5AZXyKdw.Obfuscation.Decode(@"o/1SaqAgxiztWS82Ei+QDw=="));
                    doc.Body.AppendChild(element);
                }

                // DateTime.Now.Ticks makes the function name vary from call to call, so
                // InvokeScript targets the function written just below.
                var functionName = string.Format(ptW5hJ5AZXyKdw.Obfuscation.Decode(@"nDDPa0ZelDg1LAq8rmdMUQaeq4VCinWTcSj1QpOe24Q="), DateTime.Now.Ticks);
                // Overwrites the element's previous content with a function built from a decoded
                // template. The template is filled with the generated name, the caller's jQuery
                // expression and m_JQueryNoConflict.
                element.SetAttribute(ptW5hJ5AZXyKdw.Obfuscation.Decode(@"OimCCcbSvzk="), string.Format(ptW5hJ5AZXyKdw.Obfuscation.Decode(@"ulGyCXfr8EECZSVAaPiJbnly9BSIv0ZMjRC3z/Nul+gvLAH9OvNZ2k3CnalQltQHQYHDpUQzZUZ22EeXUKXrl6bNVRKCWzESHg9oZ7ONkfXqXQVCFe9QB0XRg6nXc9KYDArgXj/m5LJ3kKCHBwq+iXJKKxvCaEvrXaYcPQ2M8U2NUNpG8+FknfzzmkuRJ6ug"), functionName, jQueryScript, m_JQueryNoConflict));
                // InvokeScript calls the global function by name and returns whatever the script
                // returns, which may be null.
                var temp = doc.InvokeScript(functionName);
                return temp;
            }
        }

        /// <summary>
        /// 执行给定jQuery表达式
        /// </summary>
        /// <param name="doc">所在文档</param>
        /// <param name="jQueryScript">jQuery表达式</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Execute(HtmlDocument doc, string jQueryScript)
        {
            if (doc == null) throw new ZendarelHtmlException(@"扩展脚本执行失败。");

            lock (doc)
            {
                // Execute keeps its own script element, separate from the one Select uses.
                var element = doc.GetElementById(ptW5hJ5AZXyKdw.Obfuscation.Decode(@"fqd3nJxYzPM="));
                if (element == null)
                {
                    element = doc.CreateElement(ptW5hJ5AZXyKdw.Obfuscation.Decode(@"ql8jPnVyEfY="));
                    element.Id = ptW5hJ5AZXyKdw.Obfuscation.Decode(@"fqd3nJxYzPM0kT0VTdWivLVDHX4JwWfGwkTk4VQnLY4=");
                    element.SetAttribute(ptW5hJ5AZXyKdw.Obfuscation.Decode(@"wJvy8+QkxLQ="), ptW5hJ5AZXyKdw.Obfuscation.Decode(@"+qQ4fs7QBYs="));
                    doc.Body.AppendChild(element);
                }

                var functionName = string.Format(ptW5hJ5AZXyKdw.Obfuscation.Decode(@"gltUs6PWStM1LAq8rmdMUQaeq4VCinWTcSj1QpOe24Q="), DateTime.Now.Ticks);
                element.SetAttribute(ptW5hJ5AZXyKdw.Obfuscation.Decode(@"OimCCcbSvzk="), string.Format(ptW5hJ5AZXyKdw.Obfuscation.Decode(@"ulGyCXfr8EECZSVAaPiJbnly9BSIv0ZMjRC3z/Nul+gvLAH9OvNZ2k3CnalQltQHQYHDpUQzZUZ22EeXUKXrl6bNVRKCWzESHg9oZ7ONkfXqXQVCFe9QB0XRg6nXc9KYDArgXj/m5LJ3kKCHBwq+iXJKKxvCaEvrXaYcPQ2M8U2NUNpG8+FknfzzmkuRJ6ug"), functionName, jQueryScript, m_JQueryNoConflict));

                // Runs the expression for its effect only; the return value is discarded.
                doc.InvokeScript(functionName);
            }
        }

        /// <summary>
        /// 从HTML文本中获取文本
        /// </summary>
        /// <param name="html">html文本</param>
        /// <param name="exceptTags">排除html标签</param>
        /// <returns>获取完的文本</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetTextFromHtml(string html, string exceptTags)
        {
            // A decoded pattern template; string.Format fills it with exceptTags at the next step.
            string replacePattern = ptW5hJ5AZXyKdw.Obfuscation.Decode(@"OHtVLm+XRfzJh697POIsaXIzezXZYipcnL7/F/K2kzC4rv0P2VJCDBk6KkSx3MJr93RlO46ZFmN2BykeYT/L5XcA76ZzE3GE5wowmeOzw8XkmxeSAaPe39FCEn91yxkg");
            string newLineEx = ptW5hJ5AZXyKdw.Obfuscation.Decode(@"xOL6qcOcCommrrkTtN/eTEpZkEIBzVKzkSLuDj+9LFttmn6y+PlDhQ==");
            // Matches entity-like tokens such as "&amp;" or "&#160;": an ampersand, an optional
            // '#', word characters and ';'.
            const string HtmlCodeEx = @"&#?\w+;";
            // Matches opening, closing and self-closing tags whose attribute values, if any, are
            // quoted. A tag with an unquoted value, such as <a href=x>, fails to match and stays
            // in the text.
            const string HtmlTagEx = @"(</?[a-z][a-z1-6]*(?:(?:[ \t\r\n]+[a-z][a-z\-1-6]*(?:[ \t\r\n]*=[ \t\r\n]*(?:""[^""]*""|'[^']*'))?)*)*[ \t\r\n]*/?>)";

            replacePattern = string.Format(replacePattern, exceptTags);

            // At any position the earlier alternatives are tried first, so the excepted-tag and
            // line-break patterns take priority over the generic entity and tag patterns.
            Regex re = new Regex(string.Format(@"{0}|{1}|{2}|{3}", replacePattern, newLineEx, HtmlCodeEx, HtmlTagEx),
                RegexOptions.IgnoreCase | RegexOptions.Compiled);
            // Both branches give an empty string for tags, so line-break tags are removed rather
            // than turned into newlines. Other tags vanish through ParseEscapeCharacter's default
            // case, and known entities decode: "<b>a&amp;b</b>" becomes "a&b".
            var replaced = re.Replace(html, m =>
            {
                if (IsLineBreak(m.Value))
                {
                    return @"";
                }

                return ParseEscapeCharacter(m.Value);
            });
            return replaced;
        }

        /// <summary>
        /// 对象的JQuery表达式解释器
        /// </summary>
        /// <param name="element">元素对象</param>
        /// <returns>返回JQuery表达式</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetJQueryExpression(HtmlElement element)
        {
            // A null element gives an empty expression instead of throwing.
            if (element == null) return string.Empty;

            StringBuilder sb = new StringBuilder();
            // Walks from the element up through Parent to the root. The element itself is written
            // with one template and each ancestor is prepended with another, so the result reads
            // from the root down.
            var current = element;
            while (current != null)
            {
                // Index among same-tag siblings, so the path can tell apart, say, the second div
                // under a parent from the first.
                int index = GetElementIndex(current);
                if (sb.Length == 0)
                {
                    sb.Append(string.Format(ptW5hJ5AZXyKdw.Obfuscation.Decode(@"A1jd9HCW9YPt8XPcD5v+QVrAu9jknTqwpVKYbQEsARg="), current.TagName, index));
                }
                else
                {
                    sb.Insert(0, string.Format(ptW5hJ5AZXyKdw.Obfuscation.Decode(@"O2UGt86WOC4jeOCq2/3/lVrAu9jknTqwpVKYbQEsARg="), current.TagName, index));
                }
                current = current.Parent;
            }

            // The joined path is wrapped in a final decoded template before it is returned.
            return string.Format(ptW5hJ5AZXyKdw.Obfuscation.Decode(@"mxEIHOI4zij5HHHUlWB8WhS3z2JRq/iIFdloeJcFsFI="), sb.ToString());
        }

        /// <summary>
        /// 获取节点子对象中同级同名的子节点的index
        /// </summary>
        /// <param name="element">子节点</param>
        /// <returns>子节点的index</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int GetElementIndex(HtmlElement element)
        {
            // A root element has no siblings to count, so its index is 0.
            if (element.Parent == null) return 0;

            int index = 0;
            // Counts earlier siblings with the same tag name, ignoring case, and stops at the
            // element. For children div, p, div, the second div gets index 1.
            foreach (HtmlElement child in element.Parent.Children)
            {
                if (child.TagName.Equals(element.TagName, StringComparison.InvariantCultureIgnoreCase) && child != element)
                {
                    index++;
                }
                else if (child == element)
                {
                    break;
                }
            }

            return index;
        }

        #endregion Public Methods

        #region Private Fields

        /// <summary>
        /// 匹配<a href="..." title="...">...</a>超链接的正则实例
        /// </summary>
        private static Regex re_atag = new Regex(ptW5hJ5AZXyKdw.Obfuscation.Decode(@"oiV42NF5JSq1225XnBuOsuCaTI1DPVJwzy3SxJ3ttwpczHfmmCCdAmPMtXPn4pzxRQ7mvE5ZPxMtSPGupU6WcEYju3Pqb7jrXmEE+bTgD4AP4EWcAvHarU/QFTbvXsMCi6OC6njpKV3LFzQaffLsq0DRUXdXLcD3WLMfzPB4l0OEuvSN4P4aerRXd+Qg5gf+A+nvfDyOZslfMRcDQ+YMa+v1493tg1k/b66VrgcTPD/lG0NgzbkY4P93BPksOPBf6EFxW4cDARYmKNGYj1h75pbpVwf5JQBH7k/E0lgEWbYSBVmf/JpAwv2JgtaUBYTG8FogI6ZjpEvl/EW/xeRiQlOMNhc5EWz2w6LajVzVxpOyBBi4z9yHs+Px270FfoFzJODqJ0dRIratd2w3TmQ7ag==", defaultKey: 642),
                RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// 匹配<a href="...">...</a>超链接的正则实例
        /// </summary>
        private static Regex re_href = new Regex(ptW5hJ5AZXyKdw.Obfuscation.Decode(@"slBwKrhO2TMZbzqgsK4JFwABrCdcZENotevZpBOb6OCymB57QZDGAkh6cmLfUybgcype5Ib3Qm8Tsv01XB+56scyRjayu9yuVZ4a+cqU8KdK9g2jpI97iCHOhNwD4J9ocE4coFlLlTJucP3d9G4//79xccb372YDvonxv+HyQjXGf7YMvRybgZ9ozZH0HQdREZqma+YJq5IYXgTX8yhL9uTPUkhRBIMGu9UzG2NInPPLXbFk0DjQweXAMCgpkoYd5mkYcQFxdK6yOmBCUVb0dTY3pCrG1kreLaBLkVZ86DuyzY48sRtCSQGQSUt9qzgxC3/kEkNvmIiH5jHjlC2ECoBRTaenQXARSnFJXBoXti8MhgGwkXpEHoVnNSjOjyR4StktIwxo7P+BYM+9ZGYzXZYweEbfUX0eQ6YNcQ==", defaultKey: 336),
                RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// 匹配图片文件,css足迹文件的正则实例
        /// </summary>
        private static Regex re_js = new Regex(ptW5hJ5AZXyKdw.Obfuscation.Decode(@"1whakWzf5YI3V4Q95/QRnhvjU2VetUtR7x8ROatBRF/MRdvprg790GohbA9VdreFiTKAeAustW/+QcWwUvKL8MkFqneVg8jeQxDxKOq8s3duuW0vatFn8QSXD9IgPLEe6qUZMcwyHaPuHiBuDuTgdi6CWsU2xjdnsOSbY+UyT01lGCXGOFe+us4UsA7iEXN+0GsiDR/RPK9Slnw5htfoR9Uw6GhHk/VQEjMSwxXyWV/HO9bqQ1uwp+9cIpD3tVAQNn0YVciDQXcu9dV2pIwnIfU1hWeXTNunfzoiWfr6cjzTtuQxo+dvnShvzYPAJSrB/EGahz8k=", defaultKey: 6711),
                RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// 匹配回车符(\r，\n)的正则实例
        /// </summary>
        private static Regex re_newline = new Regex(ptW5hJ5AZXyKdw.Obfuscation.Decode(@"6+d+YJqEW8DGyWPzv6AoCWELFLV0RIQ/94jLkl6xJ1TpzpY+HQ09qxgBXomM96x4UokzRPziVobWPjyNSmj/6y7YQI0agHXbUKCggFhzovBmSA==", defaultKey: 5660),
                RegexOptions.IgnoreCase | RegexOptions.Compiled);

        #endregion Private Fields
    }
}
