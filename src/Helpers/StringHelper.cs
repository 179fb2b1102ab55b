/*
 * Stateless string utilities. They cover a culture-aware case-insensitive comparison, code-unit
 * reversal, reading and overwriting whole files through StreamReader and StreamWriter, detecting a
 * character repeated too often, and conversion between half-width and full-width forms. The
 * methods do not call one another. The only outside input is the regex pattern fetched from
 * ResourceHelper for the repeat check.
 */
namespace Zendarel.Helpers
{
    using System;
    using System.IO;
    using System.Runtime.CompilerServices;
    using System.Text;
    using System.Text.RegularExpressions;

    /// <summary>
    /// 和字符串相关的帮助类。
    /// </summary>
    public static class StringHelper
    {
        /// <summary>
        /// 相等。
        /// </summary>
        /// <param name="a">第一个字符串。</param>
        /// <param name="b">第二个字符串。</param>
        /// <returns>是否判断为相等。</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool EqualIgnoreCase(string a, string b)
        {
            // A null a throws NullReferenceException, while a null b just gives false. Because the
            // comparison uses the current culture, results can differ by locale.
            return a.Equals(b, StringComparison.CurrentCultureIgnoreCase);
        }

        /// <summary>
        /// 对字符串进行倒转。
        /// </summary>
        /// <param name="str">要倒转的字符串。</param>
        /// <returns>倒转后的字符串。</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string ReverseString(string str)
        {
            // Reverses UTF-16 code units one at a time; for example, "abc" becomes "cba".
            char[] charArray = str.ToCharArray();
            Array.Reverse(charArray);
            return new string(charArray);
        }

        /// <summary>
        /// 从文件里读取字符串。
        /// </summary>
        /// <param name="file">文件名。</param>
        /// <param name="encoding">文件编码。</param>
        /// <returns>字符串。</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string LoadString(string file, Encoding encoding)
        {
            // A missing file gives null instead of an exception. Other I/O errors, such as denied
            // access, still come from the reader.
            if (File.Exists(file))
            {
                using (StreamReader sr = new StreamReader(file, encoding))
                {
                    return sr.ReadToEnd();
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// 从文件里读取字符串。
        /// </summary>
        /// <param name="file">文件名。</param>
        /// <returns>字符串。</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string LoadString(string file)
        {
            if (File.Exists(file))
            {
                // With no encoding given, StreamReader honours a byte order mark and otherwise
                // decodes as UTF-8.
                using (StreamReader sr = new StreamReader(file))
                {
                    return sr.ReadToEnd();
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// 将字符串写入文件覆盖当前文件。
        /// </summary>
        /// <param name="file">文件名。</param>
        /// <param name="str">字符串。</param>
        /// <param name="encoding">字符编码。</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void WriteString(string file, string str, Encoding encoding)
        {
            // The false argument truncates an existing file instead of appending. WriteLine adds a
            // line terminator after str.
            using (StreamWriter sw = new StreamWriter(file, false, encoding))
            {
                sw.WriteLine(str);
            }
        }

        /// <summary>
        /// 将字符串写入文件覆盖当前文件。
        /// </summary>
        /// <param name="file">文件名。</param>
        /// <param name="str">字符串。</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void WriteString(string file, string str)
        {
            // This overload writes UTF-8 without a byte order mark, which is the StreamWriter
            // default.
            using (StreamWriter sw = new StreamWriter(file, false))
            {
                sw.WriteLine(str);
            }
        }

        /// <summary>
        /// 判断是否有无意义重复。
        /// </summary>
        /// <param name="input">要判定的字符串。</param>
        /// <param name="maxRepeat">最大允许连续出现次数。</param>
        /// <returns>是否存在无意义重复。</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsRepeatNonsense(string input, int maxRepeat)
        {
            // The value maxRepeat - 1 is substituted into the looked-up pattern, so maxRepeat 3
            // inserts 2. The regex is rebuilt on every call and matched case-insensitively.
            Regex regex = new Regex(string.Format(ResourceHelper.Lookup(52608), maxRepeat - 1), RegexOptions.IgnoreCase);//@"(.)\1{___}"

            // One match anywhere in input is enough to return true. A null input throws
            // ArgumentNullException.
            return regex.Match(input).Success;
        }

        /// <summary>
        /// 半角字符转换为全角字符。
        /// </summary>
        /// <param name="input">半角字符串。</param>
        /// <returns>全角字符串。</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static String ToSBC(String input)
        {
            //半角转全角：
            char[] c = input.ToCharArray();
            // Space maps to 12288, and codes 33 through 126 shift up by 65248. Example: 'A' (65)
            // becomes 65313.
            for (int i = 0; i < c.Length; i++)
            {
                // Characters outside 32 to 126, including control characters and text that is
                // already full-width, are left as they are.
                if (c[i] == 32)
                {
                    c[i] = (char)12288;
                }
                else if (c[i] > 32 && c[i] < 127)
                    c[i] = (char)(c[i] + 65248);
            }
            return new string(c);
        }

        /// <summary>
        /// 全角字符转换为半角字符。
        /// </summary>
        /// <param name="input">全角字符串。</param>
        /// <returns>半角字符串。</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static String ToDBC(String input)
        {
            //全角转半角
            char[] c = input.ToCharArray();
            for (int i = 0; i < c.Length; i++)
            {
                // Reverses ToSBC: 12288 becomes a space, and continue skips the range test for
                // that character.
                if (c[i] == 12288)
                {
                    c[i] = (char)32;
                    continue;
                }
                // The exclusive bounds select 65281 to 65374, which map back to exactly 33 to 126;
                // for example, 65313 becomes 'A' (65).
                if (c[i] > 65280 && c[i] < 65375)
                    c[i] = (char)(c[i] - 65248);
            }
            return new string(c);
        }
    }
}
