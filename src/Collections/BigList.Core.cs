/*
 * Keeps a list of objects on disk, where each item is serialized with the formatter into a block
 * that a BitTag space manager allocates inside body.dat. m_ids holds those block positions in list
 * order, so list order is independent of where the blocks sit in the file. The positions are saved
 * to head.dat as 8-byte integers only when Flush runs and m_isModified is set. Edits set that
 * flag, and Close flushes before closing the manager and the directory.
 */
using System;
using System.Collections;
using System.IO;
using System.Runtime.Serialization;
using Zendarel.IO;
using Zendarel.SpaceManagement;
using Zendarel.Helpers;
using System.Collections.Generic;

namespace Zendarel.Collections
{
    public class BigListCore : IBigList
    {
        const string c_Filter = "head.dat";
        const string c_File = "body.dat";
        IList<long> m_ids;
        IDirectory m_dir;
        Stream m_filter;
        ISpaceManager m_fileManager;
        IFormatter m_formatter;
        bool m_isModified;

        public BigListCore(IDirectory dir, IFormatter formatter)
        {
            m_ids = null;
            m_dir = null;
            m_filter = null;
            m_fileManager = null;
            m_isModified = false;
            m_dir = dir;
            m_formatter = formatter;
            // An existing head.dat is read as consecutive Int64 positions, and the loop stops at
            // the first read that returns fewer than 8 bytes; a 24-byte file yields three ids.
            if (m_dir.Exists(c_Filter))
            {
                using (Stream stream = m_dir.Open(c_Filter))
                {
                    m_ids = new List<long>((int)(stream.Length / 8));
                    byte[] buffer = new byte[8];
                    while (stream.Read(buffer, 0, 8) == 8)
                        m_ids.Add(BitConverter.ToInt64(buffer, 0));
                }
                m_filter = m_dir.Open(c_File);
                m_fileManager = new BitTag(m_filter);
            }
            else
            {
                m_ids = new List<long>();
                m_filter = m_dir.New(c_File);
                m_fileManager = new BitTag(m_filter);
                // A new store starts out modified so that the first Flush writes head.dat even
                // when the list is still empty.
                m_isModified = true;
            }
        }
        public BigListCore(IDirectory dir, ICollection array, IFormatter formatter)
            : this(dir, formatter)
        {
            foreach (object item in array)
                Add(item);
        }
        public void AddRange(ICollection array)
        {
            foreach (object item in array)
                this.Add(item);
        }
        /// <summary>
        /// Unlike the indexer, this uses the caller's formatter and throws for an out-of-range
        /// index; a zero-length stored block comes back as null.
        /// </summary>
        public object Get(int index, IFormatter formatter)
        {
            lock (this)
            {
                if (index < 0 || index >= m_ids.Count)
                    throw new ArgumentOutOfRangeException(I18N._zendarel.BigList_Index);
                byte[] data = m_fileManager.GetBlock(m_ids[index]).GetData(); ;
                if (data.Length > 0)
                    return ObjectConverter.BytesToObject(data, formatter);
                else
                    return null;
            }
        }
        public void Flush()
        {
            lock (this)
            {
                if (m_isModified)
                {
                    // head.dat is rewritten in full from m_ids, and the stream is disposed even if
                    // a write fails.
                    Stream stream = m_dir.New(c_Filter, true);
                    try
                    {
                        foreach (long id in m_ids)
                            stream.Write(BitConverter.GetBytes(id), 0, 8);
                    }
                    finally
                    {
                        if (stream != null) ((IDisposable)stream).Dispose();
                    }
                    // The block file and directory are flushed after the id file, and the flag is
                    // cleared only when all three steps have returned.
                    m_fileManager.Flush();
                    m_dir.Flush();
                    m_isModified = false;
                }
            }
        }
        public void Close()
        {
            this.Flush();
            m_fileManager.Close();
            m_dir.Close();
        }
        public object[] ToArray()
        {
            object[] data = new object[this.Count];
            this.CopyTo(data, 0);
            return data;
        }
        /// <summary>
        /// Each item is cast directly, so an element that is not a TOutput throws
        /// InvalidCastException.
        /// </summary>
        public List<TOutput> ConvertTo<TOutput>()
        {
            List<TOutput> list = new List<TOutput>(this.Count);
            foreach (object item in this)
                list.Add((TOutput)item);
            return list;
        }

        #region IList 成员

