/*
 * Splits the tokens of a wrapped stream into sentence-punctuation tokens. Each child token is
 * searched with AcceptExpr, and every match becomes a token placed in the original text. Child
 * tokens without a match are skipped. Matches are queued, so Next hands them out one at a time
 * before it reads the child again.
 */
using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Zendarel.Analysis.TokenStreams
{
    /// <summary>句词元标记流</summary>
    [Serializable]
    public class SentenceTokenStream : ITokenStream, IDisposable
    {
        /// <summary>
        /// Holds the matches from the last child token that had any. Next reads the child again
        /// only when this queue is empty.
        /// </summary>
        private Queue<Token> _items;
        private Token _current;
        private ITokenStream _child;
        private string _expr;
        /// <summary>获取或设置接受表达式</summary>
        public string AcceptExpr
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _expr; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { _expr = value; }
        }
        /// <summary>初始化 SentenceTokenStream 类的新实例。</summary>
        /// <param name="stream">基础词流。</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public SentenceTokenStream(ITokenStream stream)
        {
            _items = new Queue<Token>();
            _child = stream;
            // The default accepts a run of one or more listed marks plus one optional closing
            // quote, so "！！”" becomes a single token.
            AcceptExpr = @"[。，．？！…]+[”’]?";
        }

        #region ITokenStream 成员

        /// <summary>将流移至下一个标记。如果成功，则为true；如果流中已经没有更多的标记，则为false。</summary>
        /// <returns>如果下一个标记存在，则为true，否则为false。</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Next()
        {
            if (_items.Count == 0)
            {
                while (_child.Next())
                {
                    // The current expression is used on every call, so a changed AcceptExpr
                    // applies to the next child token read. Match.Index counts from the start of
                    // the keyword: a child "好。" at Start 10 gives "。" at 11, length 1.
                    MatchCollection mc = Regex.Matches(_child.Current.Keyword, AcceptExpr, RegexOptions.IgnoreCase | RegexOptions.Compiled);
                    if (mc.Count > 0)
                    {
                        foreach (Match m in mc)
                        {
                            // 修正位置
                            Token token = new Token(m.Value, _child.Current.Start + m.Index, m.Length);
                            _items.Enqueue(token);
                        }
                        // 取下一词
                        return Next();
                    }
                }
                // Reached only when the child runs out with no further match; Current keeps its
                // last value.
                return false;   // 再也没有节点了
            }
            else
            {
                _current = _items.Dequeue();
                return true;
            }
        }

        /// <summary>获取流中的当前标记。</summary>
        public Token Current
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _current;
            }
        }

        /// <summary>关闭底层字词流，并释放资源。</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Close()
        {
            _child.Close();
            _current = null;
            _items.Clear();
        }

        /// <summary>关闭底层字词流，并释放资源。</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Dispose()
        {
            // Close runs before the child is disposed. Afterwards the fields are null, so any
            // further Next or Close throws NullReferenceException.
            Close();
            _child.Dispose();
            _current = null;
            _items = null;
            _child = null;
        }

        #endregion

    }
}
