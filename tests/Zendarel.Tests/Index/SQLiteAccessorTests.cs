/*
 * Builds an index through the SQLite accessor with full formatters, adds twelve fixture documents,
 * deletes one and closes. It then reopens the same folder with the analyzer-only factory method
 * and reads back the document count, prefix matches, keyword postings, sort values and stored
 * documents.
 */
using System.IO;
using System.Linq;
using Xunit;
using Zendarel.Analysis.Analyzers;
using Zendarel.Documents;
using Zendarel.Index.Accessors;
using Zendarel.Index.Formatters;
using Zendarel.IO;
using Zendarel.Tests.Storage;

namespace Zendarel.Tests.Index
{
    public class SQLiteAccessorTests
    {
        [Fact]
        public void AnIndexAccessorStoresDocumentsAndKeywordsInSQLiteAndReadsThemBack()
        {
            StandardAnalyzer analyzer = new StandardAnalyzer();
            analyzer.WordDict = IndexFixture.Words;
            SQLiteAccessorFactory factory = new SQLiteAccessorFactory();
            using (TempFolder folder = new TempFolder())
            {
                IDirectory dir = new PhysicalDirectory(folder.Path);
                IIndexAccessor accessor = factory.CreateIndexAccesser(analyzer, DocumentFormatterFactory.CreateDocumentFormatter(), new IndexDocInfoFormatter(), new SequenceDocInfoFormatter());
                accessor.New(dir, 0, 100);
                for (int i = 0; i < 12; i++)
                {
                    accessor.Add(IndexFixture.Doc(i));
                }
                accessor.Delete(4);
                // Deleting document 4 twice still leaves 11 documents after reopen, so the repeat
                // is not counted again.
                accessor.Delete(4);
                accessor.Close();
                // These files must exist in the folder once Close returns.
                Assert.All(new[] { "seed.doclst", "documents.doclst", "0.seq", "0.ext.bhsidx" }, name => Assert.True(File.Exists(folder.File(name)), name));

                accessor = factory.CreateIndexAccesser(analyzer);
                accessor.Open(dir);
                Assert.Equal(11, accessor.DocCount);
                // Deletes is empty after reopen while the count is 11 and document 4 reads null,
                // so the deletion is kept without staying listed.
                Assert.Empty(accessor.Deletes);
                Assert.Equal(new[] { "apple" }, accessor.SelectPrefixKeyword("ap"));
                // "fruit" reached the dump size and moved to the SQLite BHS store; "red" stayed buffered.
                Assert.Equal(11, accessor.SelectIndex("body", "fruit").Count);
                // "red" is in even-numbered documents, 0 to 10, with the deleted 4 missing.
                Assert.Equal(new[] { 0, 2, 6, 8, 10 }, accessor.SelectIndex("body", "red").Select(info => info.DocId));
                // The sequence value for document 7 is 7 because the fixture sets "rank" to the
                // document's number.
                Assert.Equal(7, accessor.SelectSequence("rank", 7).Value);
                Assert.Null(accessor.SelectDoc(4));
                Assert.Equal(9, accessor.SelectDoc(9).GetField("rank").Value);
                accessor.Close();
            }
        }
    }
}
