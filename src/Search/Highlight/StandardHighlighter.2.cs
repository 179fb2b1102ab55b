/*
 * Builds a highlighted excerpt from one stored field of a hit document. Each match position in the
 * field is wrapped with a format string. The text is cut to preLength characters before the first
 * match and postLength characters after the last, with placeholders where wide gaps between
 * matches are dropped. The shorter Highlight overloads pass int.MaxValue for counts and lengths,
 * which keeps the whole text. When the field value is not a string or no excerpt is built, the
 * plain text is returned cut to preLength + postLength characters.
 */
using System.Text;
using System.Collections.Generic;
using Zendarel.Documents;
using Zendarel.Index;

namespace Zendarel.Search.Highlight
{
	/// <summary>
	/// 标准的的缩小高亮函数类
	/// </summary>
	public partial class StandardHighlighter
	{
		private const string DEFAULT_PLACE_HOLDER = "...";
        private const int DEFAULT_COUNT = 5;
        private HitDoc _hit;

        /// <summary>
        /// 初始化构造一个标准化缩小高亮实例
        /// </summary>
        /// <param name="hit"></param>
		public StandardHighlighter(HitDoc hit)
		{
            _hit = hit;
		}

        /// <summary>
        /// 在指定的字段上，对搜索的返回文档使用指定的格式,并且截获指定数量的总长度及高亮片段前后指定长度
        /// </summary>
        /// <param name="fieldName">字段名称</param>
        /// <param name="format">高亮格式</param>
        /// <param name="sectionCount">匹配位置的总数量</param>
        /// <param name="preLength">高亮片段之前指定的截取长度</param>
        /// <param name="postLength">高亮片段之后指定的截取长度</param>
        /// <returns>经过缩小检索优化的文本</returns>
        public string Highlight(string fieldName, string format, int sectionCount, int preLength, int postLength)
        {
            return Highlight(fieldName, format, sectionCount, preLength, postLength, DEFAULT_PLACE_HOLDER);
        }

        /// <summary>
        /// 在指定的字段上，对搜索的返回文档使用指定的格式
        /// </summary>
        /// <param name="fieldName">字段名称</param>
        /// <param name="format">高亮格式</param>
        /// <returns>经过缩小检索优化的文本</returns>
        public string Highlight(string fieldName, string format)
        {
            return Highlight(fieldName, format, int.MaxValue, int.MaxValue, int.MaxValue);
        }

        /// <summary>
        /// 在指定的字段上，使用默认的格式，对搜索的所有检索到的位置对象
        /// </summary>
        /// <param name="fieldName">字段名称</param>
        /// <returns>返回原文的源码字段</returns>
        public string Highlight(string fieldName)
        {
            return Highlight(fieldName, DEFAULT_FORMAT);
        }

        private const string DEFAULT_FORMAT = @"<code style=""font-weight:bold; color:#F00000"">{0}</code>";

        /// <summary>
        /// 判断一个位置对象是否不为临近位置
        /// </summary>
        /// <param name="list"></param>
        /// <param name="index"></param>
        /// <param name="defLength"></param>
        /// <returns></returns>
        private bool IsPrevUnNear(List<Position> list, int index, int defLength)
        {
            Position cur = list[index];
            Position prev = (index == 0 ? null : list[ index - 1]); ;
            
            // Returns true when there is no previous position, or when the previous start lies
            // more than defLength characters back. For example, starts 40 and 10 with defLength 20
            // give 30 > 20, so the result is true.
            if (prev != null)
            {
                if (cur.Start - prev.Start > defLength) return true;
                return false;
            }
            return true;
        }

        /// <summary>
        /// 判断一个位置对象最后一个是否与当前的对象不为临近位置
        /// </summary>
        /// <param name="list"></param>
        /// <param name="index"></param>
        /// <param name="defLength"></param>
        /// <returns></returns>
        private bool IsLastUnNear(List<Position> list, int index, int defLength)
        {
            Position cur = list[index];
            Position last = (index == (list.Count - 1) ? null : list[ index + 1]); ;
            
            // Works like IsPrevUnNear, but looks at the following position. It returns true for
            // the last entry, or when the next start is more than defLength past this one.
            if (last != null)
            {
                if (last.Start - cur.Start > defLength) return true;
                return false;
            }
            return true;
        }

