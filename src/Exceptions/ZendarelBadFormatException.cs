/*
 * Serializable ZendarelException subtype that adds no members and has only a parameterless
 * constructor.
 */
using System;
using System.Xml.Serialization;

namespace Zendarel.Exceptions
{
    /// <summary>
    /// 共享对象格式异常.
    /// </summary>
    [Serializable]
    public class ZendarelBadFormatException : ZendarelException
    {
        public ZendarelBadFormatException()
            : base()
        {

        }
    }
}
