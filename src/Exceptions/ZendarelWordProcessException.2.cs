/*
 * Defines the exception raised while analysing word groups, which carries only a message passed to
 * the ZendarelException base.
 */
using System;
using System.Runtime.CompilerServices;

namespace Zendarel.Exceptions
{
    /// <summary>
    /// 分析词组时所生成的异常
    /// </summary>
    /// <see cref="ZendarelException"/>
    [Serializable]
    public class ZendarelWordProcessException : ZendarelException
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ZendarelWordProcessException(string message)
            : base(message)
        {
        }
    }
}
