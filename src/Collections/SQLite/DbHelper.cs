/*
 * Holds the SQL text, parameter names and error messages SQLiteList uses; the statements share the
 * parameter names declared here, so a constant and the name inside the SQL must change together.
 */
using System;

namespace Zendarel.Collections.SQLite
{
	/// <summary>
	/// SQLiteList所用的SQL语句、参数名与异常说明。
	/// 表：Contents（元素内容）、History（未刷新的操作日志）、IndeicesCache（已刷新的元素顺序）、Info（最大序列号，仅一行）。
	/// </summary>
	internal static class DbHelper
	{
		/// <summary>
		/// {0} is the database file path; Version=3 selects SQLite 3.
		/// </summary>
		public const string connectionStringFormat = "Data Source={0};Version=3;";

		// 参数名，与SQL中的名字一致
		public const string InternalIndex = "@InternalIndex";
		public const string SequenceIndex = "@SequenceIndex";
		public const string Action = "@Action";
		public const string AppliesTo = "@AppliesTo";
		public const string Identity = "@Identity";
		public const string Content = "@Content";
		public const string Md5 = "@Md5";
		public const string Element_sql = "@Element";
		public const string MaxInternalIndex = "@MaxInternalIndex";

		public const string Unique_sql = "CREATE UNIQUE INDEX Md5Index ON Contents(Md5)";
		public const string Deunique_sql = "DROP INDEX Md5Index";
		/// <summary>
		/// Returns one row when the md5 unique index exists and none when it does not.
		/// </summary>
		public const string CountUniqued_sql = "SELECT name FROM sqlite_master WHERE type = 'index' AND name = 'Md5Index'";

		/// <summary>
		/// 建表语句；[3]为可选的md5唯一索引，创建时跳过。
		/// </summary>
		public static readonly string[] CreatingSQLHelper = new string[]
		{
			"CREATE TABLE Contents(Identity INTEGER PRIMARY KEY, Content BLOB, Md5 TEXT)",
			"CREATE TABLE History(InternalIndex INTEGER, SequenceIndex INTEGER, Action INTEGER, AppliesTo INTEGER)",
			"CREATE TABLE IndeicesCache(Element INTEGER)",
			Unique_sql,
			"CREATE TABLE Info AS SELECT 0 AS MaxInternalIndex",
		};

		/// <summary>
		/// Ordering by rowid returns the elements in the order they were inserted, which is the
		/// list order saved at the last flush.
		/// </summary>
		public const string Select_IndeicesCache_sql = "SELECT Element FROM IndeicesCache ORDER BY rowid";
		public const string Max_Identity_in_InternalIndeiceContents_sql = "SELECT MaxInternalIndex FROM Info";
		/// <summary>
		/// Log entries come back in the order they were written, so replaying them rebuilds the
		/// same sequence of operations.
		/// </summary>
		public const string Count_History_sql = "SELECT InternalIndex, SequenceIndex, Action, AppliesTo FROM History ORDER BY rowid";
		public const string Clear_IndeicesCache_sql = "DELETE FROM IndeicesCache";
		public const string Insert_to_IndeicesCache_sql = "INSERT INTO IndeicesCache(Element) VALUES(@Element)";
		public const string Clear_LogTable_sql = "DELETE FROM History";
		public const string Clear_SqlTable_sql = "DELETE FROM Contents";
		/// <summary>
		/// Info holds a single row, so an UPDATE with no WHERE sets exactly that one value.
		/// </summary>
		public const string Update_MaxInternalIndex = "UPDATE Info SET MaxInternalIndex = @MaxInternalIndex";
		// 事务中不能VACUUM
		public const string Vacuum_sql = "PRAGMA incremental_vacuum";
		public const string Insert_History_sql = "INSERT INTO History(InternalIndex, SequenceIndex, Action, AppliesTo) VALUES(@InternalIndex, @SequenceIndex, @Action, @AppliesTo)";
		/// <summary>
		/// Identity is the INTEGER PRIMARY KEY, the table's rowid, given explicitly; a repeated
		/// Identity, or a repeated Md5 while Md5Index exists, fails the insert.
		/// </summary>
		public const string Insert_content_sql = "INSERT INTO Contents(Identity, Content, Md5) VALUES(@Identity, @Content, @Md5)";
		public const string Select_content_sequenceidentity_sql = "SELECT Content FROM Contents WHERE Identity = @SequenceIndex";
		public const string Update_content = "UPDATE Contents SET Content = @Content, Md5 = @Md5 WHERE Identity = @Identity";
		public const string Delete_by_Identity = "DELETE FROM Contents WHERE Identity = @Identity";
		/// <summary>
		/// With Md5Index present, at most one row matches.
		/// </summary>
		public const string Select_Identity_from_ContentTable_by_md5 = "SELECT Identity FROM Contents WHERE Md5 = @Md5";

		public const string CreatingExceptionExplain = "特定文件已经存在";
		public const string RollbackExceptionExplain = "没有事务进行需要回滚";
		public const string AddExceptionExplain = "元素项添加失败";
		public const string DeleteExceptionExplain = "元素项删除失败";
		public const string SetExceptionExplain = "元素项设置失败";
		public const string NotExistReflexxedMd5GeneratorExceptionExplain = "没有指定Md5Generator";
	}
}
