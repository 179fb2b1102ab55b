/*
 * Enumerates an IList by position: the index starts at -1, MoveNext increments it and reports
 * whether it is still below the list's Count, and Reset puts it back to -1.
 */
using System;
using System.Collections.Generic;
using System.Collections;

namespace Zendarel.Collections
{
    class BigListEnumerator : IEnumerator
    {
        #region IEnumerator 成员

        private int index = -1;
        private IList list;

        public BigListEnumerator(IList list) {
            this.list = list;
        }

        public object Current
        {
            get {
                // Before the first MoveNext the index is -1, so Current gives null instead of
                // reading the list.
                if (index >= 0)
                {
                    return list[index];
                }
                return null;
            }
        }

        public bool MoveNext()
        {
            if (++index < list.Count)
            {
                return true;
            }
            return false;
        }

        public void Reset()
        {
            index = -1;
        }

        #endregion
    }
}
