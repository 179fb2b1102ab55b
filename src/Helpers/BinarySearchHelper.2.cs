/*
 * Binary search over a non-generic IList that must already be sorted by the given comparer, with
 * Comparer.Default used when none is passed. Search returns a match index, or the bitwise
 * complement of the insertion point. GetItemIndex returns a match index, or the plain insertion
 * point. GetItemIndexRange widens a GetItemIndex hit to the full run of equal items. Each full
 * overload locks the list object, so code that locks the same list is serialized with the search;
 * the short overloads only fill in defaults.
 */
namespace Zendarel.Helpers
{
    ///<summary>
    ///二分搜索算法的帮助类
    ///</summary>
    public static class BinarySearchHelper
    {
        ///<summary>
        ///二分搜索索引集合中第一个值为value的项，集合必须按照指定的比较器排序
        ///</summary>
        ///<param name="list">索引集合</param>
        ///<param name="value">待搜索的项</param>
        ///<returns>第一个值为value的项的索引</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static int GetItemIndex(System.Collections.IList list, object value)
        {
            // Searches the whole list, starting at index 0 for Count items.
            return GetItemIndex(list, 0, list.Count, value, System.Collections.Comparer.Default);
        }

        ///<summary>
        ///二分搜索索引集合中第一个值为value的项，集合必须按照指定的比较器排序
        ///</summary>
        ///<param name="list">索引集合</param>
        ///<param name="index">搜索的起始索引</param>
        ///<param name="length">搜索的长度</param>
        ///<param name="value">待搜索的项</param>
        ///<returns>第一个值为value的项的索引</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static int GetItemIndex(System.Collections.IList list, int index, int length, object value)
        {
            return GetItemIndex(list, index, length, value, System.Collections.Comparer.Default);
        }

        ///<summary>
        ///二分搜索索引集合中第一个值为value的项，集合必须按照指定的比较器排序
        ///</summary>
        ///<param name="list">索引集合</param>
        ///<param name="index">搜索的起始索引</param>
        ///<param name="length">搜索的长度</param>
        ///<param name="value">待搜索的项</param>
        ///<param name="comparer">索引集合的比较器</param>
        ///<returns>第一个值为value的项的索引</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static int GetItemIndex(System.Collections.IList list, int index, int length, object value, System.Collections.IComparer comparer)
        {
            // The list's monitor is held for the entire search, including every comparer call.
            lock (list)
            {
                if (list == null)
                    throw new System.ArgumentNullException("list");
                int minIndex = 0;
                if (index < minIndex || length < 0)
                    throw new System.ArgumentOutOfRangeException(index < minIndex ? "index" : "length", "Length and index must not be negative.");
                // The window must fit inside the list. With Count 5, index 3 and length 3, 5 - 3 =
                // 2 < 3, so this throws.
                if (list.Count - (index - minIndex) < length)
                    throw new System.ArgumentException("Invalid offset and length.");

                // Null arrives here only from direct callers of this overload, because the shorter
                // overloads already pass Comparer.Default.
                if (comparer == null)
                    comparer = System.Collections.Comparer.Default;

                // l and u are inclusive bounds. For length 0, u = index - 1, the loop never runs
                // and index is returned.
                int l = index;
                int u = index + length - 1;
                // r holds the current insertion point and is reset to l after each narrowing step.
                int r = l;
                while (l <= u)
                {
                    int m = AverageInt(l, u);
                    int c;
                    try
                    {
                        // A negative c means list[m] sorts before value, so a match can only lie
                        // to the right.
                        c = comparer.Compare(list[m], value);
                    }
                    catch (System.Exception ex)
                    {
                        // Any comparer failure, such as items that Comparer.Default cannot
                        // compare, surfaces as InvalidOperationException with the original as the
                        // inner exception.
                        throw new System.InvalidOperationException("An error occurred while comparing items.", ex);
                    }
                    // Returns the first probe that compares equal. With duplicates this can be any
                    // index in the run, not necessarily the lowest.
                    if (c == 0)
                    {
                        r = m;
                        return r;
                    }

                    if (c < 0)
                        l = m + 1;
                    else
                        u = m - 1;
                    r = l;
                }

                // With no match, r equals l, the index where value would be inserted. For [10, 20,
                // 30] and 25: m = 1 and 20 < 25, so l = 2; m = 2 and 30 > 25, so u = 1; the loop
                // ends and 2 is returned.
                return r;
            }
        }

        ///<summary>
        ///二分搜索索引集合中值为value的项的索引范围，集合必须按照指定的比较器排序
        ///</summary>
        ///<param name="list">索引集合</param>
        ///<param name="value">待搜索的项</param>
        ///<returns>值为value的项的索引范围，返回{开始索引，结束索引}</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static int[] GetItemIndexRange(System.Collections.IList list, object value)
        {
            return GetItemIndexRange(list, 0, list.Count, value, System.Collections.Comparer.Default);
        }

        ///<summary>
        ///二分搜索索引集合中值为value的项的索引范围，集合必须按照指定的比较器排序
        ///</summary>
        ///<param name="list">索引集合</param>
        ///<param name="index">搜索的起始索引</param>
        ///<param name="length">搜索的长度</param>
        ///<param name="value">待搜索的项</param>
        ///<returns>值为value的项的索引范围，返回{开始索引，结束索引}</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static int[] GetItemIndexRange(System.Collections.IList list, int index, int length, object value)
        {
            return GetItemIndexRange(list, index, length, value, System.Collections.Comparer.Default);
        }

