/*
 * Declares a serializable ZendarelException subtype whose only constructor forwards a message to
 * the base.
 */
using System;

namespace Zendarel.Exceptions
{
    [Serializable]
    public class ZendarelDocbaseException : ZendarelException
    {
        public ZendarelDocbaseException(string message) : base(message) { }
    }
}
