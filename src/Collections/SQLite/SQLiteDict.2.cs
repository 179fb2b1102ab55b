#region Using Statements

using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

using Zendarel.Exceptions;
using Zendarel.Helpers;

#endregion

namespace Zendarel.Collections.SQLite
{
    /// <summary>
    /// SQLite implemented of IDictionary
    /// </summary>
    public class SQLiteDict : IDictionary, IBHS
    {
        /// <summary>
        /// SQLite connection
        /// </summary>
        private SQLiteConnection m_SQLiteConnection;

        /// <summary>
        /// Transaction
        /// </summary>
        private SQLiteTransaction m_Transaction;


        /// <summary>
        /// Real storage
        /// </summary>
        internal IDictionary<string, int> m_Dict;

        /// <summary>
        /// Shanow storage
        /// </summary>
        internal IDictionary<string, int> m_Dict_Shadow;

        /// <summary>
        /// Count of total group member
        /// </summary>
        private int m_Max = 0;

        /// <summary>
        /// Value of m_Max at the last commit point, restored by Rollback. RemoveShadowCopy sets it
        /// to -1.
        /// </summary>
        private int m_Shadow_Max = 0;

        /// <summary>
        /// 获取或设置本类的序列化访问器
        /// </summary>
        private IFormatter m_Formatter;
        public IFormatter Formatter
        {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get
                {
                    return this.m_Formatter;
                }
                [MethodImpl(MethodImplOptions.NoInlining)]
                set
                {
                    this.m_Formatter = value;
                }
        }

        /// <summary>
        /// Create new defualt file
        /// </summary>
        /// <param name="fileName">filename which used for storage</param>
        /// <returns>instance</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static SQLiteDict Create(string fileName)
        {
            return Create(fileName, false);
        }

        /// <summary>
        /// Create new file
        /// </summary>
        /// <param name="fileName">filename which used for storage</param>
        /// <param name="overWrite">if overwrite</param>
        /// <returns>instance</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static SQLiteDict Create(string fileName, bool overWrite)
        {
            return Create(fileName, overWrite, false);
        }

        /// <summary>
        /// Create new file
        /// </summary>
        /// <param name="fileName">filename which used for storage</param>
        /// <param name="overWrite">if overwrite</param>
        /// <param name="extraPerformance">if open extra performance, we will lose the chance of rollback</param>
        /// <returns>instance</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static SQLiteDict Create(string fileName, bool overWrite, bool extraPerformance)
        {
            #region Create SQLiteFile

            // With overWrite set, CreateFile replaces the existing file, so every stored entry is
            // lost.
            if (File.Exists(fileName) && !overWrite)
            {
                throw new ZendarelSQLiteException("特定文件已经存在");
            }
            SQLiteConnection.CreateFile(fileName);
            string connectionString = string.Format("Data Source={0};Version=3;", fileName);
            using (SQLiteConnection cnn = new SQLiteConnection(connectionString))
            {
                cnn.Open();
                using (SQLiteTransaction transaction = cnn.BeginTransaction())
                {
                    SQLiteCommand cmd = cnn.CreateCommand();
                    // code is the row id used by the in-memory index. The unique md5 column
                    // matches the uniqueness of keys in m_Dict.
                    cmd.CommandText = "create table dict(code INTEGER PRIMARY KEY UNIQUE,key BLOB,md5 char(32) Not Null UNIQUE , value BLOB)";
                    cmd.ExecuteNonQuery();
                    transaction.Commit();
                }
                cnn.Close();
            }

            #endregion
            // This connection is closed first; the returned instance opens its own connection to
            // the file.
            return new SQLiteDict(fileName, extraPerformance);
        }

        /// <summary>
        /// Open exist file
        /// </summary>
        /// <param name="fileName">filename which used for storage</param>
        /// <returns>instance</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static SQLiteDict Open(string fileName)
        {
            return Open(fileName, false);
        }

