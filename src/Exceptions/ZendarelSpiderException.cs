#region Using Directives

using System;

#endregion

namespace Zendarel.Exceptions
{
    #region ZendarelSpiderException

    /// <summary>
    /// 蜘蛛异常类
    /// </summary>
    [Serializable]
    public class ZendarelSpiderException : ZendarelException
    {
        /// <summary>
        /// 默认构造函数
        /// </summary>
        public ZendarelSpiderException() : base()
        { }
    }

    #endregion
}
