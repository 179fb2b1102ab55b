/*
 * Keeps a list of objects on disk. Each element is serialized with an IFormatter into its own
 * block of body.dat, which a BitTag space manager handles. An in-memory table of block positions,
 * in list order, is loaded from head.dat and saved back to it. Mutators change blocks directly but
 * only mark the position table dirty, so order and membership reach disk only when Flush or Close
 * rewrites head.dat. Most members lock on the instance, and the lock is reentrant, so Add can call
 * Insert while holding it. A second class enumerates a BigHashStorageCore by walking a copy of its
 * occupancy bitmap.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Zendarel.IO;
using Zendarel.Helpers;
using System.Runtime.CompilerServices;
using Zendarel.SpaceManagement;
using System.Runtime.Serialization;

namespace Zendarel.Collections
{
    /// <summary>
    /// 大量数据的实现类.
    /// </summary>
    public class BigListCore : IBigList
    {
        private const string HEAD_FILE = "head.dat";
        private const string BODY_FILE = "body.dat";
        /// <summary>
        /// Position of each element's block in the body stream, in list order; an element's list
        /// index is its slot here, and this table is the whole content of head.dat.
        /// </summary>
        private IList<Int64> indexTable;
        private IDirectory dataDirectory;
        private Stream bodyStream;
        /// <summary>
        /// Allocates, reads and releases the variable-size blocks that hold serialized elements
        /// inside bodyStream.
        /// </summary>
        private ISpaceManager spaceManager;
        private IFormatter formatter;
        /// <summary>
        /// Set by each change to the position table or blocks and cleared by Flush; while false,
        /// Flush writes nothing.
        /// </summary>
        private Boolean updated;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public BigListCore(IDirectory dir, IFormatter formatter)
        {
            indexTable = null;
            dataDirectory = null;
            bodyStream = null;
            spaceManager = null;
            updated = false;
            dataDirectory = dir;
            this.formatter = formatter;
            // An existing head.dat means a list saved earlier, so its positions are reloaded and
            // body.dat is reopened rather than recreated.
            if (dataDirectory.Exists(HEAD_FILE))
            {
                using (Stream file = dataDirectory.Open(HEAD_FILE))
                {
                    // Each position takes 8 bytes, so a 24-byte head.dat presizes the table for 3
                    // entries.
                    indexTable = new List<Int64>((Int32)(file.Length / 8));
                    Byte[] ar = new Byte[8];
                    Int64 num = 0;
                    // Reading stops at the first short read, so a trailing fragment under 8 bytes
                    // is ignored; BitConverter here is the same conversion Flush uses to write.
                    while ((num = file.Read(ar, 0, 8)) == 8)
                    {
                        indexTable.Add(BitConverter.ToInt64(ar, 0));
                    }
                }
                bodyStream = dataDirectory.Open(BODY_FILE);
                spaceManager = new BitTag(bodyStream);
            }
            else
            {
                indexTable = new List<Int64>();
                this.bodyStream = dataDirectory.New(BODY_FILE);
                spaceManager = new BitTag(bodyStream);
                // A new list is marked dirty so the first Flush creates head.dat even when nothing
                // has been added.
                updated = true;
            }
        }

        /// <summary>
        /// Builds or reopens the list through the other constructor, then appends every element of
        /// array after any elements already loaded from disk.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public BigListCore(IDirectory dir, ICollection array, IFormatter formatter)
            : this(dir, formatter)
        {
            foreach (Object value in array)
            {
                Add(value);
            }
        }

        /// <summary>
        /// Each element goes through Add, so each gets its own block and lock; an exception partway
        /// leaves the earlier elements added.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddRange(ICollection array)
        {
            foreach (Object value in array)
            {
                Add(value);
            }
        }


        /// <summary>
        /// Unlike the indexer, takes the formatter for deserialization as a parameter and throws
        /// for any index outside 0..Count-1 instead of returning null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Object Get(int index, IFormatter formatter)
        {
            lock (this)
            {
                if (index < 0 || index >= indexTable.Count)
                {
                    throw new ArgumentOutOfRangeException(nameof(index));
                }
                Byte[] data = spaceManager.GetBlock(indexTable[index]).GetData();
                // An empty block is how the indexer setter stores null, so it reads back as null.
                if (data.Length > 0)
                {
                    return ObjectConverter.BytesToObject(data, formatter);
                }
                else return null;
            }
        }
        /// <summary>
        /// 将缓存的索引刷新到磁盘.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Flush()
        {
            lock (this)
            {
                // The whole position table is rewritten at 8 bytes per element, so a list of 1000
                // elements gives an 8000-byte head.dat.
                if (updated)
                {
                    using (Stream fileStream = dataDirectory.New(HEAD_FILE, true))
                    {
                        foreach (Int64 pos in indexTable)
                        {
                            fileStream.Write(BitConverter.GetBytes(pos), 0, 8);
                        }
                    }
                    // The space manager and directory are flushed after head.dat is written; if
                    // any step throws, updated stays true and the next Flush writes again.
                    spaceManager.Flush();
                    dataDirectory.Flush();
                    updated = false;
                }
            }
        }
        /// <summary>
        /// 关闭大型列表.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Close()
        {
            // Flush runs first so the position table reaches head.dat while the space manager and
            // directory are still open.
            Flush();
            spaceManager.Close();
            dataDirectory.Close();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Object[] ToArray()
        {
            // Every element is deserialized into a new array sized to Count.
            Object[] array = new Object[Count];
            CopyTo(array, 0);
            return array;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public List<TOutput> ConvertTo<TOutput>() 
        {
            List<TOutput> list = new List<TOutput>(Count);
            foreach (Object item in this)
            {
                // Each element is cast to TOutput; a wrong type throws InvalidCastException, and a
                // null element throws NullReferenceException when TOutput is a non-nullable value
                // type.
                list.Add((TOutput)item);
            }
            return list;
        }
        #region IList 成员
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int Add(Object value)
        {
            lock (this)
            {
                updated = true;
                // Appending is Insert at position Count; the lock is reentrant, so Insert's own
                // lock does not block, and Count - 1 is then the new element's index.
                Insert(Count, value);
                return Count - 1;
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Clear()
        {
            lock (this)
            {
                // All blocks are released and the table emptied; head.dat keeps the old positions
                // until the next Flush.
                spaceManager.Clear();
                indexTable.Clear();
                updated = true;
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Boolean Contains(Object value)
        {
            lock (this)
            {
                return (IndexOf(value) != -1);
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int IndexOf(Object value)
        {
            lock (this)
            {
                // Linear scan that deserializes each element through the indexer and compares it
                // with value.Equals, so the first match wins; a null value throws
                // NullReferenceException if the list is not empty.
                for (int i = 0; i < indexTable.Count; i++)
                    if (value.Equals(this[i]))
                    {
                        return i;
                    }
                return -1;
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Insert(int index, Object value)
        {
            lock (this)
            {
                // The element gets a new block sized exactly to its serialized length, and index
                // must lie in 0..Count. Only the position enters the table, so elements after
                // index shift by one without their data moving.
                Byte[] data = ObjectConverter.ObjectToBytes(value, formatter);
                ISpaceBlock block = spaceManager.Allocate(data.Length);
                block.SetData(data);
                indexTable.Insert(index, block.Position);
                updated = true;
            }
        }
        public bool IsFixedSize
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return false;
            }
        }
        public bool IsReadOnly
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return false;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Remove(Object value)
        {
            lock (this)
            {
                // Only the first element equal to value is removed; if none matches, nothing
                // changes.
                int index = IndexOf(value);
                if (index != -1)
                {
                    RemoveAt(index);
                    updated = true;
                }
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RemoveAt(int index)
        {
            lock (this)
            {
                // The block is released before its position leaves the table; an invalid index
                // throws from the table lookup before anything is released.
                spaceManager.Release(indexTable[index]);
                indexTable.RemoveAt(index);
                updated = true;
            }
        }

        public Object this[int index]
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                lock (this)
                {
                    // An index at or past Count yields null rather than throwing, the same as a
                    // stored null; a negative index still throws from the table.
                    if (index < indexTable.Count)
                    {
                        Byte[] data = spaceManager.GetBlock(indexTable[index]).GetData();
                        if (data.Length > 0)
                        {
                            return ObjectConverter.BytesToObject(data, formatter);
                        }
                        return null;
                    }
                    else return null;
                }
            }
            //调整大小或者添加一个新的元素
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                lock (this)
                {
                    // The element must already exist: indexTable[index] throws for an index at or
                    // past Count, so this setter never appends.
                    if (value != null)
                    {
                        Byte[] data = ObjectConverter.ObjectToBytes(value, formatter);
                        ISpaceBlock oldBlock = spaceManager.GetBlock(indexTable[index]);
                        // A block is reused when its capacity fits the new data. With capacity 64,
                        // a 40-byte value is rewritten in place, while a 100-byte value releases
                        // the block and takes a new one whose position replaces the old entry.
                        if (oldBlock.Header.Capacity >= data.Length)
                            oldBlock.SetData(data);
                        else
                        {
                            spaceManager.Release(oldBlock);
                            ISpaceBlock newBlock = spaceManager.Allocate(data.Length);
                            newBlock.SetData(data);
                            indexTable[index] = newBlock.Position;
                        }
                    }
                    else
                    {
                        // A null value is stored as an empty byte array in the existing block,
                        // which keeps its capacity; both getters turn empty data back into null.
                        ISpaceBlock oldBlock = spaceManager.GetBlock(indexTable[index]);
                        oldBlock.SetData(new byte[0]);
                    }
                    updated = true;
                }
            }
        }

        #endregion

        #region ICollection 成员

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void CopyTo(Array array, int index)
        {
            lock (this)
            {
                // Each element is deserialized into array starting at index, so array needs room
                // for Count items from there.
                for (int i = 0; i < Count; i++)
                {
                    array.SetValue(this[i], index + i);
                }
            }
        }

        public int Count
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return indexTable.Count; }
        }

        public bool IsSynchronized
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return false; }
        }

        /// <summary>
        /// Returns the instance that the list's locking members lock on, so a caller locking
        /// SyncRoot excludes all of them.
        /// </summary>
        public object SyncRoot
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this; }
        }

        #endregion

        #region IEnumerable 成员

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IEnumerator GetEnumerator()
        {
            return new BigListEnumerator(this);
        }

        #endregion
    }

    /// <summary>
    /// BigHashStorageCore的枚举器。
    /// </summary>
    internal class BigHashStorageCoreEnumerator : IDictionaryEnumerator
    {
        private BigHashStorageCore storage;
        /// <summary>
        /// Copy of the storage's occupancy bitmap, taken at construction and on Reset; a set bit
        /// marks a slot that holds an entry.
        /// </summary>
        private BitArray tags;
        /// <summary>
        /// Next slot position that MoveNext examines, one past the last entry returned.
        /// </summary>
        private int current;

        /// <summary>
        /// Backs Entry, Key, Value and Current; it is the default entry until MoveNext first
        /// succeeds.
        /// </summary>
        private DictionaryEntry currentEntry;
        /// <summary>
        /// 返回键/值对.
        /// </summary>
        public DictionaryEntry Entry
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return currentEntry; }
        }
        /// <summary>
        /// 返回键.
        /// </summary>
        public object Key
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return currentEntry.Key; }
        }
        /// <summary>
        /// 返回值.
        /// </summary>
        public object Value
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return currentEntry.Value; }
        }
        /// <summary>
        /// 返回当前的对象.
        /// </summary>
        object IEnumerator.Current
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return currentEntry;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public BigHashStorageCoreEnumerator(BigHashStorageCore ht)
        {
            storage = null;
            tags = null;
            current = 0;
            storage = ht;
            // Cloning fixes which slots are visited, so slots occupied later are skipped, while
            // values are still read live from storage when reached.
            tags = (BitArray)storage.Map.Clone();
        }
        /// <summary>
        /// 移动到下一个对象.
        /// </summary>
        /// <returns>true移动成功</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool MoveNext()
        {
            // Scans from current to the next set bit. With bits set at 2 and 5, the first call
            // returns slot 2 and leaves current at 3, the second returns slot 5, and the third
            // returns false.
            for (int i = current; i < tags.Count; i++)
            {
                if (tags[i])
                {
                    // The key is read by slot position, and the value is then looked up by that
                    // key.
                    String key = storage.GetKeyByPos(i);
                    Object value = storage[key];
                    currentEntry = new DictionaryEntry(key, value);
                    current = i + 1;
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// 重设.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Reset()
        {
            current = 0;
            // Takes the bitmap again so a new pass reflects the storage's current slots.
            tags = (BitArray)storage.Map.Clone();
        }
        /// <summary>
        /// 清空.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Dispose()
        {
            // After this, MoveNext throws NullReferenceException because tags is null, until Reset
            // clones the map again.
            tags = null;
        }
    }
}
