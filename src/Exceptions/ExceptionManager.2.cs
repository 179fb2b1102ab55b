/*
 * Publishes an exception through any mix of channels chosen by ExceptionPublishWays flags: console
 * output, the logger set through Logger, a pause until Enter is pressed, and rethrow. Publish
 * tests each flag on its own in a fixed order. With Log | Pause, the exception is therefore logged
 * before the program waits, and Throw always acts last.
 */
using System;
using System.Runtime.CompilerServices;

namespace Zendarel.Exceptions
{
    /// <summary>
    /// 异常管理器.用于发布异常。可以发布到日志(需要设置日志接口，否则仍将不发布),
    /// 或发布到输出,并可以暂停程序执行
    /// </summary>
    /// <example>
    /// 设置日志接口
    /// ExceptionManager.Logger = new XmlExceptionLogger();
    /// 发布异常到日志并暂停程序执行
    /// ExceptionManager.Publish(ex, ExceptionPublishWays.Log | ExceptionPublishWays.Pause);
    /// </example>
    internal static class ExceptionManager
    {
        private static IExceptionLogger m_logger;

        public static IExceptionLogger Logger
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                m_logger = value;
            }
        }

        /// <summary>
        /// 发布异常
        /// </summary>
        /// <param name="ex">异常</param>
        /// <param name="ways">发布方式</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Publish(Exception ex, ExceptionPublishWays ways)
        {
            if ((ways & ExceptionPublishWays.Output) == ExceptionPublishWays.Output)
            {
                Console.WriteLine("================异常================{0}", DateTime.Now);
                Console.WriteLine("异常消息:");
                Console.WriteLine(ex.Message);
                Console.WriteLine(ex.StackTrace);
                Console.WriteLine(ex.Source);
                Console.WriteLine("====================================");
            }
            if ((ways & ExceptionPublishWays.Log) == ExceptionPublishWays.Log)
            {
                // With no logger set, the Log flag is silently ignored. The logger object itself
                // is the lock, so Publish calls that log do so one at a time.
                if (m_logger != null)
                {
                    lock (m_logger)
                    {
                        m_logger.Log(ex);
                    }
                }
            }
            if ((ways & ExceptionPublishWays.Pause) == ExceptionPublishWays.Pause)
            {
                Console.WriteLine("程序执行被暂停,接下来按Enter键使程序继续执行");
                Console.ReadLine();
            }
            if ((ways & ExceptionPublishWays.Throw) == ExceptionPublishWays.Throw)
            {
                // Using throw ex restarts the stack trace at this line.
                throw ex;
            }
        }
    }
}
