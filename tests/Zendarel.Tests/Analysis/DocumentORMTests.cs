/*
 * Round-trips documents through DocumentORMHelper and a temporary SQLite file: a table is built
 * from a template document, two documents are inserted, one is updated and one deleted, and the
 * remaining row is read back column by column.
 */
using System;
using System.Data;
using System.IO;
using System.Data.SQLite;
using Xunit;
using Zendarel.Documents;
using Zendarel.Helpers;

namespace Zendarel.Tests.Analysis
{
    public class DocumentORMTests
    {
        /// <summary>
        /// Builds a document whose fields cover a string, an int, a byte array, a double, a
        /// DateTime and a null; the values after title derive from size, so for size 2 data is {2,
        /// 0} and ratio is 2/3.0.
        /// </summary>
        static Document Doc(string title, int size)
        {
            Document doc = new Document();
            doc.Fields.Add(new Field("title", title, FieldAttributes.Index | FieldAttributes.Analyse));
            doc.Fields.Add(new Field("size", size));
            doc.Fields.Add(new Field("data", new byte[] { (byte)size, 0 }));
            doc.Fields.Add(new Field("ratio", size / 3.0));
            doc.Fields.Add(new Field("added", new DateTime(2024, 3, 5, 10, 20, 30, 123)));
            doc.Fields.Add(new Field("note", null));
            doc.Fields.Add(new Field("order", size));
            return doc;
        }

        static object Scalar(IDbConnection conn, string sql)
        {
            IDbCommand cmd = conn.CreateCommand();
            cmd.CommandText = sql;
            return cmd.ExecuteScalar();
        }

        [Fact]
        public void TableTakesInsertsUpdatesAndDeletes()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
            try
            {
                using (IDbConnection conn = new SQLiteConnection("Data Source=" + file))
                {
                    conn.Open();
                    DocumentORMHelper.CreateTable(conn, "docs", Doc("", 0), "title");
                    Assert.Equal(2, DocumentORMHelper.Insert(conn, "docs", Doc("a", 1), Doc("b", 2)));
                    // The title field's attributes go to a column of their own; Index | Analyse
                    // reads back as 3.
                    Assert.Equal(3L, Convert.ToInt64(Scalar(conn, "SELECT title_attrib FROM docs WHERE title = 'a'")));
                    Assert.Equal(1, DocumentORMHelper.Update(conn, "docs", "size = 5 WHERE title = 'b'"));
                    Assert.Equal(1, DocumentORMHelper.Delete(conn, "docs", "title = 'a'"));
                    // After the delete only b is left, so the single row holds its updated size,
                    // 5.
                    Assert.Equal(5L, Convert.ToInt64(Scalar(conn, "SELECT size FROM docs")));
                    Assert.Equal(new byte[] { 2, 0 }, Scalar(conn, "SELECT data FROM docs"));
                    Assert.Equal(2 / 3.0, Scalar(conn, "SELECT ratio FROM docs"));
                    Assert.Equal(new DateTime(2024, 3, 5, 10, 20, 30, 123), Scalar(conn, "SELECT added FROM docs"));
                    Assert.Equal(1L, Scalar(conn, "SELECT COUNT(*) FROM docs WHERE note IS NULL"));
                }
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
