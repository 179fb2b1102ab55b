/*
 * Runs binary searches over ascending ranges of a non-generic IList under a caller-chosen
 * IComparer. GetItemIndex returns a matching index or, when there is no match, the position where
 * the value would be inserted; Search returns the match or the bitwise complement of that
 * position, which is always negative; GetItemIndexRange starts from GetItemIndex's answer and
 * widens it over neighbouring equal items. The shorter overloads fill in the whole list and
 * Comparer.Default, and each full overload holds a lock on the list object while it searches.
 */
using System;
using System.Collections;

namespace Zendarel.Helpers
{
    /// <summary>
    /// 二分查找帮助类
    /// </summary>
    public static class BinarySearchHelper
    {
        /// <summary>
        /// 在有序列表中获取对象所在或应插入的位置
        /// </summary>
        /// <param name="list">有序列表</param>
        /// <param name="value">查找的对象</param>
        /// <returns>位置索引</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static int GetItemIndex(IList list, object value)
        {
            // Searches the whole list with the default comparer.
            return GetItemIndex(list, 0, list.Count, value, Comparer.Default);
        }

        /// <summary>
        /// 在有序列表的指定范围中获取对象所在或应插入的位置
        /// </summary>
        /// <param name="list">有序列表</param>
        /// <param name="index">起始索引</param>
        /// <param name="length">范围长度</param>
        /// <param name="value">查找的对象</param>
        /// <returns>位置索引</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static int GetItemIndex(IList list, int index, int length, object value)
        {
            // Only the comparer is filled in; the range is the caller's.
            return GetItemIndex(list, index, length, value, Comparer.Default);
        }

        /// <summary>
        /// 使用指定比较器在有序列表的指定范围中获取对象所在或应插入的位置
        /// </summary>
        /// <param name="list">有序列表</param>
        /// <param name="index">起始索引</param>
        /// <param name="length">范围长度</param>
        /// <param name="value">查找的对象</param>
        /// <param name="comparer">比较器</param>
        /// <returns>位置索引</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static int GetItemIndex(IList list, int index, int length, object value, IComparer comparer)
        {
            // Holds the list's monitor for the whole search so that other code locking the same
            // list cannot change it midway.
            lock (list)
            {
                if (list == null)
                    throw new ArgumentNullException("list");
                // Both bounds must be non-negative; the message names whichever argument failed
                // first, checking index before length.
                if (index < 0 || length < 0)
                    throw new ArgumentOutOfRangeException(index < 0 ? "index" : "length", "Non-negative number required.");
                // The range must fit inside the list: Count 5 with index 3 allows a length of at
                // most 2.
                if (list.Count - index < length)
                    throw new ArgumentException("Invalid offset length.");
                // A null comparer falls back to the default instead of failing.
                if (comparer == null)
                    comparer = Comparer.Default;

                // The search window is inclusive at both ends.
                int low = index;
                // With length 0, high is index - 1, so the loop is skipped and index itself is
                // returned as the insertion point.
                int high = index + length - 1;
                // Each pass halves the window; the loop ends with low at the first position whose
                // item is greater than value.
                while (low <= high)
                {
                    // For low 2 and high 5 this gives 3, the lower of the two middle positions.
                    int median = GetMedian(low, high);
                    int result;
                    try
                    {
                        // The list item is the first argument, so a negative result means the item
                        // sorts before value.
                        result = comparer.Compare(list[median], value);
                    }
                    catch (Exception ex)
                    {
                        // Any comparer failure surfaces as InvalidOperationException, with the
                        // original kept as the inner exception.
                        throw new InvalidOperationException("Comparer failed.", ex);
                    }
                    // With duplicates this returns whichever equal item the halving reaches first,
                    // not necessarily the first of them; in 2,2,2,2,2 it returns 2.
                    if (result == 0)
                        return median;
                    // The item is smaller, so value can only be to the right.
                    if (result < 0)
                        low = median + 1;
                    else
                        high = median - 1;
                }
                // Insertion point: for 1,3,5,7 and value 4, median 1 moves low to 2, median 2
                // moves high to 1, and 2 is returned.
                return low;
            }
        }

        /// <summary>
        /// 在有序列表中获取与对象相等的元素的索引范围
        /// </summary>
        /// <param name="list">有序列表</param>
        /// <param name="value">查找的对象</param>
        /// <returns>起始索引与结束索引</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static int[] GetItemIndexRange(IList list, object value)
        {
            // Whole list with the default comparer.
            return GetItemIndexRange(list, 0, list.Count, value, Comparer.Default);
        }

        /// <summary>
        /// 在有序列表的指定范围中获取与对象相等的元素的索引范围
        /// </summary>
        /// <param name="list">有序列表</param>
        /// <param name="index">起始索引</param>
        /// <param name="length">范围长度</param>
        /// <param name="value">查找的对象</param>
        /// <returns>起始索引与结束索引</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static int[] GetItemIndexRange(IList list, int index, int length, object value)
        {
            // Fills in only the default comparer.
            return GetItemIndexRange(list, index, length, value, Comparer.Default);
        }

