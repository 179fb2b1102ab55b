/*
 * Compares two strings for equality ignoring case under the invariant culture, so the result does
 * not depend on the current thread's culture.
 */
namespace Zendarel.Sgml
{
    internal class StringUtilities
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static bool EqualsIgnoreCase(string a, string b)
        {
            bool r = string.Compare(a, b, true, System.Globalization.CultureInfo.InvariantCulture) == 0;
            return r;
        }
    }
}
