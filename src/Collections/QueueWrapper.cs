/*
 * Presents any IList as a first-in first-out queue by overriding Queue's members to read and
 * change that list directly. The head of the queue is index 0 and new items are appended at the
 * end, so the list and the queue always show the same items in the same order, and changes made
 * through either are visible through the other. Most overrides are marked Synchronized, so on one
 * instance they run one at a time under a lock on the wrapper object; code that changes the list
 * directly does not take that lock.
 */
using System;
using System.Collections;

namespace Zendarel.Collections
{
    /// <summary>
    /// 队列包装类
    /// </summary>
    public class QueueWrapper : Queue
    {
        /// <summary>
        /// The caller's list itself is stored and becomes the queue's storage.
        /// </summary>
        private IList innerList;

        /// <summary>
        /// 获取内部列表
        /// </summary>
        public IList InnerList
        {
            // Hands out the live list, not a copy, so callers can change the queue's contents
            // through it.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized | System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            { return this.innerList; }
        }

        /// <summary>
        /// 构造队列包装类
        /// </summary>
        /// <param name="list">队列</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized | System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public QueueWrapper(IList list)
        {
            // No copy is made; the list's existing items become the queue's contents, with index 0
            // as the head.
            this.innerList = list;
        }

        /// <summary>
        /// 清空队列
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized | System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override void Clear()
        {
            // Empties the caller's list as well, since it is the same object.
            this.innerList.Clear();
        }

        /// <summary>
        /// 判断对象是否位于队列中
        /// </summary>
        /// <param name="value">对象实例</param>
        /// <returns>如果存在则返回true</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized | System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override bool Contains(object value)
        {
            // Equality is whatever the list's Contains uses.
            return this.innerList.Contains(value);
        }

        /// <summary>
        /// 将队列中的所有对象复制到数组中
        /// </summary>
        /// <param name="array">数组</param>
        /// <param name="index">索引</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized | System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override void CopyTo(Array array, int index)
        {
            // Items land in queue order, head first, starting at the given array index.
            this.innerList.CopyTo(array, index);
        }

        /// <summary>
        /// 获取队列中的所有对象迭代器
        /// </summary>
        /// <returns>迭代器实例</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized | System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override IEnumerator GetEnumerator()
        {
            // Enumerates the list directly, so the order is head to tail and the list's own rules
            // apply if it changes during enumeration.
            return this.innerList.GetEnumerator();
        }

        /// <summary>
        /// 获取队列中存储的对象
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized | System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override object[] ToArray()
        {
            // Count reads the list's count, so the array is sized exactly; for items x, y, z it
            // gets length 3.
            object[] array = new object[this.Count];
            // Copy starts at array index 0, giving head-first order.
            this.innerList.CopyTo(array, 0);
            return array;
        }

        /// <summary>
        /// 从队列头部取出对象
        /// </summary>
        /// <returns>对象实例</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized | System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override object Dequeue()
        {
            // Reads the head before removing it; on an empty list this throws whatever the list's
            // indexer throws for index 0, rather than Queue's usual empty-queue exception.
            var obj = this.innerList[0];
            // Removing index 0 shifts the remaining items forward, so for array-backed lists such
            // as ArrayList each dequeue costs time proportional to the queue length.
            this.innerList.RemoveAt(0);
            return obj;
        }

        /// <summary>
        /// 在队列尾部添加对象
        /// </summary>
        /// <param name="value">对象实例</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized | System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override void Enqueue(object value)
        {
            // Appending to the list's end makes the new item the tail.
            this.innerList.Add(value);
        }

        /// <summary>
        /// 获取队列中对象的数量
        /// </summary>
        public override int Count
        {
            // Reports the list's count, which also includes items added directly to the list.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized | System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            { return this.innerList.Count; }
        }

        /// <summary>
        /// 获取队列头部存储的对象
        /// </summary>
        /// <returns>对象实例</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized | System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override object Peek()
        {
            // Same head position as Dequeue but without removing it; an empty list fails the same
            // way.
            return this.innerList[0];
        }

        /// <summary>
        /// 不执行任何操作
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override void TrimToSize()
        {
        }
    }
}
