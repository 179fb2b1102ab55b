/*
 * Serializable ZendarelException subtype with only a parameterless constructor and no added
 * members.
 */
using System;

namespace Zendarel.Exceptions
{
    [Serializable]
    public class ZendarelDuplicateObjectException : ZendarelException
    {
        public ZendarelDuplicateObjectException()
            : base()
        {

        }
    }
}
