/*
 * Walks every entry of a BigHashStorage by chaining the enumerators of its sub-tables in list
 * order. MoveNext moves to the next sub-table when the current one is exhausted, and Key, Value
 * and Entry come from the current sub-table's enumerator. No lock is taken here.
 */
using System;
using System.Collections;
using System.Linq;

namespace Zendarel.Collections
{
    internal sealed class BigHashStorageEnumerator : IDictionaryEnumerator
    {
        #region """私有域"""
        private BigHashStorage m_self = null;
        private IDictionaryEnumerator m_ide = null;
        private int m_index = 0;
        #endregion

        #region """构造函数"""
        /// <summary>
        /// Takes the enumerator of sub-table 0 at once, so the store must have at least one
        /// sub-table.
        /// </summary>
        public BigHashStorageEnumerator(BigHashStorage ht)
        {
            m_self = ht;
            m_ide = m_self.m_BHSList[m_index].GetEnumerator();
        }
        #endregion

        #region """属性"""

        public DictionaryEntry Entry
        {
            get { return new DictionaryEntry(m_ide.Key, m_ide.Value); }
        }

        public object Key
        {
            get { return m_ide.Key; }
        }

        public object Value
        {
            get { return m_ide.Value; }
        }

        public object Current
        {
            get { return m_ide.Current; }
        }
        #endregion

        #region """公共方法"""
        /// <summary>
        /// Recursion skips empty sub-tables. With sub-table sizes 3, 0, 2, the call after the third
        /// entry moves to index 1, finds it empty, recurses to index 2 and returns true.
        /// </summary>
        public bool MoveNext()
        {

            if (!m_ide.MoveNext())
            {
                m_index++;
                if (m_index < m_self.m_BHSList.Count)
                {
                    m_ide = m_self.m_BHSList[m_index].GetEnumerator();
                    return MoveNext();
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Restarts at sub-table 0 with a new enumerator.
        /// </summary>
        public void Reset()
        {
            m_index = 0;
            m_ide = m_self.m_BHSList[m_index].GetEnumerator();
        }

        public void Dispose()
        {

        }
        #endregion
    }
}
