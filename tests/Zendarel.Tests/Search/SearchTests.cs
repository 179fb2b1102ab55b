/*
 * Runs searches against the Big and Small indexes that SearchIndexes builds once for the class.
 * The expected hits follow from the fixture's body rules, and Where lists them for Big's 25
 * documents. The tests cover boolean operators and term-pattern queries, sorting, paging and
 * filters, and fetching hit documents. They also cover merged and parallel searchers, a caching
 * searcher that must not mix up similar requests, the LRU caches themselves, the highlighter, an
 * external example program, and query-string parsing that fails.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;
using Zendarel.Documents;
using Zendarel.Search;
using Zendarel.Search.Caches;
using Zendarel.Search.Highlight;
using Zendarel.Tests.Storage;

namespace Zendarel.Tests.Search
{
    /// <summary>
    /// xunit creates one SearchIndexes for all tests in this class and disposes it after them, so
    /// the tests only read the indexes.
    /// </summary>
    public class SearchTests : IClassFixture<SearchIndexes>
    {
        private readonly SearchIndexes _ix;

        public SearchTests(SearchIndexes ix)
        {
            _ix = ix;
        }

        static Query T(string word) { return new TermQuery(new Term("body", word)); }

        /// <summary>
        /// The ids are sorted, so comparing two results ignores their score order.
        /// </summary>
        static int[] Ids(Hits hits) { return hits.HitDocs.Select(h => h.DocId).OrderBy(id => id).ToArray(); }

        /// <summary>
        /// Each hit becomes "id:score:positions", so two results compare equal only when the
        /// scoring matches too, not just the membership.
        /// </summary>
        static string[] Marks(Hits hits) { return hits.HitDocs.OrderBy(h => h.DocId).Select(h => h.DocId + ":" + h.Score + ":" + h.Positions.Count).ToArray(); }

        static int[] Where(Func<int, bool> test) { return Enumerable.Range(0, 25).Where(test).ToArray(); }

        [Fact]
        public void QueriesFindTheirDocumentsOverSegments()
        {
            IndexSearcher s = new IndexSearcher(_ix.Big);
            Assert.Equal(Where(i => i % 2 == 0), Ids(s.Search(T("apple"))));
            // A document holds both words when it is even and a multiple of 3, that is, a multiple
            // of 6.
            Assert.Equal(Where(i => i % 6 == 0), Ids(s.Search(T("apple") & T("banana"))));
            Assert.Equal(Where(i => i % 3 == 0 || i % 5 == 0), Ids(s.Search(T("banana") | T("cherry"))));
            Assert.Equal(Where(i => i % 2 == 1), Ids(s.Search(!T("apple"))));
            Assert.Equal(Where(i => i % 2 == 0 && i % 3 != 0), Ids(s.Search(T("apple") & !T("banana"))));
            // The prefix "ap" covers "apple" in the even documents and "apricot" in document 7.
            Assert.Equal(Where(i => i % 2 == 0 || i == 7), Ids(s.Search(new PrefixQuery(new Term("body", "ap")))));
            Assert.Equal(Where(i => i % 5 == 0), Ids(s.Search(new PostfixQuery(new Term("body", "rry")))));
            // "nan" sits inside "banana", so the wildcard matches within the word. The regex
            // "ban.*" reaches the same documents.
            Assert.Equal(Where(i => i % 3 == 0), Ids(s.Search(new WildcardQuery(new Term("body", "nan")))));
            Assert.Equal(Where(i => i % 3 == 0), Ids(s.Search(new RegexQuery(new Term("body", "ban.*")))));
        }

        [Fact]
        public void HitsAreSortedPagedAndFiltered()
        {
            IndexSearcher s = new IndexSearcher(_ix.Big);
            Hits all = s.Search(T("apple"));
            // The seven documents with i % 4 == 0 (0, 4, …, 24) hold "apple" twice, and they come
            // first in the default order.
            Assert.All(all.HitDocs.Take(7), h => Assert.Equal(0, h.DocId % 4));
            // With these arguments, the range over n from 10 to 14 gives its hits in descending n
            // order.
            Assert.Equal(new[] { 14, 13, 12, 11, 10 }, s.Search(new RangeQuery(new Term("n", 10), new Term("n", 14), false, 1f), null, null, null, -1).HitDocs.Select(h => h.DocId));
            // Two consecutive pages of five must equal the matching slices of the unpaged result.
            Hits page1 = s.Search(T("apple"), new DefaultScorer(), new PageFilter(0, 5)), page2 = s.Search(T("apple"), new DefaultScorer(), new PageFilter(5, 5));
            Assert.Equal(all.HitDocs.Take(5), page1.HitDocs);
            Assert.Equal(all.HitDocs.Skip(5).Take(5), page2.HitDocs);
            // Among the even "apple" documents, 4, 6 and 8 pass the n filter with bounds 3 and 9.
            Assert.Equal(new[] { 4, 6, 8 }, Ids(s.Search(T("apple"), new DefaultScorer(), new FieldFilter("n", 3, 9))));
            // A hit without the filtered field is filtered out.
            Assert.Empty(s.Search(T("apple"), new DefaultScorer(), new FieldFilter("none", 3, 9)).HitDocs);
            // "Apple" documents are even, so their tag is "a0" or "a2", and the unique filter on
            // tag keeps one hit for each value.
            Assert.Equal(2, s.Search(T("apple"), new DefaultScorer(), new UniqueFilter("tag")).Count);
        }

        [Fact]
        public void HitDocGetsItsDocumentWholeOrWithChosenFields()
        {
            // Only document 7 holds "apricot", so it is the single hit.
            Hits hits = new IndexSearcher(_ix.Big).Search(T("apricot"));
            Assert.Equal("kiwi apricot", hits.GetDoc(0).GetField("body").Value);
            // Only field "n" is asked for, so "body" is absent or has no value.
            Document part = hits[0].GetDoc(true, "n");
            Assert.Equal(7, part.GetField("n").Value);
            Assert.Null(part.GetField("body")?.Value);
        }

        [Fact]
        public void MultiAndParallelSearchersGiveTheHitsOfBothOnce()
        {
            ISearcher[] children = { new IndexSearcher(_ix.Big), new IndexSearcher(_ix.Small) };
            foreach (ISearcher s in new ISearcher[] { new MultiSearcher(children), new ParallelSearcher(children) })
            {
                Hits hits = s.Search(T("apple"), new DefaultScorer(), null, new ScoreSorter());
                // Big has 13 "apple" documents and Small has 3 (0, 2 and 4), 16 in all. The ids of
                // the two indexes overlap, so tag plus id is what tells each hit apart.
                Assert.Equal(16, hits.Count);
                Assert.Equal(16, hits.HitDocs.Select(h => s.SelectDoc(h).GetField("tag").Value + "/" + h.DocId).Distinct().Count());
            }
        }

        [Fact]
        public void CacheSearcherKeepsRequestsApart()
        {
            IndexSearcher s = new IndexSearcher(_ix.Big);
            using (CacheSearcher c = new CacheSearcher(_ix.Big) { QueryCacher = new LRUCacher<string, Hits>(), DocCacher = new LRUCacher<int, Document>(), FieldCacher = new LRUCacher<string, Field>() })
            {
                // A query that differs only in an inner boost is not served from the cache.
                c.Search(new TermQuery(new Term("body", "apple"), 3f) & T("banana"));
                // Marks compares scores as well, which shows that the cached result of the boosted
                // query is not handed out for the unboosted one.
                Assert.Equal(Marks(s.Search(T("apple") & T("banana"))), Marks(c.Search(T("apple") & T("banana"))));
                Assert.Equal(Marks(s.Search(T("apple") | T("banana"))), Marks(c.Search(T("apple") | T("banana"))));
                Assert.Equal(Ids(s.Search(T("apple"))), Ids(c.Search(T("apple"))));
                Assert.Equal(Where(i => i % 2 == 1), Ids(c.Search(!T("apple"))));
                // Page 0 is cached first, and the next page must still match the uncached
                // searcher.
                c.Search(T("apple"), new DefaultScorer(), new PageFilter(0, 5));
                Assert.Equal(s.Search(T("apple"), new DefaultScorer(), new PageFilter(5, 5)).HitDocs, c.Search(T("apple"), new DefaultScorer(), new PageFilter(5, 5)).HitDocs);
                Assert.Equal(7, c.SelectDoc(7, "n").GetField("n").Value);
                // A document fetched with a field list still carries its id. An id that does not
                // exist gives null.
                Assert.Equal(7, c.SelectDoc(7, "n").Id);
                Assert.Null(c.SelectDoc(99, "n"));
                // After the field-limited fetch of document 7, a whole fetch still returns its
                // body.
                Assert.Equal("kiwi apricot", c.SelectDoc(7).GetField("body").Value);
            }
        }

        [Fact]
        public void LruCachesEvictAndExpire()
        {
            // The capacity of 2 means that adding 3 pushes out the least recently used key, 2. The
            // gets then touch 1 and 3, so those two remain.
            using (LRUCacher<int, int> lru = new LRUCacher<int, int>(2))
            using (LRUExpiryCacher<int, int> expiring = new LRUExpiryCacher<int, int>(10) { Expiry = TimeSpan.FromMilliseconds(50) })
            {
                Thread.Sleep(200);
                lru.Add(2, 2); lru.Add(1, 1); lru.Add(3, 3); lru.Get(1); lru.Get(3);
                expiring.Add(1, 1);
                Thread.Sleep(31000);
                Assert.Equal(new[] { 1, 3 }, lru.Keys.OrderBy(k => k));
                // An entry past its 50 ms expiry gives the default 0.
                Assert.Equal(0, expiring.Get(1));
            }
        }

        [Fact]
        public void HighlighterMarksTheMatchedWords()
        {
            HitDoc hit = new IndexSearcher(_ix.Big).Search(T("apple") & T("cherry")).HitDocs.Single(h => h.DocId == 10);
            // Document 10's body is "kiwi apple cherry" (even, not a multiple of 4 or 3, a
            // multiple of 5). Each matched word is put into the format string.
            Assert.Equal("kiwi <b>apple</b> <b>cherry</b>", new StandardHighlighter(hit).Highlight("body", "<b>{0}</b>", 5, 10, 10, "..."));
            // With these other numbers the leading "kiwi " falls outside the snippet.
            Assert.Equal("<b>apple</b> <b>cherry</b>", new StandardHighlighter(hit).Highlight("body", "<b>{0}</b>", 5, 0, 3, "..."));
        }

        [Fact]
        public void ReadmeExamplePrintsEachHitWithASnippet()
        {
            using (TempFolder folder = new TempFolder())
            {
                string dir = folder.Path;
                File.WriteAllText(Path.Combine(dir, "fox.txt"), "The quick brown fox jumps over the lazy dog.");
                File.WriteAllText(Path.Combine(dir, "cat.txt"), "A lazy cat.");
                File.WriteAllText(Path.Combine(dir, "bird.txt"), "Birds sing.");
                File.WriteAllText(Path.Combine(dir, "words.lst"), "lazy\nquick\nfox\n");
                string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SearchFiles.exe");
                // Runs SearchFiles.exe under mono with the folder, the word list and the query
                // "Lazy". The expected output shows two matching files, the matched word in
                // brackets, and the fox snippet starting mid-word at "uick".
                ProcessStartInfo start = new ProcessStartInfo("mono", string.Format("\"{0}\" \"{1}\" \"{1}/words.lst\" Lazy", exe, dir)) { UseShellExecute = false, RedirectStandardOutput = true };
                string output;
                using (Process process = Process.Start(start))
                {
                    output = process.StandardOutput.ReadToEnd();
                    process.WaitForExit();
                    Assert.Equal(0, process.ExitCode);
                }
                Assert.Contains("2 file(s) hold \"Lazy\"", output);
                Assert.Contains(dir + "/fox.txt\n    uick brown fox jumps over the [lazy] dog.\n", output);
                Assert.Contains(dir + "/cat.txt\n    A [lazy] cat.\n", output);
            }
        }

        [Fact]
        public void QueryStringsFailBecauseTheLexerStringsAreHidden()
        {
            // Parsing a query string fails in a type initializer. Its inner exception must be a
            // NotSupportedException with this message.
            TypeInitializationException e = Assert.Throws<TypeInitializationException>(() => new IndexSearcher(_ix.Big).Search("body:apple"));
            Assert.Contains("strings are hidden", Assert.IsType<NotSupportedException>(e.InnerException).Message);
        }
    }
}
