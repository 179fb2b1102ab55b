/*
 * Keeps a list of serialized objects in an SQLite file, while memory holds only their order as a
 * list of integer row keys. Each element's bytes live in the Value table under a key, and each
 * add, insert or removal is appended to the ValueLog table. Opening the file replays the compacted
 * snapshot plus those log rows to rebuild the order. Flush compacts the log into a fresh snapshot
 * and deletes value rows that are no longer referenced. With extraPerformance, one transaction
 * stays open across calls: Flush commits it, and Rollback restores an in-memory backup taken at
 * the last commit. Otherwise every change runs in its own short transaction.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Data;
using System.Data.SQLite;
using Zendarel.Helpers;
using Zendarel.Exceptions;

namespace Zendarel.Collections.SQLite
{
    public class SQLiteList : IList, IBigList, IEnumerable, ICollection
    {
        /// <summary>
        /// Opened by the constructor and kept open until Close; every command in this class runs on
        /// it.
        /// </summary>
        private SQLiteConnection Connection;
        /// <summary>
        /// Non-null only in extraPerformance mode. Every write then joins it, and Flush or Rollback
        /// ends it and opens the next one.
        /// </summary>
        private SQLiteTransaction Transaction;
        /// <summary>
        /// Holds the ToId keys in list order. A position here is the public index, and Count reads
        /// it without touching the database.
        /// </summary>
        private IList List;
        /// <summary>
        /// Copy of List taken by MakeBackList at each commit point. Rollback copies it back, and
        /// ClearBackupList sets it to null.
        /// </summary>
        private IList ListBackup;
        /// <summary>
        /// Last key handed out to a value row. AddAction and InsertAction pre-increment it, so the
        /// first element of a new file gets key 1.
        /// </summary>
        private int MaxId;
        /// <summary>
        /// Id of the last positive log row; the next change takes the following Id. FlushAction
        /// resets it to 0 because the log is emptied.
        /// </summary>
        private int MaxLogId;
        private int MaxIdBackup;
        private int MaxLogIdBackup;
        /// <summary>
        /// Set by every logged change and by Clear. FlushAction does nothing while it is false.
        /// </summary>
        private bool IsLogDone;

        /// <summary>
        /// When set, every write stores its result in the Md5 column, and Find and Remove use it to
        /// locate a row without deserializing. When null, the column gets an empty string.
        /// </summary>
        public Md5GeneratorHandler Md5Generator;
        private IFormatter _Formatter;
        /// <summary>
        /// Serializes on every write and deserializes in the indexer. Replacing it after data is
        /// stored means existing blobs are read with the new formatter.
        /// </summary>
        public IFormatter Formatter
        {
            get { return _Formatter; }
            set { _Formatter = value; }
        }

        /// <summary>
        /// Reports whether an index named IsUniqued exists. Setting true creates a unique index on
        /// Md5, and false drops it. With the index in place, SQLite resolves an Md5 clash in the
        /// INSERT OR REPLACE writes below by deleting the existing row that holds that Md5.
        /// </summary>
        public bool IsUniqued
        {
            get
            {
                SQLiteCommand Command = new SQLiteCommand(Connection);
                Command.CommandText = "SELECT Name FROM [sqlite_master] WHERE Type='index' AND Name='IsUniqued';";
                return Command.ExecuteReader().Read();
            }
            set
            {
                // Reads the current state first, so the create or drop runs only on an actual
                // change.
                bool _IsUniqued = IsUniqued;
                SQLiteCommand Command = new SQLiteCommand(Connection);
                if (value)
                {
                    if (!_IsUniqued)
                    {
                        Command.CommandText = "CREATE UNIQUE INDEX IF NOT EXISTS IsUniqued ON Value (Md5);";
                        Command.ExecuteNonQuery();
                    }
                }
                else if (_IsUniqued)
                {
                    Command.CommandText = "DROP INDEX IF EXISTS IsUniqued;";
                    Command.ExecuteNonQuery();
                }
            }
        }

        public static SQLiteList Create(string fileName)
        {
            return Create(fileName, false);
        }
        public static SQLiteList Create(string fileName, bool overWrite)
        {
            return Create(fileName, overWrite, false);
        }
        /// <summary>
        /// Throws when the file exists and overWrite is false. Otherwise CreateFile makes an empty
        /// database file, replacing any existing one, and the tables and Pos index are built in one
        /// transaction. The list is then opened through the constructor on a new connection.
        /// </summary>
        public static SQLiteList Create(string fileName, bool overWrite, bool extraPerformance)
        {
            if (File.Exists(fileName) && !overWrite)
                throw new ZendarelSQLiteException("文件已存在，需要修改创建参数overWrite为true来覆盖此文件。");

            SQLiteConnection.CreateFile(fileName);
            string ConnectionString = string.Format("Data Source={0}", fileName);
            using (SQLiteConnection Connection = new SQLiteConnection(ConnectionString))
            {
                Connection.Open();
                using (SQLiteTransaction Transaction = Connection.BeginTransaction())
                {
                    SQLiteCommand Command = Connection.CreateCommand();
                    // ValueLog holds both the snapshot rows, which FlushAction gives negative Ids,
                    // and the change log, which uses positive Ids. The Pos index serves GetList's
                    // ORDER BY Pos.
                    Command.CommandText = "CREATE TABLE ValueLog (Id INTEGER PRIMARY KEY, ToId INT NOT NULL, Action TINYINT NOT NULL, Pos INTEGER NOT NULL, CONSTRAINT Key UNIQUE (Id));";
                    Command.ExecuteNonQuery();
                    Command.CommandText = "CREATE INDEX Sort ON ValueLog (Pos);";
                    Command.ExecuteNonQuery();
                    Command.CommandText = "CREATE TABLE Value (ToId INTEGER PRIMARY KEY NOT NULL, Value BLOB NOT NULL, Md5 TEXT NOT NULL);";
                    Command.ExecuteNonQuery();
                    // Receives MaxId at each compaction.
                    Command.CommandText = "CREATE TABLE Info (MaxId INTEGER PRIMARY KEY NOT NULL);";
                    Command.ExecuteNonQuery();
                    Transaction.Commit();
                }

                Connection.Close();
            }
            return new SQLiteList(fileName, extraPerformance);
        }
        public static SQLiteList Open(string fileName)
        {
            return Open(fileName, false);
        }
        public static SQLiteList Open(string fileName, bool extraPerformance)
        {
            return new SQLiteList(fileName, extraPerformance);
        }
        /// <summary>
        /// overWrite only reaches Create, which runs only when the file is absent.
        /// </summary>
        public static SQLiteList OpenOrCreate(string fileName, bool overWrite, bool extraPerformance)
        {
            if (File.Exists(fileName))
                return Open(fileName, extraPerformance);
            else
                return Create(fileName, overWrite, extraPerformance);
        }
        public static SQLiteList OpenOrCreate(string fileName, bool overWrite)
        {
            return OpenOrCreate(fileName, overWrite, false);
        }
        public static SQLiteList OpenOrCreate(string fileName)
        {
            return OpenOrCreate(fileName, false);
        }

        /// <summary>
        /// Defaults shared by every public constructor: BinaryFormatter serialization, no
        /// Md5Generator and no pending log.
        /// </summary>
        private SQLiteList()
        {
            IsLogDone = false;
            Md5Generator = null;
            Formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
        }
        public SQLiteList(string fileName) : this(fileName, false) { }
        /// <summary>
        /// With extraPerformance, the transaction begun here stays open and the loaded state
        /// becomes the first rollback point. Without it, the load runs in a transaction committed
        /// at once.
        /// </summary>
        public SQLiteList(string fileName, bool extraPerformance) : this()
        {
            lock (this)
            {
                // Open the database.
                var ConnectionString = string.Format("Data Source={0}", fileName);
                Connection = new SQLiteConnection(ConnectionString);
                Connection.Open();

                // Start first transaction.
                if (extraPerformance)
                    Transaction = Connection.BeginTransaction();

                if (Transaction != null)
                {
                    GetList();
                    MakeBackList();
                }
                else
                    using (SQLiteTransaction Transaction = Connection.BeginTransaction())
                    {
                        GetList();
                        Transaction.Commit();
                    }
            }
        }

        /// <summary>
        /// Rebuilds List by reading the snapshot, then replaying the change log on top of it.
        /// </summary>
        private void GetList()
        {
            List = new List<int>();
            // Fill int list.
            SQLiteCommand Command = new SQLiteCommand(Connection);
            // FlushAction writes both Id and Pos as Index - Count, so sorting by Pos restores the
            // order; a list of three is stored at -3, -2, -1.
            Command.CommandText = "SELECT ToId FROM ValueLog WHERE Id < 0 ORDER BY Pos;";
            SQLiteDataReader Reader = Command.ExecuteReader();
            while (Reader.Read())
                List.Add(Reader.GetInt32(0));
            Reader.Close();
            // Cache max id.
            Command.CommandText = "SELECT Max(ToId) FROM ValueLog;";
            Reader = Command.ExecuteReader();
            if (Reader.Read() && !Reader.IsDBNull(0))
                MaxId = Reader.GetInt32(0);
            else
                MaxId = MaxLogId = 0;
            Reader.Close();

            // Replays changes in the order they were written. Example: snapshot [5,7], then Insert
            // of key 8 at Pos 0, then Delete at Pos 1, gives [8,5,7] and then [8,7].
            Command.CommandText = "SELECT Id, ToId, Action, Pos FROM ValueLog WHERE Id > 0 ORDER BY Id;";
            Reader = Command.ExecuteReader();
            while (Reader.Read())
            {
                // Any log row means unflushed changes, so the next Flush compacts.
                IsLogDone = true;
                LogAction Action = (LogAction)Reader.GetInt32(2);
                MaxLogId = Reader.GetInt32(0);
                switch (Action)
                {
                    case LogAction.Add:
                        MaxId++;
                        List.Add(Reader.GetInt32(1));
                        break;
                    case LogAction.Insert:
                        MaxId++;
                        List.Insert(Reader.GetInt32(3), Reader.GetInt32(1));
                        break;
                    case LogAction.Delete:
                        List.RemoveAt(Reader.GetInt32(3));
                        break;
                }
            }
            Reader.Close();
        }

        private void MakeBackList()
        {
            // A separate copy, so later changes to List leave the rollback point untouched.
            ListBackup = new List<int>(List as IList<int>);
            MaxIdBackup = MaxId;
            MaxLogIdBackup = MaxLogId;
        }

        private void RestoreList()
        {
            // Copies again, so the same backup can be restored more than once.
            List = new List<int>(ListBackup as IList<int>);
            MaxId = MaxIdBackup;
            MaxLogId = MaxLogIdBackup;
        }

        private void ClearBackupList()
        {
            ListBackup = null;
            MaxIdBackup = MaxLogIdBackup = -1;
        }

        /// <summary>
        /// In extraPerformance mode, this compacts, commits all work since the last commit point,
        /// opens a new transaction and records a new rollback point. Otherwise it compacts inside
        /// its own transaction.
        /// </summary>
        public void Flush()
        {
            lock (this)
            {
                if (Transaction != null)
                {
                    FlushAction();
                    ClearBackupList();
                    Transaction.Commit();
                    Transaction = Connection.BeginTransaction();
                    MakeBackList();
                }
                else
                    using (SQLiteTransaction Transaction = Connection.BeginTransaction())
                    {
                        FlushAction();
                        Transaction.Commit();
                    }
            }
        }

        /// <summary>
        /// Replaces the log with a snapshot of List and deletes orphaned value rows. It is skipped
        /// when nothing was logged since the last compaction.
        /// </summary>
        private void FlushAction()
        {
            if (IsLogDone)
            {
                SQLiteCommand Command = new SQLiteCommand(Connection);
                Command.CommandText = "DROP TABLE ValueLog;";
                Command.ExecuteNonQuery();
                Command.CommandText = "CREATE TABLE ValueLog (Id INTEGER PRIMARY KEY, ToId INT NOT NULL, Action TINYINT NOT NULL, Pos INTEGER NOT NULL, CONSTRAINT Key UNIQUE (Id));";
                Command.ExecuteNonQuery();
                // Marks each live value row by negating its key, and writes one snapshot row per
                // element.
                for (int Index = 0; Index < List.Count; Index++)
                {
                    Command.CommandText = "UPDATE Value SET ToId = -@ToId WHERE ToId = @ToId;";
                    Command.Parameters.Add("@ToId", DbType.Int32).Value = List[Index];
                    Command.ExecuteNonQuery();
                    SQLiteCommand Order = new SQLiteCommand(Connection);
                    Order.CommandText = "INSERT INTO ValueLog (Id, ToId, Action, Pos) VALUES (@Id, @ToId, @Action, @Pos);";
                    Order.Parameters.Add("@Id", DbType.Int32).Value = Index - List.Count;
                    Order.Parameters.Add("@ToId", DbType.Int32).Value = List[Index];
                    Order.Parameters.Add("@Action", DbType.Int32).Value = LogAction.Add;
                    Order.Parameters.Add("@Pos", DbType.Int32).Value = Index - List.Count;
                    Order.ExecuteNonQuery();
                }
                // Flips every sign: marked rows become positive again and unreferenced rows become
                // negative. Example: List [5,7] with rows 5, 6 and 7 becomes -5, 6, -7 after
                // marking, then 5, -6, 7, so row 6 is deleted below.
                Command.CommandText = "UPDATE Value Set ToId = -ToId;";
                Command.ExecuteNonQuery();
                Command.CommandText = "INSERT OR REPLACE INTO Info (MaxId) VALUES (@MaxId);";
                Command.Parameters.Add("@MaxId", DbType.Int32).Value = MaxId;
                Command.ExecuteNonQuery();
                Command.CommandText = "DELETE FROM Value WHERE ToId < 0;";
                Command.ExecuteNonQuery();
                // The log is now empty, so positive log Ids restart at 1.
                MaxLogId = 0;
                IsLogDone = false;
            }
        }

        /// <summary>
        /// Works only with the long transaction. In-memory state goes back to the last commit point
        /// to match the database rollback, then a new transaction and rollback point begin. Without
        /// a transaction, it throws.
        /// </summary>
        public void Rollback()
        {
            lock (this)
            {
                if (Transaction != null)
                {
                    RestoreList();
                    Transaction.Rollback();
                    Transaction = Connection.BeginTransaction();
                    MakeBackList();
                }
                else
                    throw new ZendarelSQLiteException("未开始事务，无法回滚。需要创建时指定extraPerformance为true来开始事务。");
            }
        }

        /// <summary>
        /// Flush reopens a transaction in extraPerformance mode, so that fresh transaction is
        /// committed and cleared before the connection closes.
        /// </summary>
        public void Close()
        {
            lock (this)
            {
                Flush();
                if (Transaction != null)
                {
                    Transaction.Commit();
                    Transaction = null;
                }
                Connection.Close();
            }
        }

        /// <summary>
        /// Returns the new element's position, which is the last index. Without the long
        /// transaction, the change commits on its own.
        /// </summary>
        public int Add(object value)
        {
            lock (this)
                if (Transaction != null)
                    return AddAction(value);
                else
                    using (SQLiteTransaction Transaction = Connection.BeginTransaction())
                    {
                        int Index = AddAction(value);
                        Transaction.Commit();
                        return Index;
                    }
        }

        /// <summary>
        /// Serializes before touching the counters, so a formatter failure leaves the counters and
        /// tables unchanged. Pos is written as -1 because replay of an Add appends and ignores it.
        /// </summary>
        private int AddAction(object value)
        {
            IsLogDone = true;
            byte[] bytes = ObjectConverter.ObjectToBytes(value, Formatter);
            int ToId = ++MaxId;
            int NextId = ++MaxLogId;

            SQLiteCommand Command = new SQLiteCommand(Connection);
            Command.CommandText = "INSERT INTO ValueLog (Id, ToId, Action, Pos) VALUES (@Id, @ToId, @Action, @Pos);";
            Command.Parameters.Add("@Id", DbType.Int32).Value = NextId;
            Command.Parameters.Add("@ToId", DbType.Int32).Value = ToId;
            Command.Parameters.Add("@Action", DbType.Int32).Value = LogAction.Add;
            Command.Parameters.Add("@Pos", DbType.Int32).Value = -1;
            int Done = Command.ExecuteNonQuery();
            // This assert is never false.
            if (Done == 1)
            {
                // Stores the bytes under the new key; OR REPLACE overwrites any row already left
                // under that key.
                Command.CommandText = "INSERT OR REPLACE INTO Value (ToId, Value, Md5) VALUES (@ToId, @Value, @Md5);";
                Command.Parameters.Add("@ToId", DbType.Int32).Value = ToId;
                Command.Parameters.Add("@Value", DbType.Object).Value = bytes;
                Command.Parameters.Add("@Md5", DbType.String).Value = Md5Generator != null ? Md5Generator(value) : string.Empty;
                Done = Command.ExecuteNonQuery();

                // List changes only after both rows are written, so an exception from SQLite
                // leaves the in-memory order as it was.
                int Index = List.Add(ToId);
                return Index;
            }
            else
                throw new ZendarelSQLiteException("Log暂存失败（并不应该出现的情况）。");
        }

        public void Clear()
        {
            lock (this)
            {
                if (Transaction != null)
                    ClearAction();
                else
                    using (SQLiteTransaction Transaction = Connection.BeginTransaction())
                    {
                        ClearAction();
                        Transaction.Commit();
                    }
            }
        }

        /// <summary>
        /// Empties all three tables and resets both counters, so keys restart at 1. IsLogDone is
        /// set, so the next Flush writes an empty snapshot and records MaxId 0.
        /// </summary>
        private void ClearAction()
        {
            IsLogDone = true;
            SQLiteCommand Command = new SQLiteCommand(Connection);
            Command.CommandText = "DELETE FROM ValueLog;";
            Command.ExecuteNonQuery();
            Command.CommandText = "DELETE FROM Value;";
            Command.ExecuteNonQuery();
            Command.CommandText = "DELETE FROM Info;";
            Command.ExecuteNonQuery();
            Command.CommandText = "REINDEX;";
            Command.ExecuteNonQuery();
            List.Clear();
            MaxId = MaxLogId = 0;
        }

        public bool Contains(object value)
        {
            lock (this)
                return IndexOf(value) >= 0;
        }

        /// <summary>
        /// Linear scan: each element is read and deserialized through the indexer, one query per
        /// element, and compared with the stored object's Equals. Returns -1 when nothing matches.
        /// </summary>
        public int IndexOf(object value)
        {
            lock (this)
            {
                for (int i = 0; i < Count; i ++)
                    if (this[i].Equals(value))
                        return i;
                return -1;
            }
        }

        public void Insert(int index, object value)
        {
            lock (this)
                if (Transaction != null)
                    InsertAction(index, value);
                else
                    using (SQLiteTransaction Transaction = Connection.BeginTransaction())
                    {
                        InsertAction(index, value);
                        Transaction.Commit();
                    }
        }

        private void InsertAction(int index, object value)
        {
            IsLogDone = true;
            byte[] bytes = ObjectConverter.ObjectToBytes(value, Formatter);
            int NextId = ++MaxLogId;
            int ToId = ++MaxId;

            SQLiteCommand Command = new SQLiteCommand(Connection);
            Command.CommandText = "INSERT INTO ValueLog (Id, ToId, Action, Pos) VALUES (@Id, @ToId, @Action, @Pos);";
            Command.Parameters.Add("@Id", DbType.Int32).Value = NextId;
            Command.Parameters.Add("@ToId", DbType.Int32).Value = ToId;
            Command.Parameters.Add("@Action", DbType.Int32).Value = LogAction.Insert;
            Command.Parameters.Add("@Pos", DbType.Int32).Value = index;
            int Done = Command.ExecuteNonQuery();
            // This assert is never false.
            if (Done == 1)
            {
                Command.CommandText = "INSERT OR REPLACE INTO Value (ToId, Value, Md5) VALUES (@ToId, @Value, @Md5);";
                Command.Parameters.Add("@ToId", DbType.Int32).Value = ToId;
                Command.Parameters.Add("@Value", DbType.Object).Value = bytes;
                Command.Parameters.Add("@Md5", DbType.String).Value = Md5Generator != null ? Md5Generator(value) : string.Empty;
                Done = Command.ExecuteNonQuery();

                List.Insert(index, ToId);
            }
            else
                throw new ZendarelSQLiteException("Log暂存失败（并不应该出现的情况）。");
        }

        public bool IsFixedSize { get { return false; } }

        public bool IsReadOnly { get { return false; } }

        /// <summary>
        /// Tries the Md5 lookup first when a generator is set. It falls back to the scan when Find
        /// returns -1, for instance when the matching row's key is no longer in List. Only the
        /// first match is removed, and nothing happens when there is no match.
        /// </summary>
        public void Remove(object value)
        {
            lock (this)
            {
                int Index = -1;
                if (Md5Generator != null)
                    Index = Find(value);
                if (Index == -1)
                    Index = IndexOf(value);
                if (Index >= 0)
                    RemoveAt(Index);
            }
        }

        public void RemoveAt(int index)
        {
            lock (this)
                if (Transaction != null)
                    RemoveAtAction(index);
                else
                    using (SQLiteTransaction Transaction = Connection.BeginTransaction())
                    {
                        RemoveAtAction(index);
                        Transaction.Commit();
                    }
        }

        /// <summary>
        /// Only logs the deletion and drops the key from List; the value row stays until
        /// FlushAction deletes unreferenced rows. An out-of-range index throws at List[index],
        /// before anything is logged.
        /// </summary>
        private void RemoveAtAction(int index)
        {
            IsLogDone = true;
            int ToId = (int)List[index];
            int NextId = ++MaxLogId;

            SQLiteCommand Command = new SQLiteCommand(Connection);
            Command.CommandText = "INSERT INTO ValueLog (Id, ToId, Action, Pos) VALUES (@Id, @ToId, @Action, @Pos);";
            Command.Parameters.Add("@Id", DbType.Int32).Value = NextId;
            Command.Parameters.Add("@ToId", DbType.Int32).Value = ToId;
            Command.Parameters.Add("@Action", DbType.Int32).Value = LogAction.Delete;
            Command.Parameters.Add("@Pos", DbType.Int32).Value = index;
            int Done = Command.ExecuteNonQuery();
            // This assert is never false.
            if (Done == 1)
            {
                Command.CommandText = "UPDATE ValueLog SET Pos = Pos - 1 WHERE pos > @Pos;";
                Command.Parameters.Add("@Pos", DbType.Int32).Value = ToId;
                Done = Command.ExecuteNonQuery();

                List.RemoveAt(index);
            }
            else
                throw new ZendarelSQLiteException("Log暂存失败（并不应该出现的情况）。");
        }

        public object this[int index]
        {
            // Maps the index to its key and deserializes that row's bytes with Formatter.
            get
            {
                lock (this)
                {
                    int ToId = (int)List[index];
                    byte[] bytes = null;
                    SQLiteCommand Command = new SQLiteCommand(Connection);
                    Command.CommandText = "SELECT Value FROM Value WHERE ToId = @ToId";
                    Command.Parameters.Add("@ToId", DbType.Int32).Value = ToId;
                    SQLiteDataReader Reader = Command.ExecuteReader();
                    if (Reader.Read())
                        bytes = (byte[])Reader.GetValue(0);
                    Reader.Close();
                    return ObjectConverter.BytesToObject(bytes, Formatter);
                }
            }
            // Overwrites the row under the same key and recomputes Md5. The order is unchanged, so
            // no log row is written. It throws unless exactly one change is reported.
            set
            {
                lock (this)
                {
                    int ToId = (int)List[index];
                    byte[] bytes = ObjectConverter.ObjectToBytes(value, Formatter);
                    SQLiteCommand Command = new SQLiteCommand(Connection);
                    Command.CommandText = "INSERT OR REPLACE INTO Value (ToId, Value, Md5) VALUES (@ToId, @Value, @Md5);";
                    Command.Parameters.Add("@ToId", DbType.Int32).Value = ToId;
                    Command.Parameters.Add("@Value", DbType.Object).Value = bytes;
                    Command.Parameters.Add("@Md5", DbType.String).Value = Md5Generator != null ? Md5Generator(value) : string.Empty;
                    int Done = Command.ExecuteNonQuery();

                    if (Done != 1)
                        throw new ZendarelSQLiteException("替换时应该插入记录，但并未成功。");
                }
            }
        }

        /// <summary>
        /// Writes element i to array[index + i], reading each one through the indexer.
        /// </summary>
        public void CopyTo(Array array, int index)
        {
            for (int i = 0; i < Count; i ++)
                array.SetValue(this[i], index + i);
        }

        public int Count
        {
            get { return List.Count; }
        }

        public bool IsSynchronized { get { return false; } }

        /// <summary>
        /// Returns the same object every member locks on, so callers locking SyncRoot serialize
        /// with them.
        /// </summary>
        public object SyncRoot { get { return this; } }

        public IEnumerator GetEnumerator()
        {
            return new SQLiteListEnumerator(this);
        }

        /// <summary>
        /// Same lookup as the indexer getter, but it deserializes with the caller's formatter
        /// instead of Formatter.
        /// </summary>
        public object Get(int index, IFormatter formatter)
        {
            lock (this)
            {
                int ToId = (int)List[index];
                byte[] bytes = null;
                SQLiteCommand Command = new SQLiteCommand(Connection);
                Command.CommandText = "SELECT Value FROM Value WHERE ToId = @ToId";
                Command.Parameters.Add("@ToId", DbType.Int32).Value = ToId;
                SQLiteDataReader Reader = Command.ExecuteReader();
                if (Reader.Read())
                    bytes = (byte[])Reader.GetValue(0);
                return ObjectConverter.BytesToObject(bytes, formatter);
            }
        }

        public object[] ToArray()
        {
            ArrayList arraylist = new ArrayList(this);
            return arraylist.ToArray();
        }

        /// <summary>
        /// Adds each item separately. Without the long transaction, each one commits on its own, so
        /// a failure midway keeps the items already added.
        /// </summary>
        public void AddRange(ICollection array)
        {
            lock (this)
                foreach (var Item in array)
                    Add(Item);
        }

        /// <summary>
        /// Casts each enumerated element. An InvalidCastException is thrown on the first element
        /// that is not a TOutput.
        /// </summary>
        public List<TOutput> ConvertTo<TOutput>()
        {
            List<TOutput> Returns = new List<TOutput>(Count);
            foreach (var Item in this)
                Returns.Add((TOutput)Item);
            return Returns;
        }

        private string GetMD5(object obj)
        {
            string Returns = obj != null ? Md5Helper.GetMd5String(obj.ToString()) : string.Empty;
            return Returns;
        }

        /// <summary>
        /// Requires Md5Generator. It hashes the value, takes one row with that Md5 and maps its key
        /// to a position. Returns -1 when no row matches or the key is not in List.
        /// </summary>
        public int Find(object value)
        {
            if (Md5Generator == null)
                throw new ZendarelSQLiteException("查找前需提供生成MD5的方法。");
            SQLiteCommand Command = new SQLiteCommand(Connection);
            Command.CommandText = "SELECT ToId FROM Value WHERE Md5 = @Md5 LIMIT 1";
            Command.Parameters.Add("@Md5", DbType.String).Value = Md5Generator(value);
            SQLiteDataReader Reader = Command.ExecuteReader();
            if (Reader.Read())
            {
                int ToId = Reader.GetInt32(0);
                return List.IndexOf(ToId);
            }
            else
                return -1;
        }
    }
}
