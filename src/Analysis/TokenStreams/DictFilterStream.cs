/*
 * Filters a token stream by dropping every token whose keyword is a key of a dictionary. Next
 * pulls tokens from the wrapped stream and stops at the first one not found in FilterDict, while
 * Current simply exposes the wrapped stream's current token, so the two stay in step. FilterDict
 * is not set by the constructor and must be assigned before the first Next call. Close and Dispose
 * pass through to the wrapped stream.
 */
using System;
using System.Collections;

namespace Zendarel.Analysis.TokenStreams
{
    /// <summary>
    /// 指定过滤词典的过滤流
    /// </summary>
    [Serializable]
    public class DictFilterStream : ITokenStream, IDisposable
    {
        /// <summary>
        /// Keys of this dictionary are the keywords to drop; only Contains is used, so the values
        /// are ignored.
        /// </summary>
        private System.Collections.IDictionary filterDict;
        /// <summary>
        /// Source of all tokens; this stream never buffers or copies them.
        /// </summary>
        private ITokenStream stream;

        /// <summary>
        /// 指定初始流时实例化过滤流
        /// </summary>
        /// <param name="stream">初始流</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public DictFilterStream(ITokenStream stream)
        {
            // The filter dictionary stays null here, so Next would throw a NullReferenceException
            // until FilterDict is set.
            this.stream = stream;
        }

        /// <summary>
        /// 前置流流到过滤流中
        /// </summary>
        /// <returns>True如果还有标记</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public bool Next()
        {
            // Keeps advancing the wrapped stream past filtered tokens; for keywords "a", "the",
            // "b" with "the" in the dictionary, calls return at "a", then at "b", then false.
            while (this.stream.Next() == true)
            {
                // Lookup is by the token's Keyword through IDictionary.Contains, so matching
                // follows the dictionary's own key comparison.
                if (this.FilterDict.Contains(this.stream.Current.Keyword) == false)
                    return true;
            }
            // Reached only when the wrapped stream is exhausted; any trailing filtered tokens are
            // consumed along the way.
            return false;
        }

        /// <summary>
        /// 获取过滤流的过滤词典
        /// </summary>
        public IDictionary FilterDict
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get { return this.filterDict; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set { this.filterDict = value; }
        }


        /// <summary>
        /// 获取过滤流当前的标记对象
        /// </summary>
        public Token Current
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                // Valid only after Next returned true, because it is the wrapped stream's position
                // that Next left on a kept token.
                return this.stream.Current;
            }
        }

        /// <summary>
        /// 关闭过滤流中所有资源
        /// </summary>

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Close()
        {
            // Closing is delegated entirely; this stream holds no resources of its own.
            this.stream.Close();
        }

        /// <summary>
        /// 释放过滤流对象
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Dispose()
        {
            // Close runs before the wrapped stream's Dispose, so the wrapped stream sees both
            // calls in that order.
            this.Close();
            this.stream.Dispose();
        }
    }
}
