using System;
using System.Runtime.CompilerServices;

namespace Zendarel.Exceptions
{
    /// <summary>HTML异常类</summary>
    [Serializable]
    public class ZendarelHtmlException : ZendarelException
    {
        /// <summary>初始化新的 ZendarelHtmlException 类的新实例。</summary>
        /// <param name="message">表示发生错误的消息。</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ZendarelHtmlException(string message) : base(message) { }
    }
}
