/*
 * Tests the index manager on real folders built through IndexFixture. The tests cover segments
 * that merge as documents are added, the list file and the subfolders left behind, and the manager
 * reopened from that folder. They also cover Delete, Undelete and Optimize around segment
 * boundaries, and keyword, posting, sequence and document lookups read across segments. One part
 * drives a buffered index accessor directly to check how it merges a stored empty posting list
 * with a later document.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;
using Zendarel.Analysis.Analyzers;
using Zendarel.Index;
using Zendarel.Index.Accessors;
using Zendarel.Index.Formatters;
using Zendarel.IO;
using Zendarel.Tests.Storage;

namespace Zendarel.Tests.Index
{
    public class IndexManagerTests
    {
        [Fact]
        public void SegmentsFillMergeAndReopenFromTheFolder()
        {
            using (TempFolder folder = new TempFolder())
            {
                string path = folder.Path;
                IndexManager manager = IndexFixture.Build(path, 40, 2);
                manager.Delete(33);
                manager.Flush();
                manager.Close();

                // [0-10]+[10-10] became [0-20], [20-10]+[30-10] became [20-20], and both [0-40].
                Assert.Equal(new[] { "[0-40].idx" }, File.ReadAllLines(Path.Combine(path, "indexes.lst")));
                Assert.Equal(new[] { "[0-40].idx" }, Directory.GetDirectories(path).Select(Path.GetFileName));

                manager = IndexFixture.Reopen(path);
                // Forty documents less the deleted 33 leaves 39, so the deletion survives both the
                // merges and the reopen.
                Assert.Equal(39, manager.DocCount);
                Assert.Equal(new[] { "apple" }, manager.SelectPrefixKeyword("ap"));
                // Every fixture document holds "fruit", so its posting count equals the document
                // count.
                Assert.Equal(39, manager.SelectIndex("body", "fruit").Count);
                // The odd numbers below 40 give 20 "pear" documents; with 33 gone, 19 remain.
                Assert.Equal(19, manager.SelectIndex("body", "pear").Count);
                Assert.Null(manager.SelectDoc(33));
                Assert.Equal(35, manager.SelectDoc(35).GetField("rank").Value);
                manager.Close();

                // A keyword that AppendData stored with an empty list takes the next document that holds it.
                StandardAnalyzer analyzer = new StandardAnalyzer { WordDict = IndexFixture.Words };
                // This is a standalone buffered accessor in a "buffer" subfolder, with the
                // fixture's word list given through a StandardAnalyzer.
                IBufferedIndexAccessor buffer = new StandardAccessorFactory().CreateBufferedIndexAccesser(analyzer, new IndexDocInfoFormatter());
                buffer.New(new PhysicalDirectory(Path.Combine(path, "buffer")));
                buffer.AppendData("body", "fruit", new List<IndexDocInfo>());
                buffer.Add(IndexFixture.Doc(3));
                // Document 3 is odd ("green pear fruit"), so it adds one "fruit" posting to the
                // stored empty list.
                Assert.Single(buffer.SelectIndex("body", "fruit"));
            }
        }

        [Fact]
        public void DeleteUndeleteAndOptimizeAtASegmentBoundary()
        {
            using (TempFolder folder = new TempFolder())
            {
                string path = folder.Path;
                IndexManager manager = IndexFixture.Build(path, 25, 10);
                manager.Delete(10);
                manager.Delete(3);
                manager.Delete(2);
                // Deleting 2 a second time counts only once. From 25 documents, 10 and 2 stay
                // hidden and 3 is restored, which gives the 23 below.
                manager.Delete(2);
                // 27 is not issued yet: no document is hidden, and the one that later gets it stays.
                manager.Delete(27);
                manager.Undelete(3);
                Assert.Null(manager.SelectDoc(10));
                Assert.NotNull(manager.SelectDoc(3));
                Assert.Equal(23, manager.DocCount);
                // The buffered "apple" postings of [0-10) fill the length before 2 is dropped.
                Assert.Equal(new[] { 0, 4, 6, 8, 12 }, manager.SelectIndex("body", "apple", 5).Select(info => info.DocId));

                // Optimize leaves the visible count at 23, and the reopen below shows that 10
                // stays out of the postings and of the sort sequence.
                manager.Optimize();
                Assert.Equal(23, manager.DocCount);
                manager.Close();

                manager = IndexFixture.Reopen(path);
                Assert.Equal(23, manager.DocCount);
                Assert.Null(manager.SelectDoc(10));
                Assert.DoesNotContain(10, manager.SelectIndex("body", "fruit").Select(info => info.DocId));
                Assert.Equal(23, manager.SelectIndex("body", "fruit").Count);
                // The sequence lookup on "rank" from 0 to 24 covers every built document, and 10
                // is absent.
                Assert.DoesNotContain(10, manager.SelectSequence("rank", (object)0, 24).Select(info => info.DocId));
                for (int i = 25; i < 28; i++)
                {
                    manager.Add(IndexFixture.Doc(i));
                }
                // The three added documents make 26. Document 27 can be fetched although 27 was
                // passed to Delete before it existed.
                Assert.Equal(26, manager.DocCount);
                Assert.Equal(27, manager.SelectDoc(27).GetField("rank").Value);
                manager.Close();
            }
        }

        [Fact]
        public void ASearcherReadsKeywordsSequencesAndDocumentsAcrossSegments()
        {
            using (TempFolder folder = new TempFolder())
            {
                string path = folder.Path;
                IndexManager manager = IndexFixture.Build(path, 25, 10);
                IQueriable index = manager;

                Assert.Equal(new[] { "pear" }, index.SelectPostfixKeyword("ar"));
                Assert.Equal(new[] { "green" }, index.SelectWildcardKeyword("ree"));
                // The segments [0-10) and [10-20) are ordered and cut to the length as one list.
                Assert.Equal(new[] { 14, 13, 12 }, index.SelectSequence("rank", 5, 14, false, 3).Select(info => (int)info.Value));
                // The single-value lookup gives the entry for rank 22, and the object overload on
                // the manager gives a list whose one entry is document 22.
                Assert.Equal(22, index.SelectSequence("rank", 22).Value);
                Assert.Equal(22, manager.SelectSequence("rank", (object)22).Single().DocId);
                // "body" is not a sort field, so no sequence entry exists for it and the lookup
                // gives null.
                Assert.Null(index.SelectSequence("body", 22));
                // The even numbers from 0 to 24 are 13 documents; a length of 100 does not cut the
                // list.
                Assert.Equal(13, index.SelectIndex("body", "apple", 100).Count);
                Assert.Equal(21, index.SelectDoc(21).GetField("rank").Value);
                manager.Close();
            }
        }
    }
}