        ///<summary>
        ///二分搜索索引集合中值为value的项的索引范围，集合必须按照指定的比较器排序
        ///</summary>
        ///<param name="list">索引集合</param>
        ///<param name="index">搜索的起始索引</param>
        ///<param name="length">搜索的长度</param>
        ///<param name="value">待搜索的项</param>
        ///<param name="comparer">索引集合的比较器</param>
        ///<returns>值为value的项的索引范围，返回{开始索引，结束索引}</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static int[] GetItemIndexRange(System.Collections.IList list, int index, int length, object value, System.Collections.IComparer comparer)
        {
            lock (list)
            {
                if (comparer == null)
                    comparer = System.Collections.Comparer.Default;

                // r is a match index, or the insertion point when nothing matches.
                int r = BinarySearchHelper.GetItemIndex(list, index, length, value, comparer);

                // Walks left from r - 1 while items still compare equal. The scan stops at index
                // 0, not at the index argument.
                int min = r - 1;
                while (min >= 0)
                {
                    object item = list[min];
                    if (comparer.Compare(item, value) != 0)
                        break;
                    min--;
                }

                // Starts at r itself so the hit is counted, and walks right up to Count, not up to
                // index + length.
                int max = r;
                while (max < list.Count)
                {
                    object item = list[max];
                    if (comparer.Compare(item, value) != 0)
                        break;
                    max++;
                }

                // Both bounds are inclusive. For [1, 2, 2, 2, 3] and 2, GetItemIndex lands on 2,
                // min ends at 0 and max at 4, giving {1, 3}. With no match, r is the insertion
                // point and the result is {r, r - 1}, an empty range.
                return new int[] { min + 1, max - 1 };
            }
        }

        ///<summary>
        ///二分搜索索引集合中第一个值为value的项，集合必须按照指定的比较器排序
        ///</summary>
        ///<param name="list">索引集合</param>
        ///<param name="value">待搜索的项</param>
        ///<returns>项的值为value时返回项的索引，项的值不为value时返回第一个大于value的项的索引的按位求补</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static int Search(System.Collections.IList list, object value)
        {
            return Search(list, 0, list.Count, value, System.Collections.Comparer.Default);
        }

        ///<summary>
        ///二分搜索索引集合中第一个值为value的项，集合必须按照指定的比较器排序
        ///</summary>
        ///<param name="list">索引集合</param>
        ///<param name="index">搜索的起始索引</param>
        ///<param name="length">搜索的长度</param>
        ///<param name="value">待搜索的项</param>
        ///<returns>项的值为value时返回项的索引，项的值不为value时返回第一个大于value的项的索引的按位求补</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static int Search(System.Collections.IList list, int index, int length, object value)
        {
            return Search(list, index, length, value, System.Collections.Comparer.Default);
        }

        ///<summary>
        ///二分搜索索引集合中第一个值为value的项，集合必须按照指定的比较器排序
        ///</summary>
        ///<param name="list">索引集合</param>
        ///<param name="index">搜索的起始索引</param>
        ///<param name="length">搜索的长度</param>
        ///<param name="value">待搜索的项</param>
        ///<param name="comparer">索引集合的比较器</param>
        ///<returns>项的值为value时返回项的索引，项的值不为value时返回第一个大于value的项的索引的按位求补</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static int Search(System.Collections.IList list, int index, int length, object value, System.Collections.IComparer comparer)
        {
            lock (list)
            {
                if (list == null)
                    throw new System.ArgumentNullException("list");
                int minIndex = 0;
                if (index < minIndex || length < 0)
                    throw new System.ArgumentOutOfRangeException(index < minIndex ? "index" : "length", "Length and index must not be negative.");
                if (list.Count - (index - minIndex) < length)
                    throw new System.ArgumentException("Invalid offset and length.");

                if (comparer == null)
                    comparer = System.Collections.Comparer.Default;

                // Uses the same halving as GetItemIndex, but a miss is reported as a complement
                // instead of a plain index.
                int l = index;
                int u = index + length - 1;
                while (l <= u)
                {
                    int m = AverageInt(l, u);
                    int c;
                    try
                    {
                        c = comparer.Compare(list[m], value);
                    }
                    catch (System.Exception ex)
                    {
                        throw new System.InvalidOperationException("An error occurred while comparing items.", ex);
                    }
                    if (c == 0)
                        return m;

                    if (c < 0)
                        l = m + 1;
                    else
                        u = m - 1;
                }

                // ~l is negative for every l of 0 or more, so callers can spot a miss by its sign
                // and recover the insertion point with ~result. For [10, 20, 30] and 25, l ends at
                // 2 and -3 is returned.
                return ~l;
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static int AverageInt(int c1, int c2)
        {
            // Takes the midpoint as c1 plus half the gap, which stays in int range where c1 + c2
            // could overflow. For c1 = 2 and c2 = 5 this gives 2 + (3 >> 1) = 3.
            return c1 + ((c2 - c1) >> 1);
        }
    }
}
