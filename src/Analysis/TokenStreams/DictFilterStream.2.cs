/*
 * Wraps another token stream and drops every token whose Keyword is a key of FilterDict, passing
 * the rest through unchanged. Next pulls from the inner stream until it finds a keyword that is
 * not in the dictionary. Current then reads straight from the inner stream, so both share one
 * position. Close and Dispose forward to the inner stream.
 */
namespace Zendarel.Analysis.TokenStreams
{
    ///<summary>
    ///过滤字典词的标记流
    ///</summary>
    [System.SerializableAttribute]
    public class DictFilterStream : ITokenStream, System.IDisposable
    {
        private ITokenStream m_Stream;
        /// <summary>
        /// The constructor leaves this null, so it must be assigned before the first Next call,
        /// because Next looks keys up in it.
        /// </summary>
        private System.Collections.IDictionary m_FilterDict;

        ///<summary>
        ///获取或设置过滤的字典
        ///</summary>
        public System.Collections.IDictionary FilterDict
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get { return m_FilterDict; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set { m_FilterDict = value; }
        }

        ///<summary>
        ///初始化类的实例
        ///</summary>
        ///<param name="stream">过滤的标记流</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public DictFilterStream(ITokenStream stream)
        {
            m_Stream = stream;
        }

        ///<summary>
        ///移动到下一个标记
        ///</summary>
        ///<returns>是否成功移动到下一个标记，返回false时表示枚举完毕</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public bool Next()
        {
            // Consumes inner tokens one at a time. For example, with keys {"the"} and input a,
            // the, book, the first call yields a, the second skips the and yields book, and the
            // third returns false.
            while (m_Stream.Next())
            {
                if (!this.FilterDict.Contains(m_Stream.Current.Keyword))
                    return true;
            }

            return false;
        }

        ///<summary>
        ///获取当前的标记
        ///</summary>
        public Token Current
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                // Valid only after Next returned true; it is the inner stream's current token, not
                // a copy kept here.
                return m_Stream.Current;
            }
        }

        ///<summary>
        ///关闭枚举
        ///</summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Close()
        {
            m_Stream.Close();
        }

        ///<summary>
        ///释放所有资源
        ///</summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Dispose()
        {
            // Closes before disposing, so the inner stream's Close runs first.
            this.Close();
            m_Stream.Dispose();
        }
    }
}
