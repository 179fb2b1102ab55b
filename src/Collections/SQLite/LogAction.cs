namespace Zendarel.Collections.SQLite
{
	/// <summary>
	/// SQLiteList操作日志中记录的操作，以Int32存储。
	/// </summary>
	internal enum LogAction
	{
		Add,
		Insert,
		Delete
	}
}
