/*
 * Exception carrying a message, derived from the shared ZendarelException base type.
 */
using System;
using Zendarel.Common;

namespace Zendarel.Exceptions
{
    [global::System.Serializable]
    public class ZendarelDocbaseException : ZendarelException
    {

        public ZendarelDocbaseException(string message) : base(message) { }


    }
}