        /// <summary>
        /// 使用指定比较器在有序列表的指定范围中获取与对象相等的元素的索引范围
        /// </summary>
        /// <param name="list">有序列表</param>
        /// <param name="index">起始索引</param>
        /// <param name="length">范围长度</param>
        /// <param name="value">查找的对象</param>
        /// <param name="comparer">比较器</param>
        /// <returns>起始索引与结束索引</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static int[] GetItemIndexRange(IList list, int index, int length, object value, IComparer comparer)
        {
            // Re-entering the same monitor in GetItemIndex is allowed, so the list stays locked
            // across the search and both scans.
            lock (list)
            {
                // This call validates the arguments and yields either an equal item or the
                // insertion point.
                int position = GetItemIndex(list, index, length, value, comparer);
                // Repeated here because the scans below call the comparer directly; exceptions
                // from those calls are not wrapped.
                if (comparer == null)
                    comparer = Comparer.Default;

                //向前查找相等元素的起点
                int start = position - 1;
                // Walks left from just before the found position while items still compare equal,
                // never going below the range start.
                for (; start >= index; start--)
                {
                    // The first unequal item to the left ends the run.
                    if (comparer.Compare(list[start], value) != 0)
                        break;
                }

                //向后查找相等元素的终点
                int end = position;
                // Walks right from the found position itself while items compare equal, stopping
                // at the range end.
                for (; end < index + length; end++)
                {
                    if (comparer.Compare(list[end], value) != 0)
                        break;
                }
                // Both ends are inclusive: for 1,2,2,2,5 and value 2 the result is {1, 3}; when
                // value is absent, as with 4 in 1,3,5, the result is {2, 1}, an end below the
                // start, meaning an empty run at the insertion point.
                return new int[] { start + 1, end - 1 };
            }
        }

        /// <summary>
        /// 在有序列表中查找对象
        /// </summary>
        /// <param name="list">有序列表</param>
        /// <param name="value">查找的对象</param>
        /// <returns>找到时返回索引，否则返回插入位置的按位取反值</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static int Search(IList list, object value)
        {
            // Whole list with the default comparer.
            return Search(list, 0, list.Count, value, Comparer.Default);
        }

        /// <summary>
        /// 在有序列表的指定范围中查找对象
        /// </summary>
        /// <param name="list">有序列表</param>
        /// <param name="index">起始索引</param>
        /// <param name="length">范围长度</param>
        /// <param name="value">查找的对象</param>
        /// <returns>找到时返回索引，否则返回插入位置的按位取反值</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static int Search(IList list, int index, int length, object value)
        {
            // Fills in only the default comparer.
            return Search(list, index, length, value, Comparer.Default);
        }

        /// <summary>
        /// 使用指定比较器在有序列表的指定范围中查找对象
        /// </summary>
        /// <param name="list">有序列表</param>
        /// <param name="index">起始索引</param>
        /// <param name="length">范围长度</param>
        /// <param name="value">查找的对象</param>
        /// <param name="comparer">比较器</param>
        /// <returns>找到时返回索引，否则返回插入位置的按位取反值</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static int Search(IList list, int index, int length, object value, IComparer comparer)
        {
            // Same locking, checks and loop as GetItemIndex; only the no-match result differs.
            lock (list)
            {
                if (list == null)
                    throw new ArgumentNullException("list");
                if (index < 0 || length < 0)
                    throw new ArgumentOutOfRangeException(index < 0 ? "index" : "length", "Non-negative number required.");
                // The range must fit inside the list's count.
                if (list.Count - index < length)
                    throw new ArgumentException("Invalid offset length.");
                if (comparer == null)
                    comparer = Comparer.Default;

                // The window is inclusive; length 0 skips the loop.
                int low = index;
                int high = index + length - 1;
                while (low <= high)
                {
                    int median = GetMedian(low, high);
                    int result;
                    try
                    {
                        result = comparer.Compare(list[median], value);
                    }
                    catch (Exception ex)
                    {
                        throw new InvalidOperationException("Comparer failed.", ex);
                    }
                    // A match returns a non-negative index, so callers can tell it apart from the
                    // complemented result.
                    if (result == 0)
                        return median;
                    if (result < 0)
                        low = median + 1;
                    else
                        high = median - 1;
                }
                // The complement of the insertion point is always negative: for 1,3,5,7 and value
                // 4 it is ~2, that is -3, and applying ~ again recovers 2.
                return ~low;
            }
        }

        /// <summary>
        /// 获取两个索引的中间位置
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static int GetMedian(int low, int high)
        {
            // Adding half the distance to low avoids the int overflow that low + high could cause
            // on very large indices, and rounds toward low.
            return low + ((high - low) >> 1);
        }
    }
}
