using System;

namespace Zendarel.Exceptions
{
    /// <summary>
    /// Sqlite数据库异常.
    /// </summary>
    public class ZendarelSQLiteException : Exception
    {
        /// <summary>
        /// Derives from Exception directly, not ZendarelException, so handlers catching
        /// ZendarelException do not catch it.
        /// </summary>
        public ZendarelSQLiteException() : base() { }
        /// <summary>
        /// 创建一个新的Sqlite异常.
        /// </summary>
        /// <param name="message">异常说明.</param>
        public ZendarelSQLiteException(String message) : base(message) { }
        /// <summary>
        /// 创建一个新的Sqlite异常.
        /// </summary>
        /// <param name="message">异常说明.</param>
        /// <param name="ex">其他异常.</param>
        public ZendarelSQLiteException(String message, Exception ex) : base(message, ex) { }
    }
}
