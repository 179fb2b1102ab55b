/*
 * Writes colored text to the console through a chain of overloads that fill in defaults and all
 * end in two workers, Write and WriteLine with a color argument, which set the foreground color,
 * print, then reset it. Titles print a "Titulo:" line followed by a dashed rule in the same color,
 * yellow by default. Key/value pairs print the key, a colon with tabs, then the value, all on one
 * line.
 */
namespace Zendarel.Helpers
{
    using System;

    public static class ConsoleHelper
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void WriteTitle(String title)
        {
            WriteTitle(title, ConsoleColor.Yellow);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void WriteTitle(String title, ConsoleColor color)
        {
            WriteLine(String.Format("Titulo:  {0}", title), color);
            WriteHr(color);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void WriteHr()
        {
            WriteLine("----------------------------------------------------------------------------");
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void WriteHr(ConsoleColor color)
        {
            WriteLine("----------------------------------------------------------------------------", color);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void Write(String text)
        {
            Write(text, ConsoleColor.White);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void Write(String text, ConsoleColor color)
        {
            Console.ForegroundColor = color;

            Console.Write(text);

            // Resetting after each write keeps one call's color from leaking into later console
            // output, including plain Console calls made elsewhere.
            Console.ResetColor();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void WriteLine()
        {
            // Prints an empty line by routing the empty string through the white overload.
            WriteLine("");
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void WriteLine(String text)
        {
            WriteLine(text, ConsoleColor.White);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void WriteLine(String text, ConsoleColor color)
        {
            Console.ForegroundColor = color;

            Console.WriteLine(text);

            Console.ResetColor();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void WriteKeyValue(String key, Object value)
        {
            WriteKeyValue(key, value, ConsoleColor.White, ConsoleColor.Green);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void WriteKeyValue(String key, Object value, ConsoleColor keyColor, ConsoleColor valueColor)
        {
            Write(String.Format("{0}", key), keyColor);
            // The separator has no color argument, so it always comes out white whatever keyColor
            // and valueColor are.
            Write(String.Format("{0}", ":\t\t\t"));
            // value.ToString() is called directly, so a null value throws a NullReferenceException
            // after the key and separator have already been written.
            WriteLine(String.Format("{0}", value.ToString()), valueColor);
        }
    }
}
