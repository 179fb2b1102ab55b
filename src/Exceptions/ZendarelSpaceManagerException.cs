using System;

namespace Zendarel.Exceptions
{
    /// <summary>
    /// 采集姬空间管理异常
    /// </summary>
    [Serializable]
    public class ZendarelSpaceManagerException : ZendarelException
    {
        /// <summary>
        /// 实例化采集姬空间管理异常
        /// </summary>
        public ZendarelSpaceManagerException()
            : base()
        {
        }
    }
}
