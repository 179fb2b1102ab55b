using System;

namespace Zendarel.Sgml
{

    // This class is an efficient stack implementation optimized for
    // the XmlTextReader class.  In particular, we avoid re-constructing
    // new objects by simply growing an array of objects.  This could
    // also be done by using an ArrayList class, but it would require
    // re-boxing all your value types and also a cast on every Pop.
    // Plus if we ever remove elments from the stack it would leave
    // dead objects lying around.
    // 
    // By the way, the "HW" prefix is just a unique prefix, because
    // lots of classes are called "Stack"
    internal class HWStack {
        private object[] stack;
        private int capacity;
        private int count;
        private int growth;
        /// <summary>
        /// growth is added to the capacity on every resize, so it must be positive for Push to get
        /// a slot.
        /// </summary>
        public HWStack(int growth) {
            this.growth = growth;
        }
        public int Count {
            get { return count; }
            // Setting Count truncates without clearing slots, which leaves the objects for Push to
            // hand out again.
            set { count = value; }
        }
        public int Size {
            get { return capacity; }
        }
        public object this[int i] {
            // Reads outside the capacity give null instead of throwing. Writes are not checked.
            get { return (i < 0 || i >= capacity) ? null : stack[i]; }
            set { stack[i] = value; }
        }
        /// <summary>
        /// Returns the new top after removal, or null once the stack is empty.
        /// </summary>
        public object Pop() {
            count--;
            if (count>0) {
                return stack[count-1];
            }
            return null;
        }
        /// <summary>
        /// Returns whatever object already sits in the next slot (null on first use), so callers
        /// can reuse it or fill it through the indexer.
        /// </summary>
        public object Push() {
            if (count == capacity) {
                int newcap = capacity + growth;
                object[] newstack = new object[newcap];
                if (stack != null) Array.Copy(stack, newstack, capacity);
                capacity = newcap;
                stack = newstack;
            }
            return stack[count++];
        }
        public void RemoveAt(int i) {
            stack[i] = null;
            // Shifts the later items down one place and empties the freed top slot, so Push
            // doesn't hand out an item that is still on the stack.
            Array.Copy(stack, i + 1, stack, i, count - i - 1);
            stack[count - 1] = null;
            count--;
        }
    }
}
