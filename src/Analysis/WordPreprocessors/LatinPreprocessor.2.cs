/*
 * Decides whether a word may serve as a keyword by checking that one shared, compiled,
 * case-insensitive pattern covers the whole word.
 */
using System.Text.RegularExpressions;

namespace Zendarel.Analysis.WordPreprocessors
{
    /// <summary>
    /// 拉丁语预处理器
    /// </summary>
    [System.Serializable]
    public class LatinPreprocessor : IWordPreprocessor
    {
        /// <summary>
        /// A dot, dash, slash, apostrophe or colon counts only when no digit follows it, so
        /// "e-mail" matches whole while "1.2" stops after "1".
        /// </summary>
        private static Regex _regex = new Regex(@"(?:[a-z]|(?![0-9])[\.\-/'\:]|[0-9\,])+", RegexOptions.Compiled | RegexOptions.IgnoreCase);

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public LatinPreprocessor()
        {
            
        }

        /// <summary>
        /// 判断词汇是否是关键词<br/>
        /// 返回值含义：<br/>
        /// True:此词汇是关键词<br/>
        /// False:此词汇不是关键词<br/>
        /// </summary>
        /// <param name="keyword">待检测的词语</param>
        /// <returns>此词语是否可以当关键词使用</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public bool IsKeyword(string keyword)
        {
            // A match can only reach the word's full length by spanning all of it, so "1.2" gives
            // 1 of 3 and fails; with no match the length is 0.
            bool re = _regex.Match(keyword).Length.Equals(keyword.Length);
            return re;
        }
    }
}
