/*
 * Reports an exception in each way selected by a flags value: console output, a call to the
 * configured logger, a pause for Enter, and finally a rethrow. Each flag is tested on its own, so
 * any combination works. The two-argument overload does all the work.
 */
using System;

namespace Zendarel.Exceptions
{
    internal static class ExceptionManager
    {
        private static IExceptionLogger _Logger = null;
        /// <summary>
        /// Write-only. Until it is set, the Log flag does nothing.
        /// </summary>
        public static IExceptionLogger Logger { set { _Logger = value; } }

        public static void Publish(Exception ex)
        {
            Publish(ex, ExceptionPublishWays.Default);
        }

        public static void Publish(Exception ex, ExceptionPublishWays ways)
        {
            #region """打印错误信息"""
            if ((ways & ExceptionPublishWays.Output) == ExceptionPublishWays.Output)
            {
                Console.WriteLine("[{0}]发生错误：", DateTime.Now);
                Console.WriteLine("错误信息：");
                Console.WriteLine("{0}", ex.Message);
                Console.WriteLine("{0}", ex.StackTrace);
                Console.WriteLine("{0}", ex.Source);
                Console.WriteLine("/***********************/\n");
            }
            #endregion

            #region """记录日志"""
            if ((ways & ExceptionPublishWays.Log) == ExceptionPublishWays.Log)
            {
                if (_Logger != null)
                {
                    // Locking on the logger serializes Log calls that come from different threads.
                    lock (_Logger)
                    {
                        _Logger.Log(ex);
                    }
                }
            }
            #endregion

            #region """暂停"""
            if ((ways & ExceptionPublishWays.Pause) == ExceptionPublishWays.Pause)
            {
                Console.WriteLine("继续...");
                // Blocks until a line is read from the console.
                Console.ReadLine();
            }
            #endregion

            #region """抛出错误"""
            // Tested last, so output, logging and the pause all finish before the exception
            // propagates.
            if ((ways & ExceptionPublishWays.Throw) == ExceptionPublishWays.Throw)
            {
                throw ex;
            }
            #endregion
        }
    }
}
