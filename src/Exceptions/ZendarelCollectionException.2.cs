/*
 * Exception type with a single parameterless constructor and no members of its own.
 */
using System;


namespace Zendarel.Exceptions
{
    public class ZendarelCollectionException : Exception
    {
        /// <summary>
        /// Ctor
        /// </summary>
        public ZendarelCollectionException()
        {
        }
    }
}
