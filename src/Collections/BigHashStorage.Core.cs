/*
 * Enumerates the key/value pairs of a BigHashStorageCore by walking a copy of its occupancy bit
 * map. Each set bit marks a slot, whose key is read with GetKeyByPos and whose value is fetched
 * through the storage indexer. The bit map is copied on construction and on Reset, while keys and
 * values are read live from the storage.
 */
using System.Collections.Generic;
using Zendarel.IO;
using Zendarel.SpaceManagement;
using System.Collections;
using Zendarel.Helpers;

namespace Zendarel.Collections
{
    class BigHashStorageCoreEnumerator : IDictionaryEnumerator
    {
        BigHashStorageCore m_ht;
        BitArray m_map;
        int m_offset;
        DictionaryEntry m_entry;

        public BigHashStorageCoreEnumerator(BigHashStorageCore ht)
        {
            m_ht = null;
            m_map = null;
            m_offset = 0;
            m_ht = ht;
            // The map is cloned so that slots filled or cleared after the snapshot do not change
            // which positions this pass visits.
            m_map = (BitArray)m_ht.Map.Clone();
        }
        #region IDictionaryEnumerator 成员

        public DictionaryEntry Entry
        {
            get { return m_entry; }
        }

        public object Key
        {
            get { return m_entry.Key; }
        }

        public object Value
        {
            get { return m_entry.Value; }
        }

        #endregion

        #region IEnumerator 成员

        object IEnumerator.Current
        {
            get { return m_entry; }
        }

        public bool MoveNext()
        {
            // The scan resumes at m_offset, one past the last slot returned, and reports false
            // once no set bit remains.
            for (int i = m_offset; i < m_map.Count; i++)
                if (m_map[i])
                {
                    string key = m_ht.GetKeyByPos(i);
                    object value = m_ht[key];
                    m_entry = new DictionaryEntry(key, value);
                    m_offset = i + 1;
                    return true;
                }
            return false;
        }

        public void Reset()
        {
            m_offset = 0;
            m_map = (BitArray)m_ht.Map.Clone();
        }

        #endregion

        public void Dispose()
        {
            m_map = null;
        }
    }
}