        /// <summary>
        /// Open exist file
        /// </summary>
        /// <param name="fileName">filename which used for storage</param>
        /// <returns>instance</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static SQLiteDict Open(string fileName, bool extraPerformance)
        {
            return new SQLiteDict(fileName, extraPerformance);
        }

        /// <summary>
        /// Open or create a defualt file
        /// </summary>
        /// <param name="fileName">filename which used for storage</param>
        /// <param name="overWrite">if overwrite</param>
        /// <returns>instance</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static SQLiteDict OpenOrCreate(string fileName, bool overWrite, bool extraPerformance)
        {
            // overWrite only reaches Create when the file does not exist, so it has no effect
            // here.
            if (File.Exists(fileName))
            {
                return SQLiteDict.Open(fileName, extraPerformance);
            }
            else
            {
                return SQLiteDict.Create(fileName, overWrite, extraPerformance);
            }
        }
        /// <summary>
        /// Open or create a defualt file
        /// </summary>
        /// <param name="fileName">filename which used for storage</param>
        /// <param name="overWrite">if overwrite</param>
        /// <returns>instance</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static SQLiteDict OpenOrCreate(string fileName, bool overWrite)
        {
            return SQLiteDict.OpenOrCreate(fileName, overWrite, false);
        }
        /// <summary>
        /// Open or create a defualt file
        /// </summary>
        /// <param name="fileName">filename which used for storage</param>
        /// <returns>instance</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static SQLiteDict OpenOrCreate(string fileName)
        {
            return SQLiteDict.OpenOrCreate(fileName, false);
        }

        #region Constructor

