/*
 * Four independent flag bits, 1 to 8; the remaining names are aliases equal to Output, Log or
 * their union, 3.
 */
using System;

namespace Zendarel.Exceptions
{
    /// <summary>
    /// 错误发布方式，可以组合使用。
    /// </summary>
    [Flags]
    public enum ExceptionPublishWays
    {
        Output = 1,
        Log = 2,
        Pause = 4,
        Throw = 8,

        Console = Output,
        WriteToConsole = Output,
        Trace = Output,
        File = Log,
        LogFile = Log,
        WriteToLog = Log,
        FireExceptionThrown = Log,
        Default = Output | Log,
        DoHappened = Output | Log
    }
}
