/*
 * One method, Log, takes each exception to be recorded.
 */
using System;

namespace Zendarel.Exceptions
{
    /// <summary>
    /// 错误日志记录器。
    /// </summary>
    public interface IExceptionLogger
    {
        void Log(Exception ex);
    }
}
