using System;
using System.Runtime.CompilerServices;

namespace Zendarel.Helpers
{
    /// <summary>
    /// Simple provider of command line terminal.
    /// </summary>
    public static class ConsoleHelper
    {
        /// <summary>
        /// Write a yellow title on stdout.
        /// </summary>
        /// <param name="title"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void WriteTitle(string title)
        {
            WriteTitle(title, ConsoleColor.Yellow);
        }

        /// <summary>
        /// Write a title with specified color on stdout.
        /// </summary>
        /// <param name="title"></param>
        /// <param name="color"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void WriteTitle(string title, ConsoleColor color)
        {
            // The title gets a fixed prefix label, and the rule below it is drawn in the same
            // color so the two read as one block.
            WriteLine(string.Format("当前版本:{0}", title), color);
            WriteHr(color);
        }

        /// <summary>
        /// Write a horizontal line on stdout.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void WriteHr()
        {
            ConsoleHelper.WriteLine(@"------------------------------------------------");
        }

        /// <summary>
        /// Write a horizontal line with specified color on stdout.
        /// </summary>
        /// <param name="color"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void WriteHr(ConsoleColor color)
        {
            ConsoleHelper.WriteLine(@"------------------------------------------------", color);
        }

        #region Write operation on stdout (White)

        /// <summary>
        /// Write some text on stdout with default color white.
        /// </summary>
        /// <param name="text"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Write(string text)
        {
            Write(text, ConsoleColor.White);
        }

        /// <summary>
        /// Write some text on stdout with specified color.
        /// </summary>
        /// <param name="text"></param>
        /// <param name="color"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Write(string text, ConsoleColor color)
        {
            // Foreground color is global console state. It is set just before writing and reset
            // right after, so later plain Console output is not tinted.
            Console.ForegroundColor = color;
            Console.Write(text);
            Console.ResetColor();
        }

        /// <summary>
        /// Write a line on stdout.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void WriteLine()
        {
            // An empty string still writes a line terminator, so this always produces a blank
            // line.
            WriteLine("");
        }

        /// <summary>
        /// Write a line with text on stdout with default color white.
        /// </summary>
        /// <param name="text"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void WriteLine(string text)
        {
            WriteLine(text, ConsoleColor.White);
        }

        /// <summary>
        /// Write a line with text on stdout with specified color.
        /// </summary>
        /// <param name="text"></param>
        /// <param name="color"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void WriteLine(string text, ConsoleColor color)
        {
            Console.ForegroundColor = color;
            Console.WriteLine(text);
            Console.ResetColor();
        }

        #endregion

        #region Write operation on stdout (Green)

        /// <summary>
        /// Write a line with key and value separate by colon on stdout with default color.
        /// Key is white color,and value is green color.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void WriteKeyValue(string key, object value)
        {
            WriteKeyValue(key, value, ConsoleColor.White, ConsoleColor.Green);
        }

        /// <summary>
        /// Write a line with key and value separate by colon on stdout with specified color.
        /// </summary>
        /// <param name="key"></param>
        /// <param name="value"></param>
        /// <param name="keyColor"></param>
        /// <param name="valueColor"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void WriteKeyValue(string key,object value,ConsoleColor keyColor,ConsoleColor valueColor)
        {
            // Key, separator and value go out as three writes on one line, and only the value ends
            // it. A null key formats as an empty string.
            ConsoleHelper.Write(string.Format("{0}", key), keyColor);
            // The separator always uses the default white overload, whatever keyColor is.
            ConsoleHelper.Write(string.Format(" {0} ", ":"));
            // A null value throws NullReferenceException from ToString(). Key "Port" with value
            // 8080 prints "Port : 8080".
            ConsoleHelper.WriteLine(string.Format("{0}",value.ToString()), valueColor);
        }
        #endregion
        
    };



}
