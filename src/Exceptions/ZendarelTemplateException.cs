#region Using Directives

using System;

#endregion

namespace Zendarel.Exceptions
{
    #region ZendarelTemplateException

    /// <summary>
    /// 模板错误异常
    /// </summary>
    [Serializable]
    public class ZendarelTemplateException : ZendarelException
    {
        /// <summary>
        /// 默认构造函数
        /// </summary>
        public ZendarelTemplateException()
            : base()
        { }
    }

    #endregion
}
