/*
 * Builds and maintains word lists held as the keys of a Hashtable, each stored with a null value.
 * Load and Open read one word per line, lowercased and without duplicates, from a string or a
 * file. Merge loads a dictionary file through Open, adds the new words found in a second file, and
 * writes the whole set back over the dictionary file.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections;

namespace Zendarel.Helpers
{
    /// <summary>
    /// 字典辅助类，提供对字典的操作方法
    /// </summary>
    public static class DictionaryHelper
    {
        /// <summary>
        /// 将指定名称的文件中的单词提取出来载入为一个<see cref="IDictionary"/>
        /// </summary>
        /// <param name="text">文件内容</param>
        /// <returns>词典</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IDictionary Load(string text)
        {
            IDictionary wt = new Hashtable();

            using (StringReader reader = new StringReader(text))
            {
                // Peek returns -1 at end of input, which ends the loop. Blank lines are added as a
                // key too.
                while (reader.Peek() > 0)
                {
                    // ToLower uses the current culture, so the same text can yield different keys
                    // under different cultures.
                    string word = reader.ReadLine().ToLower();
                    if (!wt.Contains(word))
                        wt.Add(word, null);
                }
            }

            return wt;
        }

        /// <summary>
        /// 打开指定名称的文件，将其载入为一个<see cref="IDictionary"/>
        /// </summary>
        /// <param name="file">文件名称</param>
        /// <returns>词典</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IDictionary Open(string file, Encoding encoding)
        {
            IDictionary wt = new Hashtable();

            using (StreamReader reader = new StreamReader(file, encoding))
            {
                while (reader.Peek() > 0)
                {
                    string word = reader.ReadLine().ToLower();
                    if (!wt.Contains(word))
                        wt.Add(word, null);
                }
            }

            return wt;
        }

        /// <summary>
        /// 将文件中的单词合并到指定名称的字典文件中
        /// </summary>
        /// <param name="dictFile">字典文件名称</param>
        /// <param name="wordFile">单词文件名称</param>
        /// <returns>单词数量</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int Merge(string dictFile, string wordFile, Encoding encoding)
        {
            IDictionary dict = Open(dictFile, encoding);

            // Only runs of three or more ASCII lowercase letters count as words. Since lines are
            // lowercased first, "The Cat, ox!" yields "the" and "cat" but not "ox". Digits and
            // accented letters break a word.
            Regex matcher = new Regex(@"[a-z]{3,}", RegexOptions.Compiled);

            using (StreamReader reader = new StreamReader(wordFile, encoding))
            {
                while (reader.Peek() > 0)
                {
                    // 是否有新出现的单词
                    string line = reader.ReadLine().ToLower();

                    foreach (Match mc in matcher.Matches(line))
                    {
                        string word = mc.Value.ToLower().Trim();
                        if (!dict.Contains(word))
                            dict.Add(word, null);
                    }
                }
            }

            // With append set to false, the dictionary file is truncated and every key is
            // rewritten. Hashtable enumeration order is unspecified, so the original line order is
            // not kept.
            using (StreamWriter writer = new StreamWriter(dictFile, false, encoding))
            {
                foreach (string str in dict.Keys)
                {
                    writer.WriteLine(str);
                }
            }


            // The count is the full dictionary size after merging, not the number of words added.
            return dict.Count;
        }

    }
}
