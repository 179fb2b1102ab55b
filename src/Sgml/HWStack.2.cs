/*
 * Stack whose slots are reused rather than handed in. Push makes room and returns whatever object
 * already sits in the next slot, and the caller fills or reuses it through the indexer. Pop only
 * moves the top down.
 */
using System;

namespace Zendarel.Sgml
{
    // simple stack of arbitrary objects.
    class HWStack
    {
        object[] a;
        int size;
        int top;
        int growth;

        /// <summary>
        /// growth is how many slots each expansion adds.
        /// </summary>
        public HWStack(int growth)
        {
            this.growth = growth;
        }

        public int Count
        {
            get { return top; }
            set { top = value; }
        }

        public int Size
        {
            get { return size; }
        }

        public object this[int i]
        {
            // The bound checked is the allocated size, not Count, so slots above the top that were
            // used earlier can still be read.
            get
            {
                if (i >= 0 && i < size)
                    return a[i];
                else
                    return null;
            }
            set
            {
                a[i] = value;
            }
        }

        public object Pop()
        {
            // Returns the element that is now on top, not the removed one. It returns null once
            // the stack is empty.
            --top;
            if (top > 0) return a[top - 1];
            return null;
        }

        public object Push()
        {
            // The array grows only when every slot is in use. Existing slots are copied so their
            // objects can be reused.
            if (top == size)
            {
                int newSize = size + growth;
                object[] newStack = new object[newSize];
                if (a != null)
                {
                    System.Array.Copy(a, newStack, size);
                }
                size = newSize;
                a = newStack;
            }
            return a[top++];
        }

        public void RemoveAt(int i)
        {
            a[i] = null;
            // Array.Copy handles the overlapping source and destination correctly. Later items
            // shift down one place, and the freed top slot is emptied.
            System.Array.Copy(a, i + 1, a, i, (top - i) - 1);
            a[top - 1] = null;
            --top;
        }
    }
}