        /// <summary>
        /// The new item goes at position Count, so with three items it lands at index 3, which is
        /// the value returned.
        /// </summary>
        public int Add(object value)
        {
            lock (this)
            {
                this.m_isModified = true;
                Insert(Count, value);
                return Count - 1;
            }
        }

        public void Clear()
        {
            lock (this)
            {
                m_fileManager.Clear();
                m_ids.Clear();
                this.m_isModified = true;
            }
        }

        public bool Contains(object value)
        {
            lock (this)
                return (IndexOf(value) != -1);
        }

        /// <summary>
        /// Each stored item is deserialized through the indexer and compared with value.Equals, so
        /// value must not be null and the search costs one read per element.
        /// </summary>
        public int IndexOf(object value)
        {
            lock (this)
            {
                for (int i = 0; i < m_ids.Count; i++)
                    if (value.Equals(this[i]))
                        return i;
                return -1;
            }
        }

        /// <summary>
        /// The serialized bytes get a block of exactly their length, and only the block position is
        /// spliced into m_ids at index.
        /// </summary>
        public void Insert(int index, object value)
        {
            lock (this)
            {
                byte[] bytes = ObjectConverter.ObjectToBytes(value, this.m_formatter);
                ISpaceBlock block = m_fileManager.Allocate(bytes.Length);
                block.SetData(bytes);
                m_ids.Insert(index, block.Position);
                this.m_isModified = true;
            }
        }

        public bool IsFixedSize
        {
            get { return false; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        /// <summary>
        /// Only the first matching item is removed; no match leaves the list unchanged.
        /// </summary>
        public void Remove(object value)
        {
            lock (this)
            {
                int index = this.IndexOf(value);
                if (index != -1)
                {
                    this.RemoveAt(index);
                    this.m_isModified = true;
                }
            }
        }

        public void RemoveAt(int index)
        {
            lock (this)
            {
                // The block is released before its position is dropped, so its space in body.dat
                // can be reused.
                m_fileManager.Release(m_ids[index]);
                m_ids.RemoveAt(index);
                this.m_isModified = true;
            }
        }

        public object this[int index]
        {
            get
            {
                lock (this)
                {
                    // An index at or beyond Count returns null instead of throwing, and a block
                    // holding zero bytes (a stored null) also reads back as null.
                    if (index < m_ids.Count)
                    {
                        byte[] data = m_fileManager.GetBlock(m_ids[index]).GetData();
                        if (data.Length > 0)
                            return ObjectConverter.BytesToObject(data, this.m_formatter);
                        else
                            return null;
                    }
                    else
                        return null;
                }
            }
            set
            {
                lock (this)
                {
                    if (value != null)
                    {
                        byte[] bytes = ObjectConverter.ObjectToBytes(value, this.m_formatter);
                        ISpaceBlock block = m_fileManager.GetBlock(m_ids[index]);
                        // A new value that fits the block's current capacity is written in place;
                        // otherwise the old block is released and a new one's position replaces
                        // the entry in m_ids.
                        if (block.Header.Capacity >= bytes.Length)
                            block.SetData(bytes);
                        else
                        {
                            m_fileManager.Release(block);
                            block = m_fileManager.Allocate(bytes.Length);
                            block.SetData(bytes);
                            m_ids[index] = block.Position;
                        }
                    }
                    else
                    {
                        // A null value is stored as zero-length data in the same block, which the
                        // getter turns back into null.
                        ISpaceBlock block = m_fileManager.GetBlock(m_ids[index]);
                        block.SetData(new byte[0]);
                    }
                    this.m_isModified = true;
                }
            }
        }

        #endregion

        #region ICollection 成员

        /// <summary>
        /// Items are deserialized one by one through the indexer and written from array position
        /// index onward.
        /// </summary>
        public void CopyTo(Array array, int index)
        {
            lock (this)
                for (int i = 0; i < this.Count; i++)
                    array.SetValue(this[i], index + i);
        }

        /// <summary>
        /// The count comes from the in-memory id list, so it reflects edits that have not been
        /// flushed yet.
        /// </summary>
        public int Count
        {
            get { return this.m_ids.Count; }
        }

        public bool IsSynchronized
        {
            get { return false; }
        }

        public object SyncRoot
        {
            get { return this; }
        }

        #endregion

        #region IEnumerable 成员

        public IEnumerator GetEnumerator()
        {
            return new BigListEnumerator(this);
        }

        #endregion
    }
}
