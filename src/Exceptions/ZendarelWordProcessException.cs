using System;

namespace Zendarel.Exceptions
{
    /// <summary>
    /// Carries only a message; everything else comes from ZendarelException.
    /// </summary>
    [Serializable()]
    public class ZendarelWordProcessException : ZendarelException
    {
        public ZendarelWordProcessException(String message)
            : base(message)
        {

        }
    }
}
