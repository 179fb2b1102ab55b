/*
 * Serializable exception type that takes only a message and passes it unchanged to the
 * ZendarelException base.
 */
using System;

using System.Runtime.CompilerServices;

namespace Zendarel.Exceptions
{
    [Serializable]
    public class ZendarelHtmlException : ZendarelException
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ZendarelHtmlException(string message) : base(message)
        {
        }
    }
}
