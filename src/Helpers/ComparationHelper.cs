/*
 * Tests two lists for element-wise equality, either through a supplied IComparer, where 0 means
 * equal, or through each element's Equals. Both overloads compare Count first and return at the
 * first difference.
 */
using System.Runtime.CompilerServices;
using System.Collections.Generic;

namespace Zendarel.Helpers
{
    /// <summary>比较器助手类</summary>
    public static class ComparationHelper<T>
    {
        /// <summary>比较两个泛型列表，如果两个列表各个位置的数据相同，则返回true，否则返回false。</summary>
        /// <param name="lstA">列表A</param>
        /// <param name="lstB">列表B</param>
        /// <param name="comparer">比较器</param>
        /// <returns>相同返回true，否则返回false。</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool ListComparer(IList<T> lstA, IList<T> lstB, IComparer<T> comparer)
        {
            // Lists of different lengths return false without comparing any element; a null list
            // throws NullReferenceException.
            if (lstA.Count != lstB.Count)
                return false;

            for (int i = 0; i < lstA.Count; i++)
            {
                // Only 0 counts as a match: [1,2] against [2,1] returns false at index 0.
                if (comparer.Compare(lstA[i], lstB[i]) != 0)
                    return false;
            }

            return true;
        }
        /// <summary>比较两个泛型列表，如果两个列表各个位置的数据相同，则返回true，否则返回false。</summary>
        /// <param name="lstA">列表A</param>
        /// <param name="lstB">列表B</param>
        /// <returns>相同返回true，否则返回false。</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool ListComparer(IList<T> lstA, IList<T> lstB)
        {
            if (lstA.Count != lstB.Count)
                return false;

            for (int i = 0; i < lstA.Count; i++)
            {
                // Equals is called on lstA's element, so for reference types a null there throws
                // NullReferenceException.
                if (!lstA[i].Equals(lstB[i]))
                    return false;
            }

            return true;
        }
    }
}
