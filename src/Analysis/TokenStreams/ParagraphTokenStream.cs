/*
 * Splits a text into word tokens by running the \w+ regular expression over it one match at a
 * time, a match per Next call, with each token holding the matched text, its start offset and its
 * length. Current holds the token from the last successful Next.
 */
namespace Zendarel.Analysis.TokenStreams
{
using System;
using System.Linq;
using sys = System;

using System.Text.RegularExpressions;

    /**
     * 分段的筛子
     */
    [Serializable]
    public class ParagraphTokenStream
        : ITokenStream
    {
        private Regex m_Pattern;
        private Match m_Match;
        private Token m_Token;

        public ParagraphTokenStream(string text)
        {
            m_Pattern = new Regex(@"\w+", RegexOptions.Compiled | RegexOptions.IgnoreCase);   //连续的单词
            // Only the first match is found here; each later one comes from NextMatch as Next
            // moves forward.
            m_Match = m_Pattern.Match(text);
        }

        public bool Next()
        {
            if (m_Match.Success)
            {
                m_Token = new Token(m_Match.Value, m_Match.Index, m_Match.Length);
                m_Match = m_Match.NextMatch();

                return true;
            }

            return false;
        }

        public Token Current
        {
            get
            {
                return m_Token;
            }
        }

        public void Close()
        {
            m_Token = null;
            m_Match = null;
            m_Pattern = null;
        }

        public void Dispose()
        {
        }
    }
}