        /// <summary>
        /// 构造函数
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private SQLiteDict()
        {
            this.Formatter = new BinaryFormatter();
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="fileName">Filename which used for storage</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public SQLiteDict(string fileName)
            : this(fileName, false)
        {
        }

        /// <summary>
        /// With extraPerformance, one transaction stays open for the life of the instance. Writes
        /// are committed only by Flush or Close, and Rollback can undo them. Otherwise each Add,
        /// Remove and Clear commits its own transaction.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public SQLiteDict(string fileName, bool extraPerformance)
            : this()
        {
            lock (this)
            {
                string connectionString = string.Format("Data Source={0};Version=3;", fileName);
                m_SQLiteConnection = new SQLiteConnection(connectionString);
                m_SQLiteConnection.Open();
                // we put this outer is for bysy rollback
                if (extraPerformance) m_Transaction = m_SQLiteConnection.BeginTransaction();

                // The snapshot is taken after the index is loaded, so Rollback returns to the
                // state as opened.
                if (m_Transaction != null)
                {
                    FormalConstructor();

                    // copy storage
                    CreateShadowCopy();
                }
                else
                {
                    using (SQLiteTransaction transaction = m_SQLiteConnection.BeginTransaction())
                    {
                        FormalConstructor();

                        transaction.Commit();
                    }
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void FormalConstructor()
        {

            // create entry index
            m_Dict = new Dictionary<string, int>();
            SQLiteCommand cmd = m_SQLiteConnection.CreateCommand();
            cmd.CommandText = "SELECT code, md5 FROM dict";
            using (SQLiteDataReader reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    int code = reader.GetInt32(0);
                    string md5 = reader.GetString(1);
                    // m_Max ends one above the highest stored code, and new codes never reuse an
                    // existing one. For codes 3 and 7, m_Max becomes 8; an empty table gives 1.
                    if (m_Max < code) m_Max = code;
                    // Add throws on a repeated md5, which the unique md5 column prevents in tables
                    // made by Create.
                    m_Dict.Add(md5, code);
                }
                reader.Close();
            }
            m_Max++;
        }

        #endregion Constructor


        /// <summary>
        /// Adds an element with the provided key and value to the System.Collections.IDictionary object.
        /// </summary>
        /// <param name="key">The Object to use as the key of the element to add</param>
        /// <param name="value">The Object to use as the value of the element to add.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Add(object key, object value)
        {
            lock (this)
            {
                if (m_Transaction != null)
                {
                    DoAdd(key, value);
                }
                else
                {
                    using (SQLiteTransaction transaction = m_SQLiteConnection.BeginTransaction())
                    {
                        DoAdd(key, value);
                        transaction.Commit();
                    }
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DoAdd(object key, object value)
        {
            // Keys are identified only by the MD5 of ToString(), so keys with the same string form
            // are the same entry. A null key throws here.
            string md5 = Md5Helper.GetMd5String(key.ToString());

            // update memory
            m_Dict.Add(md5, m_Max);

            // Insert to database
            SQLiteCommand cmd = m_SQLiteConnection.CreateCommand();
            cmd.CommandText = "INSERT INTO dict(code, md5, key, value) VALUES( :code, :md5, :key, :value)";
            // The code is the current m_Max. m_Max is advanced only after the insert succeeds.
            cmd.Parameters.Add(":code", DbType.Int32).Value = m_Max;
            cmd.Parameters.Add(":md5", DbType.String).Value = md5;
            // The key is stored serialized so enumeration can return the original key object.
            // Lookups use only the md5 column.
            cmd.Parameters.Add(":key", DbType.Object).Value = ObjectConverter.ObjectToBytes(key, this.Formatter);
            if (value != null)
            {
                cmd.Parameters.Add(":value", DbType.Object).Value = ObjectConverter.ObjectToBytes(value, Formatter);
            }
            else
            {
                // A null value is stored as NULL; the indexer and GetEntry turn it back into null.
                cmd.Parameters.Add(":value", DbType.Object).Value = null;
            }
            cmd.ExecuteNonQuery();
            m_Max++;
        }

        /// <summary>
        /// Removes all elements from the System.Collections.IDictionary object.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Clear()
        {
            lock (this)
            {
                if (m_Transaction != null)
                {
                    DoClear();
                }
                else
                {
                    using (SQLiteTransaction transaction = m_SQLiteConnection.BeginTransaction())
                    {
                        DoClear();
                        transaction.Commit();
                    }
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DoClear()
        {
            m_Dict.Clear();
            // After Clear, codes restart at 0, whereas loading a table starts them at one above
            // the highest code.
            m_Max = 0;

            SQLiteCommand cmd = m_SQLiteConnection.CreateCommand();
            cmd.CommandText = "DELETE FROM dict";
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// Determines whether the System.Collections.IDictionaryEnumerator object contains an element with the specified key.
        /// </summary>
        /// <param name="key">The key to locate in the System.Collections.IDictionary object.</param>
        /// <returns>true if the System.Collections.IDictionary contains an element with the key; otherwise, false.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Contains(object key)
        {
            lock (this)
            {
                string md5 = Md5Helper.GetMd5String(key.ToString());
                // Only the in-memory index is checked; the database is not queried.
                return m_Dict.ContainsKey(md5);
            }
        }

        /// <summary>
        /// Returns an System.Collections.IDictionaryEnumerator object for the System.Collections.IDictionary object.
        /// </summary>
        /// <returns>An System.Collections.IDictionaryEnumerator object for the System.Collections.IDictionary object.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public IDictionaryEnumerator GetEnumerator()
        {
            return new SQLiteDictEnumerator(this);
        }

        /// <summary>
        /// Gets a value indicating whether the System.Collections.IDictionary object has a fixed size.
        /// </summary>
        public bool IsFixedSize
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the System.Collections.IDictionary object is read-only.
        /// </summary>
        public bool IsReadOnly
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Gets an System.Collections.ICollection object containing the keys of the System.Collections.IDictionary object.
        /// </summary>
        public ICollection Keys
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                ArrayList keys = new ArrayList();

                // The keys are copied into a new list, so later changes to the dictionary do not
                // show up in it.
                IDictionaryEnumerator enu = GetEnumerator();
                while (enu.MoveNext())
                {
                    keys.Add(enu.Key);
                }
                return keys;
            }
        }

        /// <summary>
        /// 实现接口：IDictionary
        /// Removes the element with the specified key from the System.Collections.IDictionary object.
        /// </summary>
        /// <param name="key">The key of the element to remove.</param>        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Remove(object key)
        {
            lock (this)
            {
                if (m_Transaction != null)
                {
                    DoRemove(key);
                }
                else
                {
                    using (SQLiteTransaction transaction = m_SQLiteConnection.BeginTransaction())
                    {
                        DoRemove(key);
                        transaction.Commit();
                    }
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void DoRemove(object key)
        {
            string md5 = Md5Helper.GetMd5String(key.ToString());
            // Removing a key that is not present does nothing.
            if (!m_Dict.ContainsKey(md5)) return;
            int code = m_Dict[md5];
            m_Dict.Remove(md5);

            SQLiteCommand cmd = m_SQLiteConnection.CreateCommand();
            cmd.CommandText = "DELETE FROM dict WHERE code=:code";
            cmd.Parameters.Add(":code", DbType.Int32).Value = code;
            cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// 实现接口：IDictionary
        /// 
        /// Gets an System.Collections.ICollection object containing the values in the System.Collections.IDictionary object.
        /// </summary>
        public ICollection Values
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                ArrayList list = new ArrayList();
                IEnumerator enu = this.Keys.GetEnumerator();
                while (enu.MoveNext())
                {
                    object key = enu.Current;
                    // Each value is read through the indexer, which runs one query per key.
                    list.Add(this[key]);
                }
                return list;
            }
        }

        /// <summary>
        /// 实现接口：IDictionary
        /// Gets or sets the element with the specified key.
        /// </summary>
        public object this[object key]
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                lock (this)
                {
                    string md5 = Md5Helper.GetMd5String(key.ToString());
                    // A missing key and a stored null both give null; use Contains to tell them
                    // apart.
                    if (!m_Dict.ContainsKey(md5)) return null;
                    int index = m_Dict[md5];
                    byte[] value = null;
                    SQLiteCommand cmd = m_SQLiteConnection.CreateCommand();
                    cmd.CommandText = "SELECT value FROM dict WHERE code=:code";
                    cmd.Parameters.Add(":code", DbType.Int32).Value = index;
                    using (SQLiteDataReader reader = cmd.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            if (reader.GetValue(0) is DBNull)
                            {
                                return null;
                            }
                            else
                            {
                                value = (byte[])reader.GetValue(0);
                            }
                        }
                    }
                    return ObjectConverter.BytesToObject(value, Formatter);
                }
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                lock (this)
                {
                    string md5 = Md5Helper.GetMd5String(key.ToString());
                    // For a missing key this delegates to Add, which opens its own transaction
                    // when no long transaction is open. The lock is re-entrant, so this does not
                    // deadlock.
                    if (!m_Dict.ContainsKey(md5)) { Add(key, value); return; }
                    int index = m_Dict[md5];
                    SQLiteCommand cmd = m_SQLiteConnection.CreateCommand();
                    cmd.CommandText = "UPDATE dict SET  value=:value WHERE code=:code";
                    cmd.Parameters.Add(":value", DbType.Object).Value = ObjectConverter.ObjectToBytes(value, Formatter);
                    cmd.Parameters.Add(":code", DbType.Int32).Value = index;
                    int rtv = cmd.ExecuteNonQuery();
                    // Codes are unique, so anything other than one changed row means the index and
                    // the table disagree.
                    if (rtv != 1)
                    {
                        throw new ZendarelSQLiteException("指定值删除失败");
                    }
                }
            }
        }
        /// <summary>
        /// Get key and value by their index code
        /// </summary>
        /// <param name="code">Index code</param>
        /// <returns>A new instance of DictionaryEntry</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal DictionaryEntry GetEntry(int code)
        {
            lock (this)
            {
                byte[] key = null;
                byte[] value = null;
                SQLiteCommand cmd = m_SQLiteConnection.CreateCommand();
                cmd.CommandText = "SELECT key, value FROM dict WHERE code=:code";
                cmd.Parameters.Add(":code", DbType.Int32).Value = code;
                using (SQLiteDataReader reader = cmd.ExecuteReader())
                if (reader.Read())
                {
                    // The key column is always written by DoAdd. The value column may be NULL, so
                    // "as" yields null for it.
                    key = (byte[])reader.GetValue(0);
                    value = reader.GetValue(1) as byte[];
                }

                return new DictionaryEntry
                {
                    Key = ObjectConverter.BytesToObject(key, Formatter),
                    Value = value == null ? null : ObjectConverter.BytesToObject(value, Formatter),
                };
            }
        }

        /// <summary>
        /// 实现接口：IDictionary
        /// Copies the elements of the ICollection to an System.Array, starting at a particular System.Array index.
        /// </summary>
        /// <param name="array">The one-dimensional System.Array that is the destination of the elements copied from System.Collections.ICollection.</param>
        /// <param name="index">The index in array at which copying begins.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void CopyTo(System.Array array, int index)
        {
            // Entries are written as DictionaryEntry items; the array needs room for Count items
            // from index on.
            foreach (DictionaryEntry entry in this)
                array.SetValue(entry, index++);
        }

        /// <summary>
        /// 实现接口：IDictionary
        /// Gets the number of elements actually contained in the System.Collections.ICollection.
        /// </summary>
        public int Count
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // Taken from the in-memory index, without a database query.
                return m_Dict.Count;
            }
        }

        /// <summary>
        /// 实现接口：IDictionary
        /// Gets a value indicating whether access to the System.Collections.ICollection is synchronized (thread safe).
        /// </summary>
        public bool IsSynchronized
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return false;
            }
        }

        /// <summary>
        /// 实现接口：IDictionary
        /// Gets an object that can be used to synchronize access to the System.Collections.ICollection.
        /// </summary>
        public object SyncRoot
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // Every member locks on this, so callers locking SyncRoot are serialized with
                // them.
                return this;
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        IEnumerator IEnumerable.GetEnumerator()
        {
            return new SQLiteDictEnumerator(this);
        }


        /// <summary>
        /// save current transaction ,do a copy
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CreateShadowCopy()
        {
            // The snapshot is a copy, so later edits to m_Dict do not change it.
            m_Dict_Shadow = new Dictionary<string, int>(m_Dict);
            m_Shadow_Max = m_Max;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ReloadShadowCopy()
        {
            m_Dict = new Dictionary<string, int>(m_Dict_Shadow);
            m_Max = m_Shadow_Max;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RemoveShadowCopy()
        {
            m_Dict_Shadow = null;
            m_Shadow_Max = -1;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Flush()
        {
            lock (this)
            {
                if (m_Transaction != null)
                {
                    // Commit, then begin a fresh transaction, then snapshot the committed state so
                    // a later Rollback returns here. Without extraPerformance, Flush does nothing.
                    RemoveShadowCopy();
                    m_Transaction.Commit();
                    m_Transaction = m_SQLiteConnection.BeginTransaction();
                    // copy storage
                    CreateShadowCopy();
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Rollback()
        {
            lock (this)
            {
                if (m_Transaction != null)
                {
                    // Memory and database both return to the state at the last Flush or at
                    // opening. Without a long transaction this throws.
                    ReloadShadowCopy();
                    m_Transaction.Rollback();
                    m_Transaction = m_SQLiteConnection.BeginTransaction();
                    // copy storage
                    CreateShadowCopy();
                }
                else { throw new ZendarelSQLiteException("没有事务进行需要回滚"); }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Close()
        {
            lock (this)
            {
                // Flush commits and begins a new transaction, which is committed empty and
                // cleared. The connection therefore closes with nothing pending.
                Flush();
                if (m_Transaction != null)
                {
                    m_Transaction.Commit();
                    m_Transaction = null;
                }
                m_SQLiteConnection.Close();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int Insert(string key, object value)
        {
            // Returns the entry count after the add, not the code assigned to the new entry.
            Add(key.ToString(), value);
            return Count;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Optimize()
        {

        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool ContainsKey(object key)
        {
            return Contains(key);
        }

    }
}
