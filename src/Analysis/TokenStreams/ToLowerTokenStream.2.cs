/*
 * Wraps another token stream and lower-cases each token's keyword in place after the inner stream
 * advances; Current, Close and Dispose pass through to the inner stream.
 */
using System;
using System.Runtime.CompilerServices;

namespace Zendarel.Analysis.TokenStreams
{
    /// <summary>
    /// 分词后续事件处理者——规格小写类
    /// </summary>
    [Serializable]
    public class ToLowerTokenStream : ITokenStream
    {
        /// <summary>
        /// 保存下层数据源
        /// </summary>
        private ITokenStream m_Token;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="stream"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ToLowerTokenStream(ITokenStream stream)
        {
            m_Token = stream;
        }

        /// <summary>
        /// 实现接口：ITokenStream
        /// </summary>
        /// <returns>返回是否有下一个</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Next()
        {
            try
            {
                bool bln = m_Token.Next();
                return bln;
            }
            finally
            {
                // The finally block runs even when Next returns false or throws, so an exhausted
                // stream lowers its last token again, which leaves it unchanged; the null check
                // covers a stream that never produced a token.
                if (m_Token.Current != null)
                {
                    // The token object is shared, so the inner stream's Current also sees the
                    // lowered text; ToLower follows the current culture.
                    m_Token.Current._keyword = m_Token.Current._keyword.ToLower();
                }
            }
        }

        /// <summary>
        /// 实现接口：ITokenStream
        /// </summary>
        public Token Current
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return m_Token.Current;
            }
        }

        /// <summary>
        /// 实现接口：ITokenStream
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Close()
        {
            m_Token.Close();
        }

        /// <summary>
        /// 实现接口：IDisposable
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Dispose()
        {
            Close();
            m_Token.Dispose();
        }
    }
}
