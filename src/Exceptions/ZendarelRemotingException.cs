/*
 * Serializable ZendarelException subtype that can be created with or without a message, which is
 * passed to the base.
 */
using System;

namespace Zendarel.Exceptions
{
    [Serializable]
    public class ZendarelRemotingException : ZendarelException
    {
        public ZendarelRemotingException(String message)
            : base(message)
        {

        }
        public ZendarelRemotingException()
        {
        }
    }
}
