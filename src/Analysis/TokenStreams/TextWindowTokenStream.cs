/*
 * Cuts each token from a wrapped stream into every substring of a fixed window size, sliding one
 * character at a time. Each substring is yielded as a new token positioned at the source token's
 * start plus the offset. Windows from one source token are queued, and Next drains that queue
 * before reading further from the source. Close and Dispose pass through to the wrapped stream.
 */
using System;
using System.Collections.Generic;

namespace Zendarel.Analysis.TokenStreams
{
    public class TextWindowTokenStream : global::Zendarel.Analysis.ITokenStream, global::System.IDisposable
    {
        #region 字段
        private global::Zendarel.Analysis.ITokenStream source;
        private global::System.Int32 windowSize;
        private global::System.Collections.Generic.Queue<global::Zendarel.Analysis.Token> pending;
        private global::Zendarel.Analysis.Token current;
        #endregion

        #region 构造
        public TextWindowTokenStream(global::Zendarel.Analysis.ITokenStream stream, global::System.Int32 windowSize)
        {
            this.source = stream;
            this.windowSize = windowSize;
            this.pending = new global::System.Collections.Generic.Queue<global::Zendarel.Analysis.Token>();
        }
        #endregion

        #region ITokenStream 成员

        /// <summary>
        /// 移至下个位置
        /// </summary>
        public global::System.Boolean Next()
        {
            // Queued windows are returned before the source is advanced again.
            if (this.pending.Count > 0)
            {
                this.current = this.pending.Dequeue();
                return true;
            }
            else
            {
                while (this.source.Next())
                {
                    // For keyword "abcd" at Start 5 with window 2, i runs 0 to 2, giving "ab" at
                    // 5, "bc" at 6 and "cd" at 7; a keyword shorter than the window gives no
                    // windows.
                    for (int i = 0; i <= this.source.Current.Keyword.Length - this.windowSize; i++)
                    {
                        global::Zendarel.Analysis.Token t = new Zendarel.Analysis.Token(
                            this.source.Current.Keyword.Substring(i, this.windowSize),
                            this.source.Current.Start + i,
                            this.windowSize);

                        this.pending.Enqueue(t);
                    }

                    // After one source token is queued, its first window is returned; a token that
                    // gave none lets the loop read the next token.
                    if (this.pending.Count > 0)
                    {
                        this.current = this.pending.Dequeue();
                        return true;
                    }
                }
                // Reached only when the source is exhausted; Current keeps the last window
                // returned.
                return false;
            }
        }

        /// <summary>
        /// 当前
        /// </summary>
        public global::Zendarel.Analysis.Token Current
        {
            get { return this.current; }
        }

        #endregion

        #region IDisposable 成员

        /// <summary>
        /// 关闭
        /// </summary>
        public void Close()
        {
            this.source.Close();
            this.current = null;
            this.pending.Clear();
        }

        /// <summary>
        /// 释放
        /// </summary>
        public void Dispose()
        {
            // After Dispose the fields are null, so the stream cannot be used again.
            this.Close();
            this.source.Dispose();
            this.current = null;
            this.pending = null;
            this.source = null;
        }

        #endregion
    }
}
