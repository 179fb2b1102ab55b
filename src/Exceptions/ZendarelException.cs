/*
 * Declares the library's base exception, which has the three usual Exception constructors, and an
 * I/O subclass of it; both are marked serializable.
 */
using System;

namespace Zendarel.Exceptions
{
    /// <summary>
    /// Webus异常类
    /// </summary>
    [Serializable]
    public class ZendarelException : Exception
    {
        public ZendarelException()
            : base()
        {
        }

        public ZendarelException(string message)
            : base(message)
        {
        }

        public ZendarelException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }

    [Serializable]
    public class ZendarelIOException : ZendarelException
    {
        /// <summary>
        /// This is the subclass's only constructor, so it takes a message and cannot carry an inner
        /// exception.
        /// </summary>
        public ZendarelIOException(string message)
            : base(message)
        {
        }
    }
}
