using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;

namespace Zendarel.Helpers
{
    /// <summary>
    /// A bunch of helper functions for dealing with strings.
    /// </summary>
    public static class StringHelper
    {
        /// <summary>
        /// Test whether two strings are equal while ignoring their case.
        /// </summary>
        /// <param name="a">A string instance.</param>
        /// <param name="b">Another string instance.</param>
        /// <returns>Return true if two string is equal ignore case.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool EqualIgnoreCase(string a, string b)
        {
            // A null a throws NullReferenceException, while a null b just returns false. The
            // comparison follows the current thread culture.
            return a.Equals(b, System.StringComparison.CurrentCultureIgnoreCase);
        }

        /// <summary>
        /// Reverse a string.
        /// </summary>
        /// <param name="str">String to be reversed.</param>
        /// <returns>Reversed result.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string ReverseString(string str)
        {
            // This reverses UTF-16 code units, so a surrogate pair ends up in swapped order.
            char[] data = str.ToCharArray();
            System.Array.Reverse(data);
            return new string(data);
        }

        /// <summary>
        /// Use stream reader to read string from a file with specified encoding.
        /// </summary>
        /// <param name="file">File path.</param>
        /// <param name="encoding">Encoding used to read from that file.</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string LoadString(string file, Encoding encoding)
        {
            // A missing file returns null instead of throwing, so callers must check for null.
            if (File.Exists(file))
                using (StreamReader reader = new StreamReader(file, encoding))
                    return reader.ReadToEnd();
            else
                return null;
        }

        /// <summary>
        /// Use stream reader to read string from file.
        /// Note: Stream reader will determine file encoding automatically.
        /// </summary>
        /// <param name="file">File path.</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string LoadString(string file)
        {
            // StreamReader picks the encoding from a byte order mark and falls back to UTF-8 when
            // there is none.
            if (File.Exists(file))
                using (StreamReader reader = new StreamReader(file))
                    return reader.ReadToEnd();
            else
                return null;
        }

        /// <summary>
        /// Use stream writer to write string to a file with specified encoding.
        /// </summary>
        /// <param name="file">File path.</param>
        /// <param name="str">Content to be written.</param>
        /// <param name="encoding">Specified encoding.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void WriteString(string file, string str, Encoding encoding)
        {
            // false means the file is overwritten. WriteLine means the file always ends with a
            // line terminator.
            using (StreamWriter writer = new StreamWriter(file, false, encoding))
                writer.WriteLine(str);
        }

        /// <summary>
        /// Use stream writer to write string to a file with default encoding.
        /// </summary>
        /// <param name="file">File path.</param>
        /// <param name="str">Content to be written.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void WriteString(string file, string str)
        {
            // Without an explicit encoding StreamWriter writes UTF-8.
            using (StreamWriter writer = new StreamWriter(file, false))
                writer.WriteLine(str);
        }

        /// <summary>
        /// Determines whether the input is repeat with nonsense letter more than maxTime.
        /// </summary>
        /// <param name="input">Input string.</param>
        /// <param name="maxRepeat">Max time of letter can be repeat.</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsRepeatNonsense(string input, int maxRepeat)
        {
            // The doubled braces survive string.Format as literal braces, so maxRepeat 2 gives
            // {2,}. A run must be maxRepeat+1 long: "aaa" matches but "aa" does not. With
            // IgnoreCase, "aA" counts as a repeat.
            Regex regex = new Regex(string.Format(@"((\w)\2{{{0},}})", maxRepeat), RegexOptions.IgnoreCase);
            return regex.Match(input).Success;
        }

        /// <summary>
        /// Convert half-shape character to full-shape character.
        /// </summary>
        /// <param name="input">Original string.</param>
        /// <returns>SBC form of input.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string ToSBC(string input)
        {
            //半角转全角：
           
            char[] c = input.ToCharArray();
            for (int i = 0; i < c.Length; i++)
            {
                // Space is special-cased because its full-width form, 12288, does not follow the
                // 65248 offset.
                if (c[i] == 32)
                {
                    c[i] = (char)12288;
                    continue;
                }
                // Only 33..126 are shifted: '!' 33 becomes 65281 and 'A' 65 becomes 65313. All
                // other chars stay as they are.
                if (c[i] > 32 && c[i] < 127)
                {
                    c[i] = (char)(c[i] + 65248);
                }
            }
            return new string(c);

        }

        /// <summary>
        /// 全角转半角
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string ToDBC(string input)
        {
            //全角转半角：
            char[] c = input.ToCharArray();
            for (int i = 0; i < c.Length; i++)
            {
                // This is the inverse of ToSBC: 12288 goes back to space and 65281..65374 go back
                // to 33..126.
                if (c[i] == 12288)
                {
                    c[i] = (char)32;
                    continue;
                }
                if (c[i] > 65280 && c[i] < 65375)
                    c[i] = (char)(c[i] - 65248);
            }

            return new string(c);
        }
    }
}
