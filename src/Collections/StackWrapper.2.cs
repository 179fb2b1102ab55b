/*
 * Presents an IList as a Stack, treating index 0 as the top: Push inserts at 0, while Pop and Peek
 * read index 0. Every member forwards to the wrapped list, so it holds all the state, and changes
 * made through the list or the wrapper show up in both. Each member is marked Synchronized, so
 * calls on one wrapper run one at a time under a lock on that instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Zendarel.Collections
{
    public class StackWrapper : Stack
    {
        /// <summary>
        /// The list that holds every element, top first; it is not copied, and the constructor
        /// accepts it as given, including null.
        /// </summary>
        private IList __list;

        #region Module Constructors

        [MethodImpl(MethodImplOptions.Synchronized | MethodImplOptions.NoInlining)]
        public StackWrapper(IList list)
        {
            this.__list = list;
        }
        #endregion

        [MethodImpl(MethodImplOptions.Synchronized | MethodImplOptions.NoInlining)]
        public override void Clear()
        {
            this.__list.Clear();
        }

        /// <summary>
        /// Returns a plain ArrayList copy of the elements, top first, not another StackWrapper, so
        /// the result has no Push or Pop.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized | MethodImplOptions.NoInlining)]
        public override object Clone()
        {
            ArrayList array = new ArrayList(this.__list);
            return array.Clone ();
        }

        [MethodImpl(MethodImplOptions.Synchronized | MethodImplOptions.NoInlining)]
        public override bool Contains(object obj)
        {
            return this.__list.Contains(obj);
        }

        [MethodImpl(MethodImplOptions.Synchronized | MethodImplOptions.NoInlining)]
        public override void CopyTo(Array array, int index)
        {
            this.__list.CopyTo(array, index);
        }

        public override int Count
        {
            [MethodImpl(MethodImplOptions.Synchronized | MethodImplOptions.NoInlining)]
            get
            {
                return this.__list.Count;
            }
        }

        /// <summary>
        /// Compares obj with the wrapped list rather than with this wrapper, and GetHashCode below
        /// matches that choice.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized | MethodImplOptions.NoInlining)]
        public override bool Equals(object obj)
        {
            return this.__list.Equals(obj);
        }

        [MethodImpl(MethodImplOptions.Synchronized | MethodImplOptions.NoInlining)]
        public override IEnumerator GetEnumerator()
        {
            return this.__list.GetEnumerator();
        }

        [MethodImpl(MethodImplOptions.Synchronized | MethodImplOptions.NoInlining)]
        public override int GetHashCode()
        {
            return this.__list.GetHashCode();
        }

        /// <summary>
        /// Reports the list's own flag, which is separate from the instance lock these methods
        /// take.
        /// </summary>
        public override bool IsSynchronized
        {
            [MethodImpl(MethodImplOptions.Synchronized | MethodImplOptions.NoInlining)]
            get
            {
                return this.__list.IsSynchronized;
            }
        }

        /// <summary>
        /// What happens on an empty list depends on the list's indexer, because Count is not
        /// checked first.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized | MethodImplOptions.NoInlining)]
        public override object Peek()
        {
            return this.__list[0];
        }

        /// <summary>
        /// Reads before removing, because RemoveAt shifts the next element into index 0. For
        /// example, after Push(a) and Push(b) the list is [b, a]; Pop returns b and leaves [a].
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized | MethodImplOptions.NoInlining)]
        public override object Pop()
        {
            object obj2 = this.__list[0];
            this.__list.RemoveAt(0);
            return obj2;
        }

        [MethodImpl(MethodImplOptions.Synchronized | MethodImplOptions.NoInlining)]
        public override void Push(object obj)
        {
            this.__list.Insert(0, obj);
        }

        /// <summary>
        /// Returns the list's SyncRoot, not this wrapper; callers that lock on it do not share the
        /// lock these methods take.
        /// </summary>
        public override object SyncRoot
        {
            [MethodImpl(MethodImplOptions.Synchronized | MethodImplOptions.NoInlining)]
            get
            {
                return this.__list.SyncRoot;
            }
        }

        /// <summary>
        /// The order is the list's order, top first, which matches pop order.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized | MethodImplOptions.NoInlining)]
        public override object[] ToArray()
        {
            ArrayList list = new ArrayList(this.__list);
            return list.ToArray();
        }

        [MethodImpl(MethodImplOptions.Synchronized | MethodImplOptions.NoInlining)]
        public override string ToString()
        {
            return this.__list.ToString();
        }
    }
}
