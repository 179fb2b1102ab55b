/*
 * Stores Document objects as rows of a SQL table through any IDbConnection. CreateTable derives
 * the columns from one sample document: each field gets a column typed from its value plus a TEXT
 * column with an _attr suffix, under an autoincrementing _rowid_ key. Insert then writes documents
 * through parameters in field order. Delete and Update append caller-written SQL after the
 * bracket-quoted table name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using Zendarel.Documents;
using System.Net;

namespace Zendarel.Helpers
{
    //! 简单的基于对象的文件数据库的 ORM
    public static class DocumentORMHelper
    {
        //! 创建文件表 table from doc
        public static void CreateTable(IDbConnection conn, string table, Document doc)
        {
            // Passing null for pkFields means the statement ends without a UNIQUE clause.
            CreateTable(conn, table, doc, null);
        }

        public static void CreateTable(IDbConnection conn, string table, Document doc, params string[] pkFields)
        {
            IDbCommand cmd = conn.CreateCommand();
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(string.Format("CREATE TABLE IF NOT EXISTS [{0}] (", table));
            sb.AppendLine(" _rowid_ INTEGER PRIMARY KEY AUTOINCREMENT NOT NULL, ");
            sb.AppendLine(" ");

            foreach (Field fld in doc.Fields)
            {
                // The column type comes from fld.Value.GetType(), so each field of the sample
                // document needs a non-null value here.
                sb.AppendLine(string.Format(" [{0}] {1}, ", fld.Name, GetFieldSQLType(fld.Value.GetType())));
                sb.AppendLine(string.Format(" [{0}_attr] TEXT, ", fld.Name));
            }

            if (pkFields != null && pkFields.Length > 0)
            {
                sb.Append(" UNIQUE (");
                foreach (string pkf in pkFields)
                {
                    sb.Append(string.Format(" [{0}],", pkf));
                }
                // Drops the comma after the last key, e.g. keys a and b give " [a], [b]," trimmed
                // to " [a], [b]".
                sb.Remove(sb.Length - 1, 1);
                sb.AppendLine(" ) ");
            }
            else
            {
                // Without a UNIQUE clause the last comma is the one after the final _attr column,
                // or after the _rowid_ line when there are no fields, so removing it closes the
                // column list cleanly.
                sb.Remove(sb.ToString().LastIndexOf(','), 1);
            }
            sb.AppendLine(" );");
            cmd.CommandText = sb.ToString();
            cmd.ExecuteNonQuery();
        }

        public static void DropTable(IDbConnection conn, string table)
        {
            IDbCommand cmd = conn.CreateCommand();
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(string.Format("DROP TABLE IF EXISTS  [{0}];", table));
            cmd.CommandText = sb.ToString();
            cmd.ExecuteNonQuery();
        }

        public static int Insert(IDbConnection conn, string table, params Document[] docs)
        {
            int ret = 0;
            // One command is reused for all documents; clearing its parameters per document keeps
            // @p0, @p1 and so on matched to that document's fields.
            IDbCommand cmd = conn.CreateCommand();

            foreach (Document doc in docs)
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendLine(string.Format("INSERT INTO [{0}] ( {1} ) VALUES ( ", table,
                    string.Join(",", doc.Fields.Cast<Field>().Select(f => "[" + f.Name + "]").ToArray())));
                cmd.Parameters.Clear();
                int index = 0;
                foreach (Field fld in doc.Fields)
                {
                    IDbDataParameter param = cmd.CreateParameter();
                    param.ParameterName = "@p" + index;
                    param.Value = fld.Value;
                    cmd.Parameters.Add(param);
                    // Placeholders follow the same field order as the column list above, so field
                    // i binds to @p{i}; the _attr columns are not written.
                    sb.AppendFormat("@p{0},", index++);
                }
                sb.Remove(sb.Length - 1, 1);
                sb.AppendLine(");");
                cmd.CommandText = sb.ToString();
                // Sums affected-row counts, so three one-row inserts return 3 and an empty docs
                // array returns 0.
                ret += cmd.ExecuteNonQuery();
            }

            return ret;
        }

        public static int Delete(IDbConnection conn, string table, string sql)
        {
            IDbCommand cmd = conn.CreateCommand();
            StringBuilder sb = new StringBuilder();
            // sql is appended verbatim after the table name, e.g. "WHERE [id] = 5"; an empty
            // string deletes every row.
            sb.AppendFormat(" DELETE FROM [{0}] {1} ;", table, sql);
            cmd.CommandText = sb.ToString();
            return cmd.ExecuteNonQuery();
        }

        public static int Update(IDbConnection conn, string table, string sql)
        {
            IDbCommand cmd = conn.CreateCommand();
            StringBuilder sb = new StringBuilder();
            // sql must supply the SET clause and any filter, e.g. "SET [name] = 'x' WHERE [id] =
            // 5".
            sb.AppendFormat(" UPDATE [{0}] {1} ;", table, sql);
            cmd.CommandText = sb.ToString();
            return cmd.ExecuteNonQuery();
        }

        public static List<Document> Select(IDbConnection conn, string table, string sql)
        {
            List<Document> ret = null;
            return ret;
        }


        private static string GetFieldSQLType(Type type)
        {
            // Only exact type matches count; any type not listed, such as bool or decimal, falls
            // through to TEXT.
            if (type == typeof(string)) return "TEXT";
            else if (type == typeof(char)) return "TEXT";
            else if (type == typeof(byte[])) return "BLOB";
            else if (type == typeof(byte)) return "INTEGERT";
            else if (type == typeof(double)) return "REAL";
            else if (type == typeof(float)) return "REAL";
            else if (type == typeof(int)) return "INTEGER";
            else if (type == typeof(uint)) return "INTEGER";
            else if (type == typeof(long)) return "INTEGER";
            else if (type == typeof(ulong)) return "INTEGER";
            else if (type == typeof(short)) return "INTEGER";
            else if (type == typeof(ushort)) return "INTEGER";
            else if (type == typeof(DateTime)) return "TEXT";
            else if (type == typeof(TimeSpan)) return "TEXT";
            else if (type == typeof(IPAddress)) return "TEXT";
            else if (type == typeof(Uri)) return "TEXT";
            else return "TEXT";
        }
    }
}
