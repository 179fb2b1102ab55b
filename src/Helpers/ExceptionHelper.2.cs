/*
 * Formats an exception as labeled message, source and stack trace sections, each followed by a
 * blank line, then appends the same text for its inner exception.
 */
namespace Zendarel.Helpers
{
    ///<summary>
    ///异常处理的帮助类
    ///</summary>
    ///<threadsafety static="true" instance="true"/>
    public static class ExceptionHelper
    {
        ///<summary>
        ///返回异常的错误信息
        ///</summary>
        ///<param name="ex">异常</param>
        ///<returns>错误信息</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static string ToString(System.Exception ex)
        {
            System.Text.StringBuilder buf = new System.Text.StringBuilder();
            buf.AppendLine("错误信息：");
            buf.AppendLine(ex.Message);
            buf.AppendLine();
            buf.AppendLine("来源：");
            buf.AppendLine(ex.Source);
            buf.AppendLine();
            buf.AppendLine("堆栈：");
            buf.AppendLine(ex.StackTrace);
            buf.AppendLine();
            // The recursion walks the whole InnerException chain, outermost first. A null Source
            // or StackTrace just leaves an empty line under its label.
            if (ex.InnerException != null)
                buf.Append(ToString(ex.InnerException));
            return buf.ToString();
        }
    }
}
