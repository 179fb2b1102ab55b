/*
 * Persists Document objects as table rows through any IDbConnection. CreateTable builds a table
 * whose columns come from a sample document's fields, and Insert writes documents by position into
 * that same layout. Both therefore rely on fields appearing in the same order. Delete and Update
 * place caller-supplied SQL fragments after the table name, and GetTypestring maps CLR value types
 * to the column type names CreateTable uses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.Common;

using Zendarel.Documents;

namespace Zendarel.Helpers
{
    /// <summary>
    /// DocumentORMHelper 提供了 Document 的 O/R mapping 功能。
    /// 本类的主要功能是实现数据持久化。
    /// </summary>
    public static class DocumentORMHelper
    {
        #region Create Table

        /// <summary>
        /// 创建用于持久化数据的数据表。
        /// </summary>
        /// <param name="conn">数据库连接（可以是任意提供程序的 IDbConnection 对象）。</param>
        /// <param name="table">数据表名称。</param>
        /// <param name="doc">数据文档。</param>
        public static void CreateTable(IDbConnection conn, string table, Document doc)
        {
            // Passing null for the params array makes pkFields a null reference rather than an
            // empty array, which the other overload checks for.
            CreateTable(conn, table, doc, null);
        }

        /// <summary>
        /// 创建用于持久化数据的数据表。
        /// </summary>
        /// <param name="conn">数据库连接（可以是任意提供程序的 IDbConnection 对象）。</param>
        /// <param name="table">数据表名称。</param>
        /// <param name="doc">数据文档。</param>
        /// <param name="pkFields">主键字段列表。</param>
        public static void CreateTable(IDbConnection conn, string table, Document doc, params string[] pkFields)
        {
            IDbCommand cmd = conn.CreateCommand();

            StringBuilder sb = new StringBuilder();

            // The column layout is fixed: _signid, _channel, then a value column and an integer
            // _attrib column for each field. For example, fields A (string) and B (int) give
            // _signid, _channel, [A] NVARCHAR, [A_attrib], [B] INTEGER, [B_attrib].
            sb.AppendLine(string.Format("CREATE TABLE {0} ( ", table));
            sb.AppendLine("	_signid INTEGER PRIMARY KEY AUTOINCREMENT");
            sb.AppendLine(",	_channel CHAR(32) ");

            foreach (Field item in doc.Fields)
            {
                // A null sample value gets an empty type string, which leaves that column with no
                // declared type.
                sb.AppendLine(string.Format(",	[{0}] {1} ", item.Name, item.Value == null ? string.Empty : GetTypestring(item.Value.GetType())));
                sb.AppendLine(string.Format(",	[{0}_attrib] INTEGER DEFAULT 0 ", item.Name));
            }

            // The listed fields become a UNIQUE constraint, because _signid already holds the
            // primary key.
            if (pkFields != null && pkFields.Length > 0)
            {
                sb.Append(",	UNIQUE(");
                foreach (string pkField in pkFields)
                {
                    sb.Append(string.Format("[{0}],", pkField));
                }
                // Drops the comma after the last bracketed name, so "[A],[B]," becomes "[A],[B]".
                sb.Remove(sb.Length - 1, 1); // 删除最后一个 ，
                sb.AppendLine(")");
            }

            sb.AppendLine(")");

            cmd.CommandText = sb.ToString();
            cmd.ExecuteNonQuery();
        }

        #endregion
        #region Drop Table

        public static void DropTable(IDbConnection conn, string table)
        {
            IDbCommand cmd = conn.CreateCommand();

            StringBuilder sb = new StringBuilder();

            // The table name is inserted as given, without the brackets used around field columns.
            sb.AppendLine(string.Format("DROP TABLE {0}", table));

            cmd.CommandText = sb.ToString();
            cmd.ExecuteNonQuery();
        }

        #endregion
        #region Insert/Update/Delete/Select

        public static int Insert(IDbConnection conn, string table, params Document[] docs)
        {
            int result = 0;

            IDbCommand cmd = conn.CreateCommand();

            // One command is reused for every document, so clearing its parameters keeps the
            // previous document's values from carrying over.
            foreach (Document doc in docs)
            {
                StringBuilder sb = new StringBuilder();
                cmd.Parameters.Clear();
                int index = 0;

                // The two NULLs fill _signid, which then auto-increments, and _channel. The pairs
                // that follow must line up with the field columns CreateTable produced.
                sb.AppendLine(string.Format("INSERT INTO {0} VALUES( NULL, NULL, ", table));

                foreach (Field item in doc.Fields)
                {
                    IDbDataParameter param = cmd.CreateParameter();
                    param.ParameterName = "@p" + index;
                    // Byte arrays, doubles, floats and DateTimes are bound as they are, every
                    // other non-null value is bound as its string form, and null becomes DBNull.
                    param.Value = item.Value == null ? DBNull.Value
                        : item.Value is byte[] || item.Value is double || item.Value is float || item.Value is DateTime ? item.Value
                        : Convert.ToString(item.Value);
                    cmd.Parameters.Add(param);

                    // Each field adds its parameter plus its attribute written inline as an
                    // integer literal, matching its value and _attrib columns.
                    sb.AppendFormat("@p{0}, {1},", index, (int)item.Attribute);
                    index++;
                }
                sb.Remove(sb.Length - 1, 1); // 删除最后一个 ，

                sb.AppendLine(")");

                cmd.CommandText = sb.ToString();
                // Sums the affected row counts across all documents.
                result += cmd.ExecuteNonQuery();
            }

            return result;
        }

        public static int Delete(IDbConnection conn, string table, string sql)
        {
            IDbCommand cmd = conn.CreateCommand();

            StringBuilder sb = new StringBuilder();

            // The sql argument is the bare condition placed after WHERE, such as "x = 1".
            sb.AppendFormat("DELETE FROM {0} WHERE {1}", table, sql);

            cmd.CommandText = sb.ToString();
            return cmd.ExecuteNonQuery();
        }

        public static int Update(IDbConnection conn, string table, string sql)
        {
            IDbCommand cmd = conn.CreateCommand();

            StringBuilder sb = new StringBuilder();

            // The sql argument is the assignment list placed after SET, and any row filter must be
            // part of it.
            sb.AppendFormat("UPDATE {0} SET {1}", table, sql);

            cmd.CommandText = sb.ToString();
            return cmd.ExecuteNonQuery();
        }

        public static List<Document> Select(IDbConnection conn, string table, string sql)
        {
            return null;
        }

        #endregion

        private static string GetTypestring(Type type)
        {
            // Types not listed here return an empty string. Every integral type listed, signed or
            // unsigned, maps to INTEGER.
            if (type == typeof(string)) return "NVARCHAR";
            if (type == typeof(char)) return "CHAR";
            if (type == typeof(byte[])) return "BLOB";

            if (type == typeof(byte)) return "INTEGER";
            if (type == typeof(double)) return "DOUBLE";
            if (type == typeof(float)) return "FLOAT";
            if (type == typeof(int)) return "INTEGER";
            if (type == typeof(uint)) return "INTEGER";
            if (type == typeof(long)) return "INTEGER";
            if (type == typeof(ulong)) return "INTEGER";
            if (type == typeof(short)) return "INTEGER";
            if (type == typeof(ushort)) return "INTEGER";

            if (type == typeof(DateTime)) return "DATETIME";
            if (type == typeof(TimeSpan)) return "TIME";

            if (type == typeof(System.Net.IPAddress)) return "IPADDRESS";
            if (type == typeof(Uri)) return "URI";

            return string.Empty;
        }
    }
}
