/*
 * Keeps a non-generic dictionary in one SQLite table. Each entry is a row with an integer code,
 * the MD5 string of the key's ToString(), and the key and value serialised to blobs. An in-memory
 * map from that MD5 string to the code is loaded at open and updated by every write, so Contains,
 * Count and key lookups use memory and only value reads query the database. Each public member
 * locks the instance. With extraPerformance, all writes share one open transaction that only Flush
 * or Close commits, and a snapshot of the map lets Rollback undo both sides; otherwise each write
 * commits in its own transaction.
 */
namespace Zendarel.Collections.SQLite
{
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

using Zendarel.Exceptions;
using Zendarel.Helpers;

    /// <remarks>
    /// 
    /// 键类型:object, 项类型:object
    /// 
    /// IDictionary 是一个非泛型接口，表示一个非泛型的键/值对集合
    /// 
    /// 数据库操作用事务,批量方式提交,使数据库操作速度加快.
    /// Flush方法调用才提交事务.
    /// </remarks>
    public class SQLiteDict
        : IDictionary, IBHS
    {
        /// <summary>
        /// The one connection, opened by the constructor and closed by Close.
        /// </summary>
        private SQLiteConnection m_Connection = null;
        /// <summary>
        /// The long-lived transaction, set only in extraPerformance mode. Every write checks
        /// whether it is null to decide whether to open its own transaction.
        /// </summary>
        private SQLiteTransaction m_DataRequest = null;

        /// <summary>
        /// Index from the MD5 string of key.ToString() to the row's code column.
        /// </summary>
        internal IDictionary<string, int> m_Dict = null;
        /// <summary>
        /// Copies of the index and of the next code, taken after each commit or rollback, so that
        /// Rollback can return memory to the last committed state.
        /// </summary>
        internal IDictionary<string, int> m_Dict_Shadow = null;

        /// <summary>
        /// Next code to assign on insert. LoadKeys sets it to the largest stored code plus one:
        /// codes 3 and 7 give 8, and an empty table gives 1.
        /// </summary>
        private int m_PosNext = 0;
        private int m_PosNext_Shadow = 0;


        //序列化器
        private IFormatter m_Formatter = null;

        /// <summary>
        /// Serialiser passed to ObjectConverter when keys and values are written as blobs and when
        /// GetEntry reads them back.
        /// </summary>
        public IFormatter Formatter
        {
            get
            {
                return m_Formatter;
            }
            set
            {
                m_Formatter = value;
            }
        }

        //工厂
        public static SQLiteDict Create(string fileName)
        {
            return SQLiteDict.Create(fileName, false);
        }

        public static SQLiteDict Create(string fileName, bool overWrite)
        {
            return SQLiteDict.Create(fileName, overWrite, false);
        }

        /// <summary>
        /// Refuses an existing file unless overWrite is set. It then makes a new database file,
        /// creates the sqlitedict table on a separate short-lived connection and commits it before
        /// opening the dictionary on that file.
        /// </summary>
        public static SQLiteDict Create(string fileName, bool overWrite, bool extraPerformance)       
        {
            if (System.IO.File.Exists(fileName) && !overWrite)
            {
                throw new Zendarel.Exceptions.ZendarelSQLiteException("文件已经存在, 请设置自动覆盖.");
            }

            SQLiteConnection.CreateFile(fileName);
            string conectionString = string.Format("Data Source={0};Version=3;New=True;Compress=True;", fileName);
            using (SQLiteConnection con = new SQLiteConnection(conectionString))
            {
                con.Open();
                using (SQLiteTransaction tran = con.BeginTransaction())
                {
                    SQLiteCommand cmd = con.CreateCommand();
                    cmd.CommandText = @"create table sqlitedict (code int, 
                                                                    key text,  
                                                                    keyvalue blob,
                                                                    value blob);";
                    cmd.ExecuteNonQuery();

                    tran.Commit();
                }
                con.Close();
            }
            return new SQLiteDict(fileName, extraPerformance);
        }

        public static SQLiteDict Open(string fileName)
        {
            return SQLiteDict.Open(fileName, false);
        }

        public static SQLiteDict Open(string fileName, bool extraPerformance)
        {
            return new SQLiteDict(fileName, extraPerformance);
        }

        /// <summary>
        /// Opens the file if it exists, so its contents are kept, and otherwise creates it.
        /// </summary>
        public static SQLiteDict OpenOrCreate(string fileName, bool overWrite, bool extraPerformance)
        {
            if (File.Exists(fileName))
            {
                return SQLiteDict.Open(fileName, extraPerformance);
            }
            else
            {
                return SQLiteDict.Create(fileName, overWrite, extraPerformance);
            }
        }

