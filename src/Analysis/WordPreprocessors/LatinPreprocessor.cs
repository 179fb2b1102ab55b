/*
 * Treats a word as a keyword when every character is an ASCII letter or digit; an empty word also
 * passes, since a failed match has length zero.
 */
using System;
using System.Text.RegularExpressions;

namespace Zendarel.Analysis.WordPreprocessors
{
    [Serializable]
    public class LatinPreprocessor : IWordPreprocessor
    {
        private static Regex regex = new Regex("^[a-zA-Z0-9]+$", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        #region IWordPreprocessor 成员

        public bool IsKeyword(string keyword)
        {
            return regex.Match(keyword).Length.Equals(keyword.Length);
        }

        #endregion
    }
}
