using System;
using System.IO;
using System.Collections;

using System.Text;
using System.Text.RegularExpressions;
using System.Runtime.CompilerServices;

namespace Zendarel.Helpers
{
    /// <summary>字典助手类</summary>
    public static class DictionaryHelper
    {
        /// <summary>读取字典文件</summary>
        /// <param name="text">字典文本</param>
        /// <returns>字典表</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IDictionary Load(string text)
        {
            // Keys are the lowercased lines and every value is null, so the table works as a set.
            // Empty text gives an empty table, and a blank line adds an empty-string key.
            IDictionary table = new Hashtable();
            using (StringReader reader = new StringReader(text))
            {
                //一次性读入来提高性能，但是启动会影响
                while (reader.Peek() > 0)
                {
                    //转成小写
                    string word = reader.ReadLine().ToLower();
                    // ToLower uses the current culture. Lines that differ only in case therefore
                    // end up as one key.
                    if (!table.Contains(word))
                    { table.Add(word, null); }
                }
            }
            return table;
        }

        /// <summary>打开文件</summary>
        /// <param name="file">文件路径</param>
        /// <param name="encoding">编码</param>
        /// <returns>列表</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IDictionary Open(string file, Encoding encoding)
        {
            IDictionary table = new Hashtable();

            using (StreamReader reader = new StreamReader(file, encoding))
            {
                //一次性读入来提高性能，但是启动会影响
                while (reader.Peek() > 0)
                {
                    //转成小写
                    string word = reader.ReadLine().ToLower();
                    if (!table.Contains(word))
                    { table.Add(word, null); }
                }
            }

            return table;
        }

        /// <summary>合并字典文件</summary>
        /// <param name="dictFile">字典文件路径</param>
        /// <param name="wordFile">词文件路径</param>
        /// <param name="encoding">编码</param>
        /// <returns>返回总数据行。</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int Merge(string dictFile, string wordFile, Encoding encoding)
        {
            // 将字典读入到列表
            IDictionary table = Open(dictFile, encoding);
            // 创建首词正则
            Regex expr = new Regex(@"(?<=^\d+(\.|、))[^a-z0-9]+", RegexOptions.Compiled);

            #region 单词处理

            //使用编码读入
            using (StreamReader reader = new StreamReader(wordFile, encoding))
            {
                while (reader.Peek() > 0)
                {
                    string lines = reader.ReadLine().ToLower();

                    // Matches the word after the leading digits and "." or "、", made of characters
                    // outside a-z and 0-9. The lookbehind keeps the number and that punctuation out
                    // of the match, so "12、任务" yields "任务" and "3.abc" yields nothing. Without
                    // Multiline, ^ gives at most one match per line.
                    MatchCollection mcol = expr.Matches(lines);

                    foreach (Match m in mcol)
                    {
                        string result = m.Value.ToLower().Trim();
                        if (!table.Contains(result))
                        {
                            table.Add(result, null);
                        }
                    }
                }
            }

            #endregion

            #region 输出

            //输出新文件
            StreamWriter writer = new StreamWriter(dictFile, false, encoding);

            // The dictionary file is overwritten only after both readers have closed. Words are
            // written in Hashtable order, not the file's original line order.
            try
            {
                foreach (var item in table.Keys)
                {
                    var line = item as string;

                    writer.WriteLine(line);
                }
            }

            finally
            {
                if (writer != null) { writer.Dispose(); }
            }

            #endregion

            // The count covers the existing words and the newly added ones.
            return table.Count;
        }
    }
}