        /// <summary>
        /// 在指定的字段上，对搜索的返回文档使用指定的格式,并且使用指定的占位符
        /// </summary>
        /// <param name="fieldName"></param>
        /// <param name="format"></param>
        /// <param name="sectionCount"></param>
        /// <param name="preLength"></param>
        /// <param name="postLength"></param>
        /// <param name="placeHolder"></param>
        /// <returns></returns>
        public string Highlight(string fieldName, string format, int sectionCount, int preLength, int postLength, string placeHolder)
        {
            // The sum is taken as a long, so the int.MaxValue defaults add up to about 4.29
            // billion instead of overflowing to a negative limit.
            long lineMaxLength = (long)preLength + postLength;
            Document doc = _hit.GetDoc();

            if (doc.GetField(fieldName) == null)
                return string.Empty;

            Field field = doc.GetField(fieldName);
            if (field.Value == null)
                return string.Empty;

            if (field.Value is string)
            {
                string text = field.Value.ToString();
                StringBuilder builder = new StringBuilder();

                List<SectionItem> items = new List<SectionItem>();

                // sectionCount is passed straight to GetAllPositions. Each item keeps the
                // formatted match and its Position, which the loop below uses to slice context out
                // of text.
                foreach (Position position in GetAllPositions(fieldName, sectionCount))
                {
                    SectionItem item = new SectionItem();

                    item.Section = string.Format(format, text.Substring(position.Start, position.Length));
                    item.Position = position;
                    items.Add(item);
                }

                for (int i = 0; i < items.Count; i++)
                {
                    if (i == 0)
                    {
                        // Only the first match gets leading context. With preLength 10, a match at
                        // 15 adds text 5..14, and a match at 3 clamps start to 0 and adds text
                        // 0..2.
                        int start = items[i].Position.Start - preLength;
                        start = start > 0 ? start : 0;
                        builder.Append(text.Substring(start, items[i].Position.Start - start));
                    }
                    if (i < items.Count - 1)
                    {
                        Position current = items[i].Position;
                        Position next = items[i + 1].Position;

                        // Matches with more than preLength + postLength characters between them are
                        // split. The first is followed by postLength characters and the
                        // placeholder, and the next match follows directly with no leading
                        // context. Closer matches keep all the text between them.
                        if (next.Start - current.Start - current.Length > lineMaxLength)
                        {
                            // Example: preLength 10 and postLength 20 give a limit of 30. A match
                            // ending at 50 with the next match at 90 leaves a gap of 40, so text
                            // 50..69 and the placeholder are added.
                            builder.Append(items[i].Section);
                            builder.Append(text.Substring(current.Start + current.Length, postLength) + placeHolder);
                        }
                        else
                        {
                            builder.Append(items[i].Section);
                            // A match ending at 50 with the next match at 70 adds text 50..69, and
                            // the next match follows right after.
                            builder.Append(text.Substring(current.Start + current.Length, (next.Start - current.Start - current.Length)));
                        }
                    }
                    else
                    {
                        // Trailing context after the last match is capped at the characters left
                        // in the text. The placeholder is added when postLength is no more than
                        // what remains. For example, with 100 characters and a match ending at 60,
                        // postLength 20 adds text 60..79 and the placeholder, while postLength 50
                        // adds text 60..99 and no placeholder.
                        int start = items[i].Position.Start + items[i].Position.Length;
                        int length = postLength <= (text.Length - start) ? postLength : (text.Length - start);
                        builder.Append(items[i].Section);
                        builder.Append(text.Substring(start, length));
                        if(postLength <= (text.Length - start))
                            builder.Append(placeHolder);
                    }
                }

                // An empty builder, as when no positions are produced, falls through to the plain
                // cut below.
                if (builder.Length > 0)
                    return builder.ToString();
            }

            string temp = field.Value.ToString();

            // Example: preLength 10 and postLength 20 with a 50-character value return its first
            // 30 characters plus the placeholder. With the int.MaxValue defaults the limit exceeds
            // any string length, so the whole text is returned.
            if (temp.Length > lineMaxLength)
            {
                return temp.Substring(0, (int)lineMaxLength) + placeHolder;
            }

            return temp;
        }

        private class SectionItem
        {
            private string section;
            private Position position;

            public string Section
            {
                get { return section; }
                set { section = value; }
            }

            public Position Position
            {
                get { return position; }
                set { position = value; }
            }
        }
    }
}
