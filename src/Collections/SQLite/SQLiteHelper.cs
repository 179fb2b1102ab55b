/*
 * Stores string pairs in one SQLite table. Get and Set each open their own connection through
 * Open, which creates the table if it is missing, then run one command and dispose the connection
 * at the end of the using block.
 */
using System;
using System.Data;
using System.Data.SQLite;

namespace Zendarel.Collections.SQLite
{
	/// <summary>
	/// 保存在SQLite文件中的字符串键值表，表在第一次使用时创建。每次读写各自打开并关闭连接。
	/// </summary>
	internal class SQLiteHelper
	{
		/// <summary>
		/// Key is the primary key, which lets INSERT OR REPLACE overwrite the existing row for a
		/// key.
		/// </summary>
		const string Creating_sql = "CREATE TABLE IF NOT EXISTS Pairs(Key TEXT PRIMARY KEY, Value TEXT)";
		const string Select_sql = "SELECT Value FROM Pairs WHERE Key = @Key";
		const string Replace_sql = "INSERT OR REPLACE INTO Pairs(Key, Value) VALUES(@Key, @Value)";

		string connectionString;

		/// <param name="connectionString">完整的连接字符串，如"Data Source=...;"</param>
		public SQLiteHelper(string connectionString)
		{
			this.connectionString = connectionString;
		}

		/// <summary>
		/// 获取键对应的值，不存在时返回null。
		/// </summary>
		public string Get(string key)
		{
			using (SQLiteConnection connection = Open())
			{
				SQLiteCommand command = new SQLiteCommand(Select_sql, connection);
				command.Parameters.Add("@Key", DbType.String).Value = key;
				object value = command.ExecuteScalar();
				// ExecuteScalar gives null when no row matches and DBNull when the stored value is
				// NULL, so a missing key and a null value both read as null.
				return value == null || value is DBNull ? null : (string)value;
			}
		}

		/// <summary>
		/// 插入或替换键对应的值。
		/// </summary>
		public void Set(string key, string value)
		{
			using (SQLiteConnection connection = Open())
			{
				SQLiteCommand command = new SQLiteCommand(Replace_sql, connection);
				command.Parameters.Add("@Key", DbType.String).Value = key;
				command.Parameters.Add("@Value", DbType.String).Value = value;
				command.ExecuteNonQuery();
			}
		}

		SQLiteConnection Open()
		{
			SQLiteConnection connection = new SQLiteConnection(connectionString);
			connection.Open();
			new SQLiteCommand(Creating_sql, connection).ExecuteNonQuery();
			return connection;
		}
	}
}
