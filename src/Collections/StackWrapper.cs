/*
 * Presents any IList as a Stack whose top is element 0. Push inserts at the front and Pop removes
 * from it, so enumeration, CopyTo and ToArray give elements from top to bottom without reversing.
 * Every other member forwards to the list, each under a lock on the wrapper itself. The wrapped
 * list is not locked, so other holders of the list are not excluded.
 */
using System;
using System.Collections;

namespace Zendarel.Collections
{
    /// <summary>
    /// 堆栈的包装类.
    /// 和System.Collections.Stack不同，它的元素排序和push的顺序相反。
    /// </summary>
    public class StackWrapper : Stack
    {
        /// <summary>
        /// Holds all elements; every overridden member reads or changes this list.
        /// </summary>
        private IList list;
        public StackWrapper(IList list)
        {
            lock (this)
            {
                this.list = list;
            }
        }
        //下面方法除了push和pop都是简单的转调。
        public override void Clear()
        {
            lock (this)
            {
                list.Clear();
            }
        }
        public override object Clone()
        {
            lock (this)
            {
                // Copies into an ArrayList and returns a shallow clone of it, so the result is an
                // ArrayList, not a StackWrapper.
                ArrayList dest = new ArrayList(list);
                return dest.Clone();
            }
        }
        public override bool Contains(object obj)
        {
            lock (this)
            {
                return list.Contains(obj);
            }
        }
        public override void CopyTo(Array array, int index)
        {
            lock (this)
            {
                list.CopyTo(array, index);
            }
        }
        public override int Count
        {
            get
            {
                lock (this)
                {
                    return list.Count;
                }
            }
        }
        public override bool Equals(object obj)
        {
            lock (this)
            {
                // True for the same wrapper, or when the wrapped list itself equals obj.
                return ReferenceEquals(this, obj) || list.Equals(obj);
            }
        }
        public override IEnumerator GetEnumerator()
        {
            lock (this)
            {
                return list.GetEnumerator();
            }
        }
        public override int GetHashCode()
        {
            lock (this)
            {
                return list.GetHashCode();
            }
        }
        public override bool IsSynchronized
        {
            get
            {
                lock (this)
                {
                    return list.IsSynchronized;
                }
            }
        }
        /// <summary>
        /// 返回栈顶元素，但是不弹出栈顶元素。
        /// </summary>
        /// <returns></returns>
        public override object Peek()
        {
            lock (this)
            {
                // Peek and Pop read index 0, so on an empty list they throw whatever the list's
                // indexer throws.
                return list[0];
            }
        }
        /// <summary>
        /// 返回栈顶元素，并且弹出栈顶元素。
        /// </summary>
        /// <returns></returns>
        public override object Pop()
        {
            lock (this)
            {
                object obj = list[0];
                list.RemoveAt(0);
                return obj;
            }
        }
        public override void Push(object obj)
        {
            lock (this)
            {
                list.Insert(0, obj);
            }
        }
        public override object SyncRoot
        {
            get
            {
                lock (this)
                {
                    // Returns the list's SyncRoot, which is not the wrapper instance these members
                    // lock on.
                    return list.SyncRoot;
                }
            }
        }
        public override object[] ToArray()
        {
            lock (this)
            {
                ArrayList dest = new ArrayList(list);
                return dest.ToArray();
            }
        }
        public override String ToString()
        {
            lock (this)
            {
                return list.ToString();
            }
        }
    }
}
