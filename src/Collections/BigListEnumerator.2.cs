/*
 * Steps through an IList by position, keeping a reference to the list and reading both Count and
 * the current item from it on each call, so the enumerator sees the list as it stands at that
 * moment.
 */
using System.Collections;

namespace Zendarel.Collections
{
    /// <summary>
    /// 【BigList】List枚举器
    /// </summary>
    internal class BigListEnumerator : IEnumerator
    {
        /// <summary>
        /// -1 marks the position before the first item; MoveNext increments before comparing, so
        /// its first call lands on 0.
        /// </summary>
        private int index;
        private IList reflist;
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public BigListEnumerator(IList list)
        {
            index = -1;
            reflist = list;
        }

        #region IEnumerator接口实现
        /// <summary>
        /// 获取指定位置对象
        /// </summary>
        public object Current
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                // Before the first MoveNext, or after Reset, Current yields null instead of
                // reading the list.
                if (index >= 0)
                    return reflist[index];
                else
                    return null;
            }
        }
        /// <summary>
        /// 移动到下一位置
        /// </summary>
        /// <returns>是否移动到下一位置</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public bool MoveNext()
        {
            // For a two-item list, successive calls move index to 0, 1, 2 and return true, true,
            // false.
            if (++index >= reflist.Count)
                return false;
            else
                return true;
        }
        /// <summary>
        /// 重置索引号
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Reset()
        {
            // Restores the before-first state, so the next MoveNext starts again at index 0.
            index = -1;
        }
        #endregion
    }
}
