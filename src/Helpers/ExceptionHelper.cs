/*
 * Builds a text report of an exception with its message, source and stack trace, each under a
 * heading and followed by a blank line, then appends the same report for each inner exception by
 * recursion, outermost first.
 */
using System;
using System.Text;

namespace Zendarel.Helpers
{
    /// <summary>
    /// 异常帮助类
    /// </summary>
    public static class ExceptionHelper
    {
        /// <summary>
        /// 返回异常的字符串
        /// </summary>
        /// <param name="ex">异常</param>
        /// <returns>详细字符串</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static string ToString(Exception ex)
        {
            var sb = new StringBuilder();
            sb.AppendLine("Message:");
            sb.AppendLine(ex.Message);
            sb.AppendLine();
            sb.AppendLine("Source:");
            sb.AppendLine(ex.Source);
            sb.AppendLine();
            sb.AppendLine("Stack Trace:");
            sb.AppendLine(ex.StackTrace);
            sb.AppendLine();
            // The recursion ends at the innermost exception, whose InnerException is null.
            if (ex.InnerException != null)
                sb.Append(ExceptionHelper.ToString(ex.InnerException));
            return sb.ToString();
        }
    }
}
