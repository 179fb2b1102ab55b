/*
 * Wraps another token stream and passes on only tokens whose keyword does not match the FilterExpr
 * regular expression. Next keeps advancing the wrapped stream until a non-matching token appears,
 * and Current then reads that token straight from the wrapped stream. FilterExpr must be set
 * before Next runs, because Regex.Match throws on a null pattern.
 */
using System;
using System.Text.RegularExpressions;

namespace Zendarel.Analysis.TokenStreams
{
    /// <summary>
    /// 使用正则表达式过滤关键词的词元流
    /// </summary>
    [Serializable]
    public class ExprFilterStream :ITokenStream, IDisposable
    {
        private string _FilterExpr;
        /// <summary>
        /// 过滤条件
        /// </summary>
        public string FilterExpr
        {
            get { return _FilterExpr; }
            set { _FilterExpr = value; } 
        }
        private ITokenStream _TokenStream;
        public ExprFilterStream(ITokenStream stream)
        {
            _TokenStream = stream;
            
        }
        #region ITokenStream Members
        /// <summary>
        /// 下一个
        /// </summary>
        public bool Next()
        {
            while (_TokenStream.Next())
            {
                // The match can occur anywhere in the keyword, so the pattern "ab" also drops
                // "cab".
                if (!Regex.Match(_TokenStream.Current.Keyword, this.FilterExpr).Success)
                    return true;
            }
            // Reached only when the wrapped stream is exhausted.
            return false;

        }

        /// <summary>
        /// 当前词
        /// </summary>
        public Token Current
        {
            get { return _TokenStream.Current; }
        }
        /// <summary>
        /// 关闭
        /// </summary>
        public void Close()
        { _TokenStream.Close(); }
        /// <summary>
        /// 释放
        /// </summary>
        public void Dispose()
        {
            this.Close();
            // The wrapped stream is closed first, then disposed.
            _TokenStream.Dispose();
        }
        #endregion
    }
}
