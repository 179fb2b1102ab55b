namespace Zendarel.Collections
{
    ///<summary>
    ///提供非线程安全集合的队列的封装
    ///</summary>
    ///<threadsafety static="true" instance="true"/>
    public class QueueWrapper : System.Collections.Queue
    {
        /// <summary>
        /// Every overridden member works on this list instead of the base Queue storage. Index 0 is
        /// the head and Enqueue appends at the end.
        /// </summary>
        private System.Collections.IList m_List;

        ///<summary>
        ///获取封装的集合
        ///</summary>
        public System.Collections.IList InnerList
        {
            // Synchronized instance members lock this wrapper, so they exclude each other. Code
            // that changes the list returned here directly does so outside that lock.
            [System.Runtime.CompilerServices.MethodImpl(
              System.Runtime.CompilerServices.MethodImplOptions.Synchronized
              | System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return m_List;
            }
        }

        ///<summary>
        ///为非线程安全的集合创建一个线程安全的包装
        ///</summary>
        ///<param name="list">封装的集合</param>
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.Synchronized
            | System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public QueueWrapper(System.Collections.IList list)
        {
            m_List = list;
        }

        ///<summary>
        ///从 Queue 删除所有对象
        ///</summary>
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.Synchronized
            | System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override void Clear()
        {
            m_List.Clear();
        }

        ///<summary>
        ///确定某元素是否在 Queue 中
        ///</summary>
        ///<param name="value">要在 Queue 中查找的值；对于引用类型而言，该值可以为 null</param>
        ///<returns>如果在 Queue 中找到 true(true)；否则为 false(false)</returns>
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.Synchronized
            | System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override bool Contains(object value)
        {
            // Equality follows the list's own Contains rules.
            return m_List.Contains(value);
        }

        ///<summary>
        ///从指定的数组索引处开始，将 Queue 元素复制到一个现有的一维 Array 中
        ///</summary>
        ///<param name="array">作为从 Queue 复制的元素的目标位置的一维 Array。Array 必须具有从零开始的索引。</param>
        ///<param name="index">array 中从零开始的索引，从此索引处开始进行复制</param>
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.Synchronized
            | System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override void CopyTo(System.Array array, int index)
        {
            m_List.CopyTo(array, index);
        }

        ///<summary>
        ///返回在 Queue 上循环访问的枚举数
        ///</summary>
        ///<returns>用于 Queue 的 IEnumerator</returns>
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.Synchronized
            | System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override System.Collections.IEnumerator GetEnumerator()
        {
            // The lock is released when this returns, so iterating the enumerator is not covered
            // by it.
            return m_List.GetEnumerator();
        }

        ///<summary>
        ///将 Queue 元素复制到新数组中
        ///</summary>
        ///<returns>包含从 Queue 中复制的元素的新数组</returns>
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.Synchronized
            | System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override object[] ToArray()
        {
            // Sizing and copying run inside the same wrapper lock. For example, Count 3 gives a
            // three-slot array filled from index 0.
            object[] retArray = new object[m_List.Count];
            m_List.CopyTo(retArray, 0);
            return retArray;
        }

        ///<summary>
        ///移除并返回位于 Queue 开始处的对象
        ///</summary>
        ///<returns>位于 Queue 开始处的对象</returns>
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.Synchronized
            | System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override object Dequeue()
        {
            // Reading and removing the head happen in one locked call, so two concurrent Dequeue
            // callers never receive the same item. On an empty list the failure comes from the
            // list's indexer, not from the base Queue.
            object ret = m_List[0];
            // On an array-backed list, RemoveAt(0) shifts every remaining element, so each dequeue
            // costs time proportional to Count.
            m_List.RemoveAt(0);
            return ret;
        }

        ///<summary>
        ///向 Queue 的结尾添加一个对象
        ///</summary>
        ///<param name="value">要添加到 Queue 的结尾处的对象。对于引用类型而言，该值可以为 null</param>
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.Synchronized
            | System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override void Enqueue(object value)
        {
            m_List.Add(value);
        }

        ///<summary>
        ///获取 Queue 中包含的元素数
        ///</summary>
        public override int Count
        {
            [System.Runtime.CompilerServices.MethodImpl(
                System.Runtime.CompilerServices.MethodImplOptions.Synchronized
                | System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return m_List.Count;
            }
        }

        ///<summary>
        ///返回位于 Queue 开始处的对象但不将其移除
        ///</summary>
        ///<returns>位于 Queue 开始处的对象</returns>
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.Synchronized
            | System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override object Peek()
        {
            // Behaves like Dequeue on an empty list, but leaves the head in place.
            return m_List[0];
        }

        ///<summary>
        ///将容量设置为 Queue 中元素的实际数目
        ///</summary>
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override void TrimToSize()
        {
            // nothing to do.
        }
    }
}
