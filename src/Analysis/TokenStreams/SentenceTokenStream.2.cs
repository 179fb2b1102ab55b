/*
 * Splits each text chunk read from an inner token stream into smaller tokens that match a regular
 * expression, and hands them out one per Next call. The matches from a chunk are buffered in a
 * queue, and the queue is emptied before the inner stream is read again. Current returns whichever
 * token Next last dequeued. Close and Dispose pass the shutdown on to the inner stream.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Text.RegularExpressions;
using System.Runtime.CompilerServices;

namespace Zendarel.Analysis.TokenStreams
{
    /// <summary>
    /// 构建用于处理句子中词语的流
    /// </summary>
    [Serializable]
    public class SentenceTokenStream : ITokenStream, IDisposable
    {
        /// <summary>
        /// Pattern applied to each chunk. The constructor sets it to \w+, so by default each run of
        /// word characters becomes a token.
        /// </summary>
        private string acceptExpr;
        private Queue<Token> completedTokenQueue;
        private Token currToken;
        private ITokenStream innerStream;

        /// <summary>
        /// 获取或设置分词的规则
        /// <para>该规则由<see cref="Regex"/>确定</para>
        /// </summary>
        public string AcceptExpr
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                string ret = acceptExpr;
                return ret;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                acceptExpr = value;
            }
        }

        /// <summary>
        /// 构造分析句子的流
        /// </summary>
        /// <param name="stream">提供文字块的流</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public SentenceTokenStream(ITokenStream stream)
        {
            this.completedTokenQueue = new Queue<Token>();
            innerStream = stream;

            AcceptExpr = @"\w+";
        }

        /// <summary>
        /// 判断标记流中是否还有下一个标记
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Next()
        {
            bool ret;

            // Buffered tokens are served first, so a chunk with several matches yields one token
            // per call without touching the inner stream.
            if (completedTokenQueue.Count > 0)
            {
                currToken = completedTokenQueue.Dequeue();
                ret = true;
            }
            else
            {
                while (innerStream.Next())
                {
                    // The static Regex.Matches builds or reuses a cached regex for the pattern.
                    // Because of IgnoreCase, letters in the pattern match either case in the text.
                    var matches = Regex.Matches(innerStream.Current.Keyword, AcceptExpr, RegexOptions.IgnoreCase | RegexOptions.Compiled);
                    foreach (Match m in matches)
                    {
                        // Offsets are made absolute by adding the match index to the chunk's
                        // start. A chunk "hi there" starting at 10 gives "hi" at 10 with length 2
                        // and "there" at 13 with length 5.
                        Token token = new Token(m.Value, innerStream.Current.Start + m.Index, m.Length);
                        completedTokenQueue.Enqueue(token);
                    }

                    // If the chunk had no matches, the loop reads on to the next chunk.
                    if (completedTokenQueue.Count > 0)
                    {
                        currToken = completedTokenQueue.Dequeue();
                        ret = true;
                        return ret;
                    }
                }
                // Both the inner stream and the buffer are empty. Current keeps its previous token
                // while false is returned.
                ret = false;
            }

            return ret;
        }

        /// <summary>
        /// 获取标记流的当前标记
        /// </summary>
        public Token Current
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                Token ret = currToken;
                return ret;
            }
        }

        /// <summary>
        /// 关闭标记流
        /// <para>当标记流关闭之后不能继续使用，即不能再调用该标记流中的一切方法，
        /// 否则得到的结果可能是不确定的。</para>
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Close()
        {
            innerStream.Close();
            currToken = null;
            completedTokenQueue.Clear();
        }

        /// <summary>
        /// 释放标记流占用的资源
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Dispose()
        {
            // Close runs first, so the inner stream is closed and the buffer cleared. The fields
            // are then nulled, and after that a further Next or Close throws
            // NullReferenceException.
            Close();
            innerStream.Dispose();
            currToken = null;
            completedTokenQueue = null;
            innerStream = null;
        }
    }
}
