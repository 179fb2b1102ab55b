/*
 * Wraps another token stream and lowercases each token's _keyword as it is produced. Next,
 * Current, Close and Dispose pass through to the wrapped stream.
 */
namespace Zendarel.Analysis.TokenStreams
{
using System;
using sys = System;

    /**
     * 换大小写的筛子
     */
    /// <remarks>
    /// this is for formatting keyword
    /// </remarks>
    [Serializable]
    public class ToLowerTokenStream
        : ITokenStream
    {
        private ITokenStream m_Reader;

        public ToLowerTokenStream(ITokenStream stream)
        {
            m_Reader = stream;
        }

        public bool Next()
        {
            try
            {
                return m_Reader.Next();
            }
            finally
            {
                if (m_Reader.Current != null)
                {
                    m_Reader.Current._keyword = m_Reader.Current._keyword.ToLower();
                }
            }
        }

        public Token Current
        {
            get
            {
                return m_Reader.Current;
            }
        }

        public void Close()
        {
            m_Reader.Close();
        }

        public void Dispose()
        {
            this.Close();
            m_Reader.Dispose();
        }
    }
}