        public static SQLiteDict OpenOrCreate(string fileName, bool overWrite)
        {
            return SQLiteDict.OpenOrCreate(fileName, overWrite, false);
        }

        public static SQLiteDict OpenOrCreate(string fileName)
        {
            return SQLiteDict.OpenOrCreate(fileName, false);
        }


        //创建
        private SQLiteDict()
        {
            m_Formatter = new BinaryFormatter();
        }

        public SQLiteDict(string fileName)
            : this(fileName, false)
        {
        }

        /// <summary>
        /// Opens the connection and loads the key index. With extraPerformance, the long
        /// transaction begins first, the keys are read inside it and a snapshot is saved for
        /// Rollback; otherwise the keys are read in a transaction that is committed at once.
        /// </summary>
        public SQLiteDict(string fileName, bool extraPerformance)
            : this()
        {
            lock (this)
            {
                string conectionString = string.Format("Data Source={0};Version=3;", fileName);
                m_Connection = new SQLiteConnection(conectionString);
                m_Connection.Open();

                if (extraPerformance)
                {
                    //非事务模式下会禁止写入, 因为没有commit
                    m_DataRequest = m_Connection.BeginTransaction();
                }

                if (m_DataRequest != null)
                {
                    LoadKeys();
                    SaveShadow();
                }
                else
                {
                    using (SQLiteTransaction tran = m_Connection.BeginTransaction())
                    {
                        LoadKeys();
                        tran.Commit();
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds m_Dict from every row and leaves m_PosNext one past the largest code seen. A
        /// repeated key column would make Dictionary.Add throw.
        /// </summary>
        private void LoadKeys()
        {
            m_Dict = new Dictionary<string, int>();
            SQLiteCommand cmd = m_Connection.CreateCommand();
            cmd.CommandText = "select code,key from sqlitedict";
            SQLiteDataReader reader = cmd.ExecuteReader();
            while (reader.Read())
            {
                int code = reader.GetInt32(0);
                string key = reader.GetString(1);
                if (m_PosNext < code)
                {
                    m_PosNext = code;
                }
                m_Dict.Add(key, code);
            }
            reader.Close();
            m_PosNext++;
        }

        #region IDictionary 成员

        /// <summary>
        /// Either runs inside the long transaction, which stays uncommitted until Flush, or wraps
        /// the insert in its own transaction committed at once. Clear and Remove follow the same
        /// pattern.
        /// </summary>
        public void Add(object key, object value)
        {
            lock (this)
            {
                if (m_DataRequest != null)
                {
                    AddInternal(key, value);
                }
                else
                {
                    using (SQLiteTransaction tran = m_Connection.BeginTransaction())
                    {
                        AddInternal(key, value);
                        tran.Commit();
                    }
                }
            }
        }

        private void AddInternal(object key, object value)
        {
            // Keys are identified by the MD5 of their string form, so two keys with equal
            // ToString() results count as the same key.
            string keymd5 = Zendarel.Helpers.Md5Helper.GetMd5String(key.ToString());
            // Dictionary.Add throws on an existing key before any SQL runs, so adding a duplicate
            // leaves the table unchanged.
            m_Dict.Add(keymd5, m_PosNext);

            SQLiteCommand cmd = m_Connection.CreateCommand();
            cmd.CommandText = @"insert into sqlitedict(code,key,keyvalue,value) 
                                    values(:code, :keymd5, :keyvalue, :value)";
            cmd.Parameters.Add(@"code", DbType.Int32).Value = m_PosNext;
            cmd.Parameters.Add(@"keymd5", DbType.String).Value = keymd5;
            cmd.Parameters.Add(@"keyvalue", DbType.Object).Value = Zendarel.Helpers.ObjectConverter.ObjectToBytes(key, m_Formatter);
            // A null value is stored as a null column, which the indexer getter and GetEntry turn
            // back into null.
            if (value != null)
            {
                cmd.Parameters.Add(@"value", DbType.Object).Value = Zendarel.Helpers.ObjectConverter.ObjectToBytes(value, m_Formatter);
            }
            else
            {
                cmd.Parameters.Add(@"value", DbType.Object).Value = null;
            }
            cmd.ExecuteNonQuery();

            // Codes are handed out in rising order. Remove does not free a code for reuse; only
            // Clear resets the numbering.
            m_PosNext++;
        }

        public void Clear()
        {
            lock (this)
            {
                if (m_DataRequest != null)
                {
                    ClearInternal();
                }
                else
                {
                    using (SQLiteTransaction tran = m_Connection.BeginTransaction())
                    {
                        ClearInternal();
                        tran.Commit();
                    }
                }
            }
        }

        /// <summary>
        /// Empties both the index and the table. Numbering then restarts at 0, not at the 1 that
        /// LoadKeys gives an empty table.
        /// </summary>
        private void ClearInternal()
        {
            m_Dict.Clear();
            m_PosNext = 0;
            SQLiteCommand cmd = m_Connection.CreateCommand();
            cmd.CommandText = "delete from sqlitedict";
            cmd.ExecuteNonQuery();
        }

        public bool Contains(object key)
        {
            lock (this)
            {
                // Answers from the in-memory index alone, without a query.
                string keymd5 = Zendarel.Helpers.Md5Helper.GetMd5String(key.ToString());
                return m_Dict.ContainsKey(keymd5);
            }
        }

        public IDictionaryEnumerator GetEnumerator()
        {
            return new SQLiteDictEnumerator(this);
        }

        public bool IsFixedSize
        {
            get
            {
                return false;
            }
        }

        public bool IsReadOnly
        {
            get
            {
                return false;
            }
        }

        public ICollection Keys
        {
            get
            {
                // Collects the key of each entry the enumerator yields into a new ArrayList, so
                // the result is a snapshot that later writes do not change.
                ArrayList keys = new ArrayList();
                IDictionaryEnumerator e = this.GetEnumerator();
                while (e.MoveNext())
                {
                    keys.Add(e.Key);
                }
                return keys;
            }
        }

        public void Remove(object key)
        {
            lock (this)
            {
                if (m_DataRequest != null)
                {
                    RemoveInternal(key);
                }
                else
                {
                    using (SQLiteTransaction tran = m_Connection.BeginTransaction())
                    {
                        RemoveInternal(key);
                        tran.Commit();
                    }
                }
            }
        }

        /// <summary>
        /// A key missing from the index is ignored. Otherwise both its index entry and its row,
        /// found by code, are removed.
        /// </summary>
        private void RemoveInternal(object key)
        {
            string keymd5 = Zendarel.Helpers.Md5Helper.GetMd5String(key.ToString());
            int index;
            if (!m_Dict.TryGetValue(keymd5, out index))
            {
                return;
            }
            m_Dict.Remove(keymd5);

            SQLiteCommand cmd = m_Connection.CreateCommand();
            cmd.CommandText = "delete from sqlitedict where code=:code";
            cmd.Parameters.Add(@"code", DbType.Int32).Value = index;
            cmd.ExecuteNonQuery();
        }

        public ICollection Values
        {
            get
            {
                ArrayList values = new ArrayList();
                // Each value is read with its own query through the indexer, one for each key that
                // Keys returns.
                foreach (object key in this.Keys)
                {
                    values.Add(this[key]);
                }
                return values;
            }
        }

        public object this[object key]
        {
            get
            {
                lock (this)
                {
                    string keymd5 = Zendarel.Helpers.Md5Helper.GetMd5String(key.ToString());
                    // The Dictionary indexer throws KeyNotFoundException for a key that was never
                    // added.
                    int index = m_Dict[keymd5];
                    byte[] databytes = null;
                    SQLiteCommand cmd = m_Connection.CreateCommand();
                    cmd.CommandText = "select value from sqlitedict where code=:code";
                    cmd.Parameters.Add(@"code", DbType.Int32).Value = index;
                    SQLiteDataReader reader = cmd.ExecuteReader();
                    if (reader.Read())
                    {
                        // A null column means the stored value was null.
                        if (reader.GetValue(0) is DBNull)
                        {
                            return null;
                        }
                        databytes = (byte[])reader.GetValue(0);
                    }
                    return Zendarel.Helpers.ObjectConverter.BytesToObject(databytes);
                }
            }
            set
            {
                lock (this)
                {
                    string keymd5 = Zendarel.Helpers.Md5Helper.GetMd5String(key.ToString());
                    if (!m_Dict.ContainsKey(keymd5))
                    {
                        // Add takes the same lock again, which works because Monitor locks are
                        // reentrant on the same thread.
                        this.Add(key, value);
                        return;
                    }
                    int index = m_Dict[keymd5];

                    SQLiteCommand cmd = m_Connection.CreateCommand();
                    cmd.CommandText = "update sqlitedict set value = :value where code = :code";
                    cmd.Parameters.Add(@"value", DbType.Object).Value = Zendarel.Helpers.ObjectConverter.ObjectToBytes(value, m_Formatter);
                    cmd.Parameters.Add(@"code", DbType.Int32).Value = index;
                    int ret = cmd.ExecuteNonQuery();
                    // Codes are unique per row, so anything other than exactly one updated row is
                    // treated as an error.
                    if (!(ret == 1))
                    {
                        throw new Zendarel.Exceptions.ZendarelSQLiteException("未期望的返回结果");
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds one entry from its row by code, deserialising both blobs with the current
        /// Formatter. The as byte[] cast turns a null value column into a null Value.
        /// </summary>
        internal DictionaryEntry GetEntry(int code)
        {
            lock (this)
            {
                byte[] keydata = null;
                byte[] valuedata = null;
                SQLiteCommand cmd = m_Connection.CreateCommand();
                cmd.CommandText = "select keyvalue, value from sqlitedict where code=:code";
                cmd.Parameters.Add(@"code", DbType.Int32).Value = code;
                SQLiteDataReader reader = cmd.ExecuteReader();
                if (reader.Read())
                {
                    keydata = (byte[])reader.GetValue(0);
                    valuedata = reader.GetValue(1) as byte[];
                }
                return new DictionaryEntry()
                {
                    Key = Zendarel.Helpers.ObjectConverter.BytesToObject(keydata, m_Formatter),
                    Value = valuedata == null ? null : Zendarel.Helpers.ObjectConverter.BytesToObject(valuedata, m_Formatter)
                };
            }
        }

        #endregion

        #region ICollection 成员

        /// <summary>
        /// Writes each entry as a DictionaryEntry into consecutive slots from index on: index 2
        /// with three entries fills slots 2, 3 and 4.
        /// </summary>
        public void CopyTo(Array array, int index)
        {
            int i = 0;
            IDictionaryEnumerator e = this.GetEnumerator();
            while (e.MoveNext())
            {
                array.SetValue(e.Entry, index + i);
                i++;
            }
        }

        public int Count
        {
            get
            {
                // Taken from the in-memory index, so no query runs.
                return m_Dict.Count;
            }
        }

        public bool IsSynchronized
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the object every member locks on, so locking SyncRoot from outside shuts those
        /// members out.
        /// </summary>
        public object SyncRoot
        {
            get
            {
                return this;
            }
        }

        #endregion

        #region IEnumerable 成员

        IEnumerator IEnumerable.GetEnumerator()
        {
            return new SQLiteDictEnumerator(this);
        }

        #endregion

        private void SaveShadow()
        {
            // Copies the index so that later writes to m_Dict leave the snapshot unchanged.
            m_Dict_Shadow = new Dictionary<string, int>(this.m_Dict);
            this.m_PosNext_Shadow = this.m_PosNext;
        }

        private void RestoreShadow()
        {
            m_Dict = new Dictionary<string, int>(m_Dict_Shadow);
            this.m_PosNext = this.m_PosNext_Shadow;
        }

        private void DropShadow()
        {
            m_Dict_Shadow = null;
            // -1 marks that no snapshot is held.
            this.m_PosNext_Shadow = -1;
        }

        /// <summary>
        /// Commits pending writes, starts a new long transaction and snapshots the committed state.
        /// Without extraPerformance every write is already committed, and this does nothing.
        /// </summary>
        public void Flush()
        {
            lock (this)
            {
                if (m_DataRequest != null)
                {
                    #region 脏代码
                    this.DropShadow();
                    m_DataRequest.Commit(); //顺利提交完成.
                    m_DataRequest = m_Connection.BeginTransaction();
                    this.SaveShadow();
                    #endregion
                }
            }
        }

        /// <summary>
        /// Returns the in-memory index to the last snapshot, discards database writes made since
        /// then, and starts a fresh transaction and snapshot. This works only in extraPerformance
        /// mode and throws otherwise.
        /// </summary>
        public void Rollback()
        {
            lock (this)
            {
                if (m_DataRequest != null)
                {
                    #region 脏代码
                    this.RestoreShadow();
                    m_DataRequest.Rollback();
                    m_DataRequest = m_Connection.BeginTransaction();
                    this.SaveShadow();
                    #endregion
                }
                else
                {
                    throw new Zendarel.Exceptions.ZendarelSQLiteException("非事务模式不能Rollback");
                }
            }
        }

        /// <summary>
        /// Flush leaves a new, empty transaction open. Close commits and clears it before closing
        /// the connection.
        /// </summary>
        public void Close()
        {
            lock (this)
            {
                this.Flush();
                if (m_DataRequest != null)
                {
                    m_DataRequest.Commit();
                    m_DataRequest = null;
                }
                m_Connection.Close();
            }
        }

        /// <summary>
        /// Returns Count after the add, which is the number of entries including the new one.
        /// </summary>
        public int Insert(string key, object value)
        {
            this.Add(key.ToString(), value);
            return this.Count;
        }

        public void Optimize()
        {

        }

        #region IDictionary 成员


        /// <summary>
        /// Uses the same MD5-of-string test as Contains.
        /// </summary>
        public bool ContainsKey(object key)
        {
            return this.Contains(key);
        }

        #endregion
    }
}
