/*
 * Stores the elements of a non-generic list in a SQLite file and keeps only the
 * position-to-identity mapping in memory, serializing each element with the configured IFormatter.
 * Add, Insert and RemoveAt write a row to a log table, change the content table and then change
 * the in-memory mapping. On open, the mapping is rebuilt by reading the saved index cache and
 * replaying any logged actions on top of it. Flush writes the current mapping back to the cache
 * table and empties the log. In extraPerformance mode one long transaction stays open, and a
 * snapshot of the in-memory state is retaken after each commit so Rollback can restore it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

using Zendarel.Helpers;
using Zendarel.Exceptions;

namespace Zendarel.Collections.SQLite
{
	/// <summary>
	/// 基于与SQLite数据库的列表。该列表能够有效地管理大量数据，数据本质上存储在SQLite数据库中而不是内存中，
	/// 当调用list方法时实质上是在操作SQLite数据库。
	/// 在这个列表中还包含了大量利于加速列表操作的额外方法，比如：Insert、Add等等。
	/// 注意，该列表不是泛型的，使用泛型可获得更高的性能，但是不够灵活；也不是线程安全的，多线程使用需要串行化。
	/// </summary>
	public class SQLiteList : IList, IBigList
	{
		#region fields

		/// <summary>
		/// Opened by the constructor and closed by Close; every command in the class runs on this
		/// one connection.
		/// </summary>
		SQLiteConnection connection;
		/// <summary>
		/// Non-null only when the list was opened with extraPerformance; the public mutators then
		/// run inside it instead of opening and committing a short transaction of their own.
		/// </summary>
		SQLiteTransaction transaction;
		// 全局顺序列表，它的元素表示为私有列表中唯一标识
		IList sequenceIndeices;
		// 回滚时的备用列表
		IList sequenceIndeices_backup;
		// 用于生成唯一标识符
		int _max_internal_index;
		/// <summary>
		/// Highest content identity handed out so far; each Add or Insert increments it and uses
		/// the new value as the element's key in the content table, so positions can move without
		/// rewriting content rows.
		/// </summary>
		int max_sequence_index;
		// 同上
		int _max_internal_index_backup;
		/// <summary>
		/// Together with the backup list, this holds the snapshot taken after each commit in
		/// extraPerformance mode; Rollback copies it back.
		/// </summary>
		int max_sequence_index_backup;
		// 用来记录列表是否已经被修改，也用来标志是否要更新数据库
		bool modified;

		/// <summary>
		/// 获取或设置序列化时要用的IFormatter
		/// </summary>
		public IFormatter Formatter { get; set; }
		/// <summary>
		/// 获取或设置表示列表元素不允许重复的值。更改该属性的值将删除或添加元素，该属性设计上只能初始化设置。
		/// 不推荐设置。
		/// 注意：如果在列表被打开后设置该属性，在设置之前列表中就重复的元素不会被删除。
		/// </summary>
		public bool IsUniqued
		{
			// True when the uniqueness query returns at least one row; the row contents are not
			// read.
			get
			{
				SQLiteCommand command = new SQLiteCommand(connection);
				command.CommandText = DbHelper.CountUniqued_sql;
				using (SQLiteDataReader reader = command.ExecuteReader()) return reader.Read();
			}
			// Reads the current state first, so the Unique or Deunique statement only runs when
			// the requested value differs from it.
			set
			{
				bool isUniqued = IsUniqued;
				SQLiteCommand command = new SQLiteCommand(connection);
				if (value)
				{
					if (!isUniqued)
					{
						command.CommandText = DbHelper.Unique_sql;
						command.ExecuteNonQuery();
					}
				}
				else
				{
					if (isUniqued)
					{
						command.CommandText = DbHelper.Deunique_sql;
						command.ExecuteNonQuery();
					}
				}
			}
		}
		/// <summary>
		/// 获取或者设置字符串标注的md5生成器。该属性决定了如何获得元素项的md5值。
		/// 对于不能序列化的类型对象可以自定义获得方法，否则适用默认方法。
		/// </summary>
		public Md5GeneratorHandler Md5Generator;
		#endregion

		#region operations

		/// <summary>
		/// 创建一个默认参数的数据库的SQLiteList元素
		/// </summary>
		/// <param name="fileName">要创建的*.slt文件的路径</param>
		/// <returns>创建成功的SQLiteList元素</returns>
		public static SQLiteList Create(string fileName)
		{
			return Create(fileName, false);
		}
		/// <summary>
		/// 创建一个数据库的SQLiteList元素
		/// </summary>
		/// <param name="fileName">要创建的*.slt文件的路径</param>
		/// <param name="overWrite">是否强制创建</param>
		/// <returns>创建成功的SQLiteList元素</returns>
		public static SQLiteList Create(string fileName, bool overWrite)
		{
			return Create(fileName, overWrite, false);
		}
		/// <summary>
		/// 创建一个数据库的SQLiteList元素
		/// </summary>
		/// <param name="fileName">要创建的*.slt文件的路径</param>
		/// <param name="overWrite">是否强制创建</param>
		/// <param name="extraPerformance">是否保持一个长期打开的事务以提高性能，修改需调用Flush提交。</param>
		/// <returns>创建成功的SQLiteList元素</returns>
		public static SQLiteList Create(string fileName, bool overWrite, bool extraPerformance)
		{
			// An existing file is only replaced when overWrite is true; otherwise creation fails
			// before anything is touched.
			if (File.Exists(fileName) && !overWrite)
			{
				throw new ZendarelSQLiteException(DbHelper.CreatingExceptionExplain);
			}
			// An empty database file is made first, then the schema statements run in one
			// transaction so a failure leaves no partly built schema.
			SQLiteConnection.CreateFile(fileName);
			string connectionString = string.Format(DbHelper.connectionStringFormat, fileName);
			using (SQLiteConnection conn = new SQLiteConnection(connectionString))
			{
				conn.Open();
				using (SQLiteTransaction tran = conn.BeginTransaction())
				{
					SQLiteCommand command = conn.CreateCommand();
					// Entries 0, 1, 2 and 4 of CreatingSQLHelper run in this order.
					command.CommandText = DbHelper.CreatingSQLHelper[0];
					command.ExecuteNonQuery();
					command.CommandText = DbHelper.CreatingSQLHelper[1];
					command.ExecuteNonQuery();
					command.CommandText = DbHelper.CreatingSQLHelper[2];
					command.ExecuteNonQuery();
					command.CommandText = DbHelper.CreatingSQLHelper[4];
					command.ExecuteNonQuery();
					tran.Commit();
				}
				conn.Close();
			}
			// The new file is opened through the normal constructor, so the returned list has gone
			// through the same loading path as one returned by Open.
			return new SQLiteList(fileName, extraPerformance);
		}
		/// <summary>
		/// 打开一个数据库的SQLiteList元素
		/// </summary>
		/// <param name="fileName">要打开的*.slt文件的路径</param>
		/// <returns>打开的SQLiteList元素</returns>
		public static SQLiteList Open(string fileName)
		{
			return Open(fileName, false);
		}
		/// <summary>
		/// 打开一个数据库的SQLiteList元素
		/// </summary>
		/// <param name="fileName">要打开的*.slt文件的路径</param>
		/// <param name="extraPerformance">是否保持一个长期打开的事务以提高性能，修改需调用Flush提交。</param>
		/// <returns>打开的SQLiteList元素</returns>
		public static SQLiteList Open(string fileName, bool extraPerformance)
		{
			return new SQLiteList(fileName, extraPerformance);
		}
		/// <summary>
		/// 打开或创建一个数据库的SQLiteList元素
		/// </summary>
		/// <param name="fileName">要打开的*.slt文件的路径</param>
		/// <param name="overWrite">是否强制创建</param>
		/// <param name="extraPerformance">是否保持一个长期打开的事务以提高性能，修改需调用Flush提交。</param>
		/// <returns>打开或创建的SQLiteList元素</returns>
		public static SQLiteList OpenOrCreate(string fileName, bool overWrite, bool extraPerformance)
		{
			// overWrite only matters when the file is absent; an existing file is always opened,
			// never recreated.
			if (File.Exists(fileName))
			{
				return Open(fileName, extraPerformance);
			}
			else
			{
				return Create(fileName, overWrite, extraPerformance);
			}
		}
		/// <summary>
		/// 打开或创建一个数据库的SQLiteList元素
		/// </summary>
		/// <param name="fileName">要打开的*.slt文件的路径</param>
		/// <param name="overWrite">是否强制创建</param>
		/// <returns>打开或创建的SQLiteList元素</returns>
		public static SQLiteList OpenOrCreate(string fileName, bool overWrite)
		{
			return OpenOrCreate(fileName, overWrite, false);
		}
		/// <summary>
		/// 打开或创建一个数据库的SQLiteList元素
		/// </summary>
		/// <param name="fileName">要打开的*.slt文件的路径</param>
		/// <returns>打开或创建的SQLiteList元素</returns>
		public static SQLiteList OpenOrCreate(string fileName)
		{
			return OpenOrCreate(fileName, false);
		}

		private SQLiteList()
		{
			modified = false;
			Md5Generator = null;
			// Defaults: elements are serialized with BinaryFormatter, and with no Md5Generator the
			// md5 column is stored as an empty string.
			Formatter = new BinaryFormatter();
		}

		/// <summary>
		/// 以指定文件名打开一个基于SQLite的列表，该类列表大多能满足大容量列表的部分方法的优化。
		/// </summary>
		/// <param name="fileName">要打开的sqlite文件名</param>
		public SQLiteList(string fileName) : this(fileName, false) { }
		/// <summary>
		/// 以指定文件名打开一个基于SQLite的列表，该类列表大多能满足大容量列表的部分方法的优化。
		/// </summary>
		/// <param name="fileName">要打开的sqlite文件名</param>
		/// <param name="extraPerformance">是否保持一个长期打开的事务以提高性能，修改需调用Flush提交。</param>
		public SQLiteList(string fileName, bool extraPerformance) : this()
		{
			lock (this)
			{
				string connectionString = string.Format(DbHelper.connectionStringFormat, fileName);
				connection = new SQLiteConnection(connectionString);
				connection.Open();
				// The long-lived transaction is begun before loading, so the loaded state and the
				// snapshot below match what that transaction sees.
				if(extraPerformance)
					transaction = connection.BeginTransaction();
				// Only the long-transaction mode takes a snapshot, because Rollback is only
				// allowed in that mode.
				if (transaction != null)
				{
					LoadInnerIndeicesFromDB();
					LoadInnerIndeicesFromDB_Backup();
				}
				else
				{
					using (SQLiteTransaction tran = connection.BeginTransaction())
					{
						LoadInnerIndeicesFromDB();
						tran.Commit();
					}
				}
			}
		}
		/// <summary>
		/// 根据原版SQLite中的数据加载类中的内部字段
		/// </summary>
		void LoadInnerIndeicesFromDB()
		{
			// Step one: the saved index cache gives the element order as of the last Flush.
			sequenceIndeices = new List<int>();
			SQLiteCommand command = new SQLiteCommand(connection);
			command.CommandText = DbHelper.Select_IndeicesCache_sql;
			SQLiteDataReader reader = command.ExecuteReader();
			while (reader.Read())
			{
				sequenceIndeices.Add(reader.GetInt32(0));
			}
			reader.Close();
			// Step two: the stored maximum restores the identity counter. When the query returns
			// no row, both counters start at 0.
			command.CommandText = DbHelper.Max_Identity_in_InternalIndeiceContents_sql;
			reader = command.ExecuteReader();
			if (reader.Read())
			{
				max_sequence_index = reader.GetInt32(0);
			}
			else
			{
				_max_internal_index = max_sequence_index = 0;
			}
			reader.Close();
			// Step three: logged actions since the last Flush are replayed in order. Column 0 is
			// the log sequence, 1 the content identity, 2 the action, 3 the target position. For
			// example, with cache [1,2], a logged Insert of identity 3 at position 0 gives
			// [3,1,2], and then a Delete at position 1 gives [3,2].
			command.CommandText = DbHelper.Count_History_sql;
			reader = command.ExecuteReader();
			while (reader.Read())
			{
				modified = true;
				// Any log row means the cache table is stale, so modified is set and the next
				// Flush rewrites it.
				LogAction action = (LogAction)reader.GetInt32(2);
				_max_internal_index = reader.GetInt32(0);
				switch (action)
				{
					case LogAction.Add:
						max_sequence_index++;
						sequenceIndeices.Add(reader.GetInt32(1));
						break;
					case LogAction.Insert:
						max_sequence_index++;
						sequenceIndeices.Insert(reader.GetInt32(3), reader.GetInt32(1));
						break;
					case LogAction.Delete:
						sequenceIndeices.RemoveAt(reader.GetInt32(3));
						break;
					default:
						break;
				}
			}
			reader.Close();
		}
		/// <summary>
		/// LoadInnerIndeicesFromDB方法的复制。为回滚操作服务。
		/// </summary>
		void LoadInnerIndeicesFromDB_Backup()
		{
			// Copies the list rather than sharing it, so later changes to the live list leave the
			// snapshot untouched.
			sequenceIndeices_backup = new List<int>(sequenceIndeices as IList<int>);
			max_sequence_index_backup = max_sequence_index;
			_max_internal_index_backup = _max_internal_index;
		}
		/// <summary>
		/// 回滚时用到与LoadInnerIndeicesFromDB_Backup配对
		/// </summary>
		void LoadInnerIndeicesFromDB_BackupRecover()
		{
			// Restores from a copy, so the snapshot can be restored again after further changes.
			sequenceIndeices = new List<int>(sequenceIndeices_backup as IList<int>);
			max_sequence_index = max_sequence_index_backup;
			_max_internal_index = _max_internal_index_backup;
		}
		/// <summary>
		/// _for LoadInnerIndeicesFromDB_Backup and _BackupRecover._
		/// </summary>
		void ClearBackup()
		{
			sequenceIndeices_backup = null;
			// -1 marks the counters as having no snapshot; Flush takes a fresh snapshot right
			// after this.
			max_sequence_index_backup = _max_internal_index_backup = -1;
		}
		/// <summary>
		/// 提交SQLite事务处理。在执行该方法后，在该次事务处理中的修改将被提交到数据库。
		/// 该方法在一般不用调用。
		/// </summary>
		public void Flush()
		{
			lock (this)
			{
				if (transaction != null)
				{
					// The cache table is rewritten and the log cleared inside the transaction that
					// is about to commit, so both reach disk together.
					UpdateSqlDB();
					ClearBackup();
					transaction.Commit();
					// A new long transaction is begun at once to keep the mode, and the snapshot
					// is retaken so Rollback now returns to this committed point.
					transaction = connection.BeginTransaction();
					LoadInnerIndeicesFromDB_Backup();
				}
				else
				{
					using (SQLiteTransaction tran = connection.BeginTransaction())
					{
						UpdateSqlDB();
						tran.Commit();
					}
				}
			}
		}
		/// <summary>
		/// 更新数据库
		/// </summary>
		void UpdateSqlDB()
		{
			if (modified)
			{
				// Does nothing when unmodified. Otherwise the cache table is emptied and refilled
				// with one row per position, in list order.
				SQLiteCommand command = new SQLiteCommand(connection);
				command.CommandText = DbHelper.Clear_IndeicesCache_sql;
				command.ExecuteNonQuery();
				for (int index = 0; index < sequenceIndeices.Count; index++)
				{
					command.CommandText = DbHelper.Insert_to_IndeicesCache_sql;
					command.Parameters.Add(DbHelper.Element_sql, DbType.Int32).Value = sequenceIndeices[index];
					command.ExecuteNonQuery();
				}

				// The cleared log and the stored maximum content identity together make the cache
				// table enough to reload the list; the log counter restarts at 0 to match the
				// empty log.
				command.CommandText = DbHelper.Clear_LogTable_sql;
				command.ExecuteNonQuery();
				command.CommandText = DbHelper.Update_MaxInternalIndex;
				command.Parameters.Add(DbHelper.MaxInternalIndex, DbType.Int32).Value = max_sequence_index;
				command.ExecuteNonQuery();
				// VACUUM runs after the tables change, on the same connection.
				command.CommandText = DbHelper.Vacuum_sql;
				command.ExecuteNonQuery();
				_max_internal_index = 0;
				modified = false;
			}
		}
		/// <summary>
		/// 用于撤销当前打开的事务中操作。
		/// </summary>
		public void Rollback()
		{
			lock (this)
			{
				if (transaction != null)
				{
					// The in-memory state is restored before the database rollback so both return
					// to the last commit point.
					LoadInnerIndeicesFromDB_BackupRecover();
					transaction.Rollback();
					// A new long transaction and a new snapshot keep the list in extraPerformance
					// mode after the rollback.
					transaction = connection.BeginTransaction();
					LoadInnerIndeicesFromDB_Backup();
				}
				else
				{
					// Without a long transaction every change is already committed, so there is
					// nothing to roll back.
					throw new ZendarelSQLiteException(DbHelper.RollbackExceptionExplain);
				}
			}
		}
		/// <summary>
		/// 关闭列表以释放占用的资源，在使用完成后调用。
		/// </summary>
		public void Close()
		{
			lock (this)
			{
				// Flush writes the cache table first. In long-transaction mode it also begins a
				// new transaction, which is committed and dropped here before the connection
				// closes.
				Flush();
				if (transaction != null)
				{
					// The transaction is set to null so it is not committed again.
					transaction.Commit();
					transaction = null;
				}
				connection.Close();
			}
		}
		#endregion

		#region overrides

		/// <summary>
		/// 在列表的结尾添加元素项
		/// </summary>
		/// <param name="value">要添加的元素项</param>
		public int Add(object value)
		{
			lock (this)
			{
				// The same pattern appears in each mutator: inside a long transaction the work
				// joins it, otherwise a short transaction wraps the whole change and commits it at
				// once.
				if (transaction != null)
				{
					return AddPart(value);
				}
				using (SQLiteTransaction tran = connection.BeginTransaction())
				{
					int ret = AddPart(value);
					tran.Commit();
					return ret;
				}
			}
		}
		int AddPart(object value)
		{
			modified = true;
			// The element is serialized before any counter changes, so a serialization failure
			// leaves both counters unchanged.
			byte[] b = ObjectConverter.ObjectToBytes(value, Formatter);
			// Two counters advance: the log sequence for the log row and the content identity for
			// the stored element. Starting empty, the first Add uses 1 and 1, and the list becomes
			// [1].
			int identity = ++_max_internal_index;
			int index = ++max_sequence_index;
			SQLiteCommand command = new SQLiteCommand(connection);
			// The log row is written before the content row; AppliesTo is -1 because an append has
			// no target position.
			command.CommandText = DbHelper.Insert_History_sql;
			command.Parameters.Add(DbHelper.InternalIndex, DbType.Int32).Value = identity;
			command.Parameters.Add(DbHelper.SequenceIndex, DbType.Int32).Value = index;
			command.Parameters.Add(DbHelper.Action, DbType.Int32).Value = LogAction.Add;
			command.Parameters.Add(DbHelper.AppliesTo, DbType.Int32).Value = -1;
			int ret = command.ExecuteNonQuery();
			// The content row and the in-memory change only happen if exactly one log row was
			// inserted; otherwise an exception is thrown.
			if (ret == 1)
			{
				// The content row is keyed by the new content identity and carries the serialized
				// bytes and the md5 string (empty when no Md5Generator is set).
				command.CommandText = DbHelper.Insert_content_sql;
				command.Parameters.Add(DbHelper.Identity, DbType.Int32).Value = index;
				command.Parameters.Add(DbHelper.Content, DbType.Object).Value = b;
				command.Parameters.Add(DbHelper.Md5, DbType.String).Value = Md5Generator != null ? Md5Generator(value) : String.Empty;
				ret = command.ExecuteNonQuery();
				// The value IList.Add returns here is the new element's position, for example 0
				// for the first element.
				return sequenceIndeices.Add(index);
			}
			else
			{
				throw new ZendarelSQLiteException(DbHelper.AddExceptionExplain);
			}
		}
		/// <summary>
		/// 清除列表中的所有元素项
		/// </summary>
		public void Clear()
		{
			lock (this)
			{
				if (transaction != null)
				{
					ClearPart();
				}
				else
				{
					using (SQLiteTransaction tran = connection.BeginTransaction())
					{
						ClearPart();
						tran.Commit();
					}
				}
			}
		}
		void ClearPart()
		{
			// Empties the cache, content and log tables, resets the stored maximum to 0 and then
			// resets the in-memory list and both counters.
			modified = true;
			SQLiteCommand command = new SQLiteCommand(connection);
			command.CommandText = DbHelper.Clear_IndeicesCache_sql;
			command.ExecuteNonQuery();
			command.CommandText = DbHelper.Clear_SqlTable_sql;
			command.ExecuteNonQuery();
			command.CommandText = DbHelper.Clear_LogTable_sql;
			command.ExecuteNonQuery();
			// Storing 0 means a reload after a clear restarts identities at 1.
			command.CommandText = DbHelper.Update_MaxInternalIndex;
			command.Parameters.Add(DbHelper.MaxInternalIndex, DbType.Int32).Value = 0;
			command.ExecuteNonQuery();
			sequenceIndeices.Clear();
			_max_internal_index = max_sequence_index = 0;
		}
		/// <summary>
		/// 检验列表中是否包含给定的元素项，该方法为线性查找，对于大量数据不推荐使用
		/// </summary>
		/// <param name="value">要查找的元素</param>
		/// <returns>指示列表是否包含给定元素项的bool值</returns>
		public bool Contains(object value)
		{
			lock (this)
			{
				return IndexOf(value) >= 0;
			}
		}
		/// <summary>
		/// 搜索指定的元素项，并返回列表中第一个匹配项的从零开始的索引
		/// </summary>
		/// <param name="value">要查找的元素项</param>
		/// <returns>如果在列表中找到该元素项，则为该项的从0开始的索引；否则为-1</returns>
		public int IndexOf(object value)
		{
			lock (this)
			{
				// Linear scan: each element is read from the database and deserialized, then
				// compared with the stored element's Equals. The first matching position is
				// returned, or -1 if none matches.
				for (int i = 0; i < Count; i++)
				{
					object t = this[i];
					if (t.Equals(value))
					{
						return i;
					}
				}
				return -1;
			}
		}
		/// <summary>
		/// 在指定的索引处将元素项插入到此列表中
		/// </summary>
		/// <param name="index">索引位置</param>
		/// <param name="value">要插入的元素项</param>
		public void Insert(int index, object value)
		{
			lock (this)
			{
				if (transaction != null)
				{
					InsertPart(index, value);
				}
				else
				{
					using (SQLiteTransaction tran = connection.BeginTransaction())
					{
						InsertPart(index, value);
						tran.Commit();
					}
				}
			}
		}
		private void InsertPart(int index, object value)
		{
			modified = true;
			byte[] b = ObjectConverter.ObjectToBytes(value, Formatter);
			int identity = ++_max_internal_index;
			max_sequence_index++;
			SQLiteCommand command = new SQLiteCommand(connection);
			command.CommandText = DbHelper.Insert_History_sql;
			command.Parameters.Add(DbHelper.InternalIndex, DbType.Int32).Value = identity;
			command.Parameters.Add(DbHelper.SequenceIndex, DbType.Int32).Value = max_sequence_index;
			command.Parameters.Add(DbHelper.Action, DbType.Int32).Value = LogAction.Insert;
			command.Parameters.Add(DbHelper.AppliesTo, DbType.Int32).Value = index;
			int ret = command.ExecuteNonQuery();
			if (ret == 1)
			{
				command.CommandText = DbHelper.Insert_content_sql;
				command.Parameters.Add(DbHelper.Identity, DbType.Int32).Value = max_sequence_index;
				command.Parameters.Add(DbHelper.Content, DbType.Object).Value = b;
				command.Parameters.Add(DbHelper.Md5, DbType.String).Value = Md5Generator != null ? Md5Generator(value) : String.Empty;
				ret = command.ExecuteNonQuery();
				sequenceIndeices.Insert(index, max_sequence_index);
			}
			else
			{
				throw new ZendarelSQLiteException(DbHelper.AddExceptionExplain);
			}
		}
		/// <summary>
		/// 获取指示列表是否具有固定大小的值。
		/// </summary>
		public bool IsFixedSize
		{
			get
			{
				return false;
			}
		}
		/// <summary>
		/// 获取指示列表是否只读的值
		/// </summary>
		public bool IsReadOnly
		{
			get
			{
				return false;
			}
		}
		/// <summary>
		/// 从列表中删除给定的元素项
		/// </summary>
		/// <param name="value">要删除的元素项</param>
		public void Remove(object value)
		{
			lock (this)
			{
				int index = -1;
				// With an Md5Generator the md5 lookup runs first; a linear IndexOf scan is used
				// only if it finds nothing. Only the first match is removed.
				if (Md5Generator != null)
				{
					index = Find(value);
				}
				// Both lookups return -1 for no match, so a value that is not found leaves the
				// list unchanged.
				if (index == -1)
				{
					index = IndexOf(value);
				}
				if (index >= 0)
				{
					RemoveAt(index);
				}
			}
		}
		/// <summary>
		/// 删除指定索引位置处的列表元素项
		/// </summary>
		/// <param name="index">要删除的索引</param>
		public void RemoveAt(int index)
		{
			lock (this)
			{
				if (transaction != null)
				{
					RemoveAtPart(index);
				}
				else
				{
					using (SQLiteTransaction tran = connection.BeginTransaction())
					{
						RemoveAtPart(index);
						tran.Commit();
					}
				}
			}

		}
		void RemoveAtPart(int index)
		{
			modified = true;
			// The position is mapped to its content identity before anything changes, since
			// RemoveAt on the list below shifts later positions.
			int identity = (int)sequenceIndeices[index];
			int max = ++_max_internal_index;
			SQLiteCommand command = new SQLiteCommand(connection);
			command.CommandText = DbHelper.Insert_History_sql;
			command.Parameters.Add(DbHelper.InternalIndex, DbType.Int32).Value = max;
			// The log stores both the identity and the position; replay uses the position to
			// repeat the RemoveAt.
			command.Parameters.Add(DbHelper.SequenceIndex, DbType.Int32).Value = identity;
			command.Parameters.Add(DbHelper.Action, DbType.Int32).Value = LogAction.Delete;
			command.Parameters.Add(DbHelper.AppliesTo, DbType.Int32).Value = index;
			int ret = command.ExecuteNonQuery();
			if (ret == 1)
			{
				// The content row is deleted by identity, and only then is the position dropped
				// from the in-memory list.
				command.CommandText = DbHelper.Delete_by_Identity;
				command.Parameters.Add(DbHelper.Identity, DbType.Int32).Value = identity;
				ret = command.ExecuteNonQuery();
				sequenceIndeices.RemoveAt(index);
			}
			else
			{
				throw new ZendarelSQLiteException(DbHelper.DeleteExceptionExplain);
			}
		}
		/// <summary>
		/// 获取或设置指定索引位置处的列表元素。
		/// 在读的过程中通过查找数据库中对应的元素实现。
		/// 在写的过程中通过重新序列化更新到数据库。
		/// </summary>
		public object this[int index]
		{
			get
			{
				lock (this)
				{
					// Reads go position to identity to content row. Other content rows are
					// unaffected when positions shift.
					int identity = (int)sequenceIndeices[index];
					byte[] b = null;
					SQLiteCommand command = new SQLiteCommand(connection);
					command.CommandText = DbHelper.Select_content_sequenceidentity_sql;
					command.Parameters.Add(DbHelper.SequenceIndex, DbType.Int32).Value = identity;
					using (SQLiteDataReader reader = command.ExecuteReader())
					if (reader.Read())
					{
						b = (byte[])reader.GetValue(0);
					}
					// The bytes are turned back into an object with the list's current Formatter;
					// Get lets a caller pass another one.
					return ObjectConverter.BytesToObject(b, Formatter);
				}
			}
			set
			{
				lock (this)
				{
					// A set replaces the content and md5 of the existing identity in place, so it
					// writes no log row and the order is unchanged.
					int identity = (int)sequenceIndeices[index];
					byte[] a = ObjectConverter.ObjectToBytes(value, Formatter);
					SQLiteCommand command = new SQLiteCommand(connection);
					command.CommandText = DbHelper.Update_content;
					command.Parameters.Add(DbHelper.Content, DbType.Object).Value = a;
					command.Parameters.Add(DbHelper.Identity, DbType.Int32).Value = identity;
					command.Parameters.Add(DbHelper.Md5, DbType.String).Value = Md5Generator != null ? Md5Generator(value) : String.Empty;
					int ret = command.ExecuteNonQuery();
					// Exactly one content row must change, otherwise the set is reported as a
					// failure.
					if (ret != 1)
						throw new ZendarelSQLiteException(DbHelper.SetExceptionExplain);
				}
			}
		}
		/// <summary>
		/// 将整个列表复制到一个兼容的 System.Array（从指定目标 System.Array 索引位置开始）
		/// </summary>
		/// <param name="array">作为从此列表复制的元素的目标的一维的 System.Array。
		/// System.Array 必须具有从零开始的索引。</param>
		/// <param name="index">array 中从零开始的索引，将从此索引位置开始复制</param>
		public void CopyTo(Array array, int index)
		{
			// Each element is read and deserialized through the indexer and written to array[index
			// + i].
			for (int i = 0; i < Count; i++)
			{
				array.SetValue(this[i], index + i);
			}
		}
		/// <summary>
		/// 获取实际包含在列表中的元素数
		/// </summary>
		public int Count
		{
			get
			{
				// The count comes from the in-memory mapping; no query runs.
				return sequenceIndeices.Count;
			}
		}
		/// <summary>
		/// 获取一个值，该值指示是否同步对列表的访问。
		/// </summary>
		public bool IsSynchronized
		{
			get
			{
				return false;
			}
		}
		/// <summary>
		/// 获取可用于同步对列表的访问的对象
		/// </summary>
		public object SyncRoot
		{
			get
			{
				// Returns the same object the methods lock on, so outside callers can serialize
				// access with the same lock.
				return this;
			}
		}
		/// <summary>
		/// 返回循环访问列表的枚举数
		/// </summary>
		/// <returns>循环访问列表的枚举数</returns>
		public IEnumerator GetEnumerator()
		{
			return new SQLiteListEnumerator(this);
		}
		#endregion

		#region methods

		/// <summary>
		/// 获取指定索引位置处的列表元素
		/// </summary>
		/// <param name="index">要获取的元素的索引</param>
		/// <param name="formatter">使用的序列化方法器</param>
		/// <returns>该索引处的列表元素</returns>
		public object Get(int index, IFormatter formatter)
		{
			lock (this)
			{
				// Same lookup as the indexer getter, but deserializes with the formatter passed
				// in.
				int identity = (int)sequenceIndeices[index];
				byte[] b = null;
				SQLiteCommand command = new SQLiteCommand(connection);
				command.CommandText = DbHelper.Select_content_sequenceidentity_sql;
				command.Parameters.Add(DbHelper.SequenceIndex, DbType.Int32).Value = identity;
				using (SQLiteDataReader reader = command.ExecuteReader())
				if (reader.Read())
				{
					b = (byte[])reader.GetValue(0);
				}
				return ObjectConverter.BytesToObject(b, formatter);
			}
		}
		/// <summary>
		/// 将列表的元素复制到一个新数组
		/// </summary>
		/// <returns>包含复制的列表元素的新 System.Object 数组</returns>
		public object[] ToArray()
		{
			// Builds an ArrayList from this list, so each element is read and deserialized.
			ArrayList list = new ArrayList(this);
			return list.ToArray();
		}
		/// <summary>
		/// 将指定集合的全部元素添加到列表的结尾
		/// </summary>
		/// <param name="array">用于添加的集合；该集合本身不能为 null，但它可以包含为 null 的元素</param>
		public void AddRange(ICollection array)
		{
			lock (this)
			{
				// Each element goes through Add, so without a long transaction each one commits
				// its own short transaction.
				foreach (object obj in array)
				{
					Add(obj);
				}
			}
		}
		/// <summary>
		/// 将列表中的所有元素强制转换为指定类型，并返回这些元素的List列表
		/// </summary>
		/// <typeparam name="TOutput">表示转换的元素所要强制转换的目标类型</typeparam>
		/// <returns>类型为TOutput的List列表对象</returns>
		public List<TOutput> ConvertTo<TOutput>()
		{
			List<TOutput> list = new List<TOutput>(Count);
			foreach (object obj in this)
			{
				// The cast throws when a stored element is not of type TOutput.
				list.Add((TOutput)obj);
			}
			return list;
		}
		/// <summary>
		/// 获取md5字符串的内部方法
		/// </summary>
		/// <param name="obj">用于获取md5字符串的元素项</param>
		/// <returns>返回元素项对应的md5值</returns>
		string GetMd5(object obj)
		{
			// Hashes the element's ToString text; a null element yields an empty string.
			return obj != null ? obj.ToString().GetMd5String() : String.Empty;
		}

		/// <summary>
		/// 查找与传入参数相同对象的索引。必须显式指定Md5Generator才能确保查找可以被正确执行。
		/// 该方法实际上是通过查找md5字符串相等来确定元素项是否相等的，所以可能存在一定的不安全性。
		/// </summary>
		/// <param name="value">要查找的值</param>
		public int Find(object value)
		{
			if (Md5Generator == null)
			{
				throw new ZendarelSQLiteException(DbHelper.NotExistReflexxedMd5GeneratorExceptionExplain);
			}
			SQLiteCommand command = new SQLiteCommand(connection);
			command.CommandText = DbHelper.Select_Identity_from_ContentTable_by_md5;
			// The value is hashed with the same Md5Generator used when storing, and only the first
			// content row with that md5 is used, so equal hashes count as equal elements.
			command.Parameters.Add(DbHelper.Md5, DbType.String).Value = Md5Generator(value);
			using (SQLiteDataReader reader = command.ExecuteReader())
			if (reader.Read())
			{
				int identity = reader.GetInt32(0);
				// The content identity is mapped back to a position by searching the in-memory
				// mapping; -1 if it is not there.
				return sequenceIndeices.IndexOf(identity);
			}
			else
			{
				return -1;
			}
		}
		#endregion
	}
}
