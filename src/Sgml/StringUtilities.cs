/*
 * Tests string equality ignoring case using invariant-culture rules, so the result does not depend
 * on the current culture.
 */
using System.Runtime.CompilerServices;
using System.Globalization;

namespace Zendarel.Sgml
{
    class StringUtilities
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool EqualsIgnoreCase(string a, string b)
        {
            return string.Compare(a, b, true, CultureInfo.InvariantCulture) == 0;
        }
    }
}
