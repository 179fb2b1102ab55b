/*
 * Compares two lists position by position and returns false at the first mismatch or when the
 * counts differ. One overload uses the supplied comparer, where zero means equal, and the other
 * uses each element's Equals.
 */
using System;
using System.Collections.Generic;

using System.Runtime.CompilerServices;

namespace Zendarel.Helpers
{
    public static class ComparationHelper<T>
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool ListComparer(System.Collections.Generic.IList<T> lstA, System.Collections.Generic.IList<T> lstB, IComparer<T> comparer)
        {
            if (lstA.Count != lstB.Count)
                return false;

            for (int i=0;i<lstA.Count;i++)
            {
                if (comparer.Compare(lstA[i], lstB[i]) != 0)
                    return false;
            }

            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool ListComparer(System.Collections.Generic.IList<T> lstA, System.Collections.Generic.IList<T> lstB)
        {
            if (lstA.Count != lstB.Count)
                return false;

            for (int i = 0; i < lstA.Count; i++)
            {
                // A null element in lstA throws NullReferenceException for reference types, while
                // a null in lstB goes to lstA's Equals.
                if(!lstA[i].Equals(lstB[i]))
                    return false;
            }

            return true;
        }
    }
}
