/*
 * Enumerates a BigHashStorage by walking its m_BHSList of sub-tables in order and handing each
 * call to one sub-table's own enumerator at a time. The pair m_pos and m_enum marks where
 * iteration stands. Entry, Key, Value and Current all read from m_enum, so they hold meaningful
 * values only after MoveNext has returned true. MoveNext chains from one sub-table to the next,
 * and Reset goes back to the first one.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;

namespace Zendarel.Collections
{
    internal sealed class BigHashStorageEnumerator : IDictionaryEnumerator
    {
        private BigHashStorage m_ht;
        private IDictionaryEnumerator m_enum;
        private int m_pos;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public BigHashStorageEnumerator(BigHashStorage ht)
        {
            m_ht = null;
            m_enum = null;
            m_pos = 0;
            m_ht = ht;
            // Needs m_BHSList to hold at least one sub-table. Iteration starts before the first
            // entry of sub-table 0.
            m_enum = (IDictionaryEnumerator)m_ht.m_BHSList[m_pos].GetEnumerator();
        }

        public DictionaryEntry Entry
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return new DictionaryEntry(m_enum.Key, m_enum.Value);
            }
        }

        public object Key
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return m_enum.Key;
            }
        }

        public object Value
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return m_enum.Value;
            }
        }

        public object Current
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return m_enum.Current;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool MoveNext()
        {
            // When the current sub-table is exhausted, moves on through the following ones until
            // one yields an entry.
            if (!m_enum.MoveNext())
            {
                // Empty sub-tables are skipped by the loop. Once m_pos reaches Count, false is
                // returned, and later calls keep returning false.
                m_pos++;
                while (m_pos < m_ht.m_BHSList.Count)
                {
                    m_enum = (IDictionaryEnumerator)m_ht.m_BHSList[m_pos].GetEnumerator();
                    if (m_enum.MoveNext())
                    {
                        return true;
                    }
                    m_pos++;
                }
                return false;
            }
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Reset()
        {
            m_pos = 0;
            m_enum = (IDictionaryEnumerator)m_ht.m_BHSList[m_pos].GetEnumerator();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Dispose()
        {
        }
    }
}
