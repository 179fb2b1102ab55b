/*
 * Provides non-generic enumeration over an IList by holding a position that MoveNext advances and
 * checks against Count. Count is read again on each call, so the walk follows the list's size at
 * every step. Current returns the item at that position.
 */
using System;
using System.Collections.Generic;
using System.Collections;

namespace Zendarel.Collections.SQLite
{
    class SQLiteListEnumerator : IEnumerator
    {
        #region IEnumerator 成员

        private int index = -1;
        private IList list;

        public SQLiteListEnumerator(IList list) {
            this.list = list;
        }

        public object Current
        {
            get {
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
