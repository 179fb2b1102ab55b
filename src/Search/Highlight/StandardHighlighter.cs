/*
 * Builds a highlighted excerpt of one field of a search hit: each match position is wrapped in a
 * format string and joined with context text, trimmed by the pre- and post-length limits, with a
 * placeholder where text is cut. Shorter overloads supply a default format, unlimited lengths and
 * "...". When the value is not a string or gives no excerpt, its text is returned cut to the sum
 * of both lengths.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Zendarel.Search.Highlight
{
    public partial class StandardHighlighter
    {
        #region 成员变量
        private const int DEFAULT_INT = 5;
        private HitDoc _hit;
        #endregion

        #region 构造方法
        public StandardHighlighter(HitDoc hit)
        {
            this._hit = hit;
        }
        #endregion

        #region 方法 : 高亮命中字段
        public string Highlight(string fieldName, string format, int sectionCount, int preLength, int postLength)
        {
            return this.Highlight(fieldName, format, sectionCount, preLength, postLength, "...");
        }
        public string Highlight(string fieldName, string format)
        {
            // With int.MaxValue for every limit, each gap between consecutive positions is copied
            // whole, the leading text starts at 0 and no trailing placeholder is added.
            return this.Highlight(fieldName, format, int.MaxValue, int.MaxValue, int.MaxValue);
        }
        public string Highlight(string fieldName)
        {
            return this.Highlight(fieldName, "<b><font color='red'>{0}</font></b>");
        }
        /// <summary>
        /// Pairs a match position with its already formatted text.
        /// </summary>
        private class TokenMap
        {
            private string _highlightStr;
            public string HighlightStr
            {
                get { return this._highlightStr; }
                set { this._highlightStr = value; }
            }
            private Zendarel.Index.Position _position;
            public Zendarel.Index.Position Position
            {
                get { return this._position; }
                set { this._position = value; }
            }
        }

        /// <summary>
        /// True when the position is the first in the list or starts more than preLength characters
        /// after the previous one's start.
        /// </summary>
        private bool IsPreMatch(List<Index.Position> list, int i, int preLength)
        {
            Index.Position m = list[i];
            Index.Position pre = i == 0 ? null : list[i - 1];
            if (pre != null)
            {
                return m.Start - pre.Start > preLength;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// True when the position is the last or the next one starts more than postLength
        /// characters after it; both compare starts, not ends.
        /// </summary>
        private bool IsPostMatch(List<Index.Position> list, int i, int postLength)
        {
            Index.Position m = list[i];
            Index.Position next = i == list.Count - 1 ? null : list[i + 1];
            if (next != null)
            {
                return (next.Start - m.Start) > postLength;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// 高亮命中字段
        /// </summary>
        /// <param name="fieldName">命中字段名称</param>
        /// <param name="format">匹配的文本要应用的格式,如 "&lt;b&gt;&lt;font color=red&gt;{0}&lt;/font&gt;&lt;/b&gt;"</param>
        /// <param name="sectionCount">高亮字符适配段落，这个值的小于匹配关键词的数量时，后面的匹配将不会高亮</param>
        /// <param name="preLength">匹配的关键词之前最大字符数,这个值小于文本起始位置时自动调整为文本起始位置</param>
        /// <param name="postLength">匹配的关键词之后最大字符数,这个值大于结束位置是时自动调整为结束位置</param>
        /// <param name="placeHolder">不符合截断时占位符，如 "..."</param>
        /// <returns></returns>
        public string Highlight(string fieldName, string format, int sectionCount, int preLength, int postLength, string placeHolder)
        {
            #region 基本变量
            // Summed as long so two int.MaxValue limits cap at int.MaxValue instead of wrapping
            // negative; this is the cut length for the fallback text.
            int metchLength = (int)Math.Min((long)preLength + postLength, int.MaxValue);
            Zendarel.Documents.Document doc = this._hit.GetDoc();
            if (doc.GetField(fieldName) == null)
            {
                return string.Empty;
            }
            Zendarel.Documents.Field field = doc.GetField(fieldName);
            if (field.Value == null)
            {
                return string.Empty;
            }
            #endregion

            if (field.Value is string)
            {
                string content = field.Value.ToString();
                #region 匹配的位置
                StringBuilder result = new StringBuilder();
                List<TokenMap> list = new List<TokenMap>();
                foreach (Zendarel.Index.Position position
                    in this.GetPositionsByFieldName(fieldName, sectionCount))
                {
                    TokenMap map = new TokenMap();
                    // The match text is read from content by start and length and passed to
                    // string.Format as argument 0.
                    map.HighlightStr = string.Format(format, content.Substring(position.Start, position.Length));
                    map.Position = position;
                    list.Add(map);
                }
                for (int i = 0; i < list.Count; i++)
                {
                    if (i == 0)
                    {
                        // Only the first match gets leading context: up to preLength characters
                        // before it, clamped at offset 0, so start 3 with preLength 10 copies
                        // characters 0 to 2.
                        int start = list[i].Position.Start - preLength;
                        start = start > 0 ? start : 0;
                        result.Append(content.Substring(start, list[i].Position.Start - start));
                    }
                    if (i < list.Count - 1)
                    {
                        Index.Position p = list[i].Position;
                        Index.Position pn = list[i + 1].Position;
                        // Compared as long to avoid overflow; when the gap to the next match is this
                        // short, the whole gap is copied and no placeholder is added.
                        if (pn.Start - p.Start - p.Length <= (long)preLength + postLength)
                        {
                            result.Append(list[i].HighlightStr);
                            result.Append(content.Substring(p.Start + p.Length, pn.Start - p.Start - p.Length));
                        }
                        else
                        {
                            result.Append(list[i].HighlightStr);
                            // The gap is too long, so only postLength characters after this match
                            // are kept, then the placeholder; the next match follows with no
                            // leading context.
                            result.Append(content.Substring(p.Start + p.Length, postLength) + placeHolder);
                        }
                    }
                    else
                    {
                        // i == list.Count - 1
                        int start = list[i].Position.Start + list[i].Position.Length;
                        // Trailing context is the smaller of postLength and what remains; with 20
                        // characters and a match ending at 12, postLength 5 copies 12 to 16 and
                        // adds the placeholder, while postLength 10 copies 8 and adds none.
                        int end = postLength <= content.Length - start ? postLength : content.Length - start;
                        result.Append(list[i].HighlightStr);
                        result.Append(content.Substring(start, end));

                        if (postLength <= content.Length - start)
                        {
                            result.Append(placeHolder);
                        }
                    }
                }
                #endregion
                // An empty builder, as when no positions were returned, falls through to the
                // plain-text fallback.
                if (result.Length > 0)
                {
                    return result.ToString();
                }
            }
            string ctx = field.Value.ToString();
            // With preLength 10 and postLength 20, a 50-character text returns its first 30
            // characters plus the placeholder.
            if (ctx.Length > metchLength)
            {
                return ctx.Substring(0, metchLength) + placeHolder;
            }
            else
            {
                return ctx;
            }
        }

        #endregion
    }
}
