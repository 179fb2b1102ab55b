/*
 * Enumerates a SQLiteDict lazily: it walks the int codes in the dictionary's m_Dict values and, on
 * each MoveNext, fetches the matching entry through GetEntry; Key, Value, Entry and Current all
 * return that last fetched entry.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Zendarel.Collections.SQLite
{
    /// <summary>
    /// Walks the internal codes of a SQLiteDict, reading each entry from the database as it is reached.
    /// </summary>
    internal sealed class SQLiteDictEnumerator : IDictionaryEnumerator
    {
        private SQLiteDict m_self = null;
        private IEnumerator<int> m_codes = null;
        private DictionaryEntry m_entry;

        public SQLiteDictEnumerator(SQLiteDict dict)
        {
            m_self = dict;
            m_codes = m_self.m_Dict.Values.GetEnumerator();
        }

        /// <summary>
        /// Before the first successful MoveNext this is a default entry with a null key and value.
        /// </summary>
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

        public object Current
        {
            get { return m_entry; }
        }

        public bool MoveNext()
        {
            if (!m_codes.MoveNext())
            {
                return false;
            }
            m_entry = m_self.GetEntry(m_codes.Current);
            return true;
        }

        public void Reset()
        {
            // Restarts the walk over the codes but keeps the old entry until the next MoveNext.
            m_codes = m_self.m_Dict.Values.GetEnumerator();
        }
    }
}
