/*
 * Splits a string into tokens with one regular expression and hands them out one at a time as
 * Token objects holding text, start index and length. The constructor finds the first match. Each
 * Next call turns that pending match into the current token and advances to the following one, so
 * Current is null until the first Next. Close drops all state.
 */
using System;
using System.Text.RegularExpressions;
using System.Runtime.CompilerServices;

namespace Zendarel.Analysis.TokenStreams
{
    /// <summary>
    /// 中文分词的基本依据——分段算法
    /// </summary>
    [Serializable]
    public class ParagraphTokenStream : ITokenStream
    {
        #region 私有成员

        /// <summary>
        /// 保存分段正则引擎
        /// </summary>
        private Regex m_RegEx;

        /// <summary>
        /// 表示当前分段的信息
        /// </summary>
        private Match m_Match;

        /// <summary>
        /// 当前分段的附加信息
        /// </summary>
        private Token m_Token;

        #endregion

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="text">用于分段的字符串</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ParagraphTokenStream(string text)
        {
            m_RegEx = new Regex(@"[\w\x27\.@-]+|[\u0100-\uFFFF]+", RegexOptions.Compiled | RegexOptions.IgnoreCase);
            m_Match = m_RegEx.Match(text);
        }

        /// <summary>
        /// 实现接口：ITokenStream
        /// </summary>
        /// <returns>返回是否有下一个</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Next()
        {
            if (m_Match.Success == true)
            {
                m_Token = new Token(m_Match.Value, m_Match.Index, m_Match.Length);
                m_Match = m_Match.NextMatch();
                return true;
            }
            // Once the matches run out, Current keeps returning the last token.
            return false;
        }

        /// <summary>
        /// 实现接口：ITokenStream
        /// </summary>
        public Token Current
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return m_Token;
            }
        }

        /// <summary>
        /// 实现接口：ITokenStream
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Close()
        {
            m_Token = null;
            m_Match  = null;
            m_RegEx = null;
        }

        /// <summary>
        /// 实现接口：IDisposable
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Dispose()
        {
        }
    }
}
