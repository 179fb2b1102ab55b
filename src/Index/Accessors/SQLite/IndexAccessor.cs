/*
 * Coordinates one search index built from five sub-accessors: a document store, per-field sort
 * sequences, a buffered keyword index, a BHS keyword index and a keyword list. All five are made
 * by an SQLite accessor factory and each is pointed back at this object as its owner. Added
 * documents go to the document store, the buffered index and the sequences. Every dumpdocs
 * additions, Dump moves each keyword holding at least dumpsize postings from the buffered index
 * into the BHS index. Deletion is soft: ids go into a sorted deletes list that queries filter
 * against, and only Optimize removes documents from the sub-accessors, while a dirty flag lets
 * Flush skip writing when nothing has changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Zendarel.Analysis;
using Zendarel.IO;
using Zendarel.Documents;
using Zendarel.Helpers;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Data.SQLite;
using System.Text.RegularExpressions;
using System.IO;

namespace Zendarel.Index.Accessors.SQLite
{
    /// <summary>
    /// Ordering between index accessors comes from their document accessors, see CompareTo; one of
    /// the New overloads or Open must run before any other member, since they create the
    /// sub-accessors and the deletes list.
    /// </summary>
    internal sealed class IndexAccessor : IIndexAccessor, IComparable
    {
        /// <summary>
        /// The five sub-accessor properties return whatever CreateAccessors or the seven-argument
        /// New installed, so they are null until one of those has run.
        /// </summary>
        public IDocumentAccessor DocAccesser
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return docAccesser; }
        }

        public ISequenceAccessor SeqAccesser
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return sequenceAccesser; }
        }

        public IBHSIndexAccessor BHSIdxAccesser
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return bhsIndexAccesser; }
        }

        public IBufferedIndexAccessor BufIdxAccesser
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return bufIndexAccesser; }
        }

        public IKeyIndexAccessor KeyAccesser
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return keyIndexAccesser; }
        }

        private const String deletesFilename = "deletes.idx";
        private const String dumpFilename = "dump.ini";

        /// <summary>
        /// Every sub-accessor built by CreateAccessors comes from this one factory instance.
        /// </summary>
        private AccessorFactory accessorFactory = new SQLiteAccessorFactory();

        /// <summary>
        /// Minimum number of postings a buffered keyword needs before Dump moves it to the BHS
        /// index; kept when the settings file is absent on Open.
        /// </summary>
        private int dumpsize = 10;
        /// <summary>
        /// Number of Add calls between automatic dumps.
        /// </summary>
        private int dumpdocs = 100;
        /// <summary>
        /// Adds since the last automatic dump; it lives only in memory, so after Open the count
        /// starts again from zero.
        /// </summary>
        private int currentDocs = 0;

        private IAnalyzer analyzer;
        private IDocumentAccessor docAccesser;
        private ISequenceAccessor sequenceAccesser;
        private IBHSIndexAccessor bhsIndexAccesser;
        private IBufferedIndexAccessor bufIndexAccesser;
        private IKeyIndexAccessor keyIndexAccesser;
        private IDirectory dir;
        private IFormatter docFormatter;
        private IFormatter indexDocInfoFormatter;
        private IFormatter sequenceDocInfoFormatter;
        /// <summary>
        /// Soft-deleted document ids, kept ascending because every lookup uses a binary search on
        /// it.
        /// </summary>
        private List<int> deletes;
        /// <summary>
        /// Dirty flag: set by any change that Flush must persist, cleared only at the end of a
        /// Flush that wrote everything.
        /// </summary>
        private bool flag = false;

        /// <summary>
        /// Changing either dump setting marks the index dirty so the next Flush saves the new
        /// value.
        /// </summary>
        public int DumpSize
        {
            [MethodImpl(MethodImplOptions.Synchronized | MethodImplOptions.NoInlining)]
            get { return dumpsize; }
            [MethodImpl(MethodImplOptions.Synchronized | MethodImplOptions.NoInlining)]
            set { dumpsize = value; flag = true; }
        }

        public int DumpDocs
        {
            [MethodImpl(MethodImplOptions.Synchronized | MethodImplOptions.NoInlining)]
            get { return dumpdocs; }
            [MethodImpl(MethodImplOptions.Synchronized | MethodImplOptions.NoInlining)]
            set { dumpdocs = value; flag = true; }
        }

        public IDirectory Directory
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return dir; }
        }

        public int DocCount
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return docAccesser.DocCount; }
        }

        /// <summary>
        /// Width of the id range rather than a count of stored documents; for MinDocId 100 and
        /// MaxDocId 1100 this is 1000 however many ids are used.
        /// </summary>
        public int Capacity
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return docAccesser.MaxDocId - docAccesser.MinDocId; }
        }

        public int Seed
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return docAccesser.Seed; }
        }

        public int MinDocId
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return docAccesser.MinDocId; }
        }

        public int MaxDocId
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return docAccesser.MaxDocId; }
        }

        /// <summary>
        /// Union of the field names of both keyword indexes, buffered names first, then BHS names
        /// not already present; for buffered [title, body] and BHS [body, tag] the result is
        /// [title, body, tag]. A new list is built on each call.
        /// </summary>
        public List<string> IndexFieldNames
        {
            [MethodImpl(MethodImplOptions.NoInlining)] 
            get
            {
                List<string> list = new List<string>();
                list.AddRange(bufIndexAccesser.FieldNames);
                foreach (string fieldname in bhsIndexAccesser.FieldNames)
                {
                    if (!list.Contains(fieldname))
                    {
                        list.Add(fieldname);
                    }
                }
                return list;
            }
        }

        public List<string> SortFieldNames
        {
            [MethodImpl(MethodImplOptions.NoInlining)] 
            get { return sequenceAccesser.FieldNames; }
        }

        /// <summary>
        /// Full once the next id to hand out reaches the top of the range; with MaxDocId 1000 a
        /// Seed of 1000 reports full.
        /// </summary>
        public bool IsFull
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return docAccesser.Seed >= docAccesser.MaxDocId; }
        }

        /// <summary>
        /// Returns the live list, not a copy, so any caller that changes it changes this index's
        /// delete set and must keep it ascending.
        /// </summary>
        public List<int> Deletes
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return deletes; }
        }

        /// <summary>
        /// Only stores the analyzer and formatters; they reach the sub-accessors when
        /// CreateAccessors runs.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal IndexAccessor(IAnalyzer analyzer, IFormatter docFormatter, IFormatter indexDocInfoFormatter, IFormatter sequenceDocInfoFormatter)
        {
            this.analyzer = analyzer;
            this.docFormatter = docFormatter;
            this.indexDocInfoFormatter = indexDocInfoFormatter;
            this.sequenceDocInfoFormatter = sequenceDocInfoFormatter;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CreateAccessors()
        {
            docAccesser = accessorFactory.CreateDocumentAccesser(docFormatter);
            docAccesser.OwnerIndexAccessor = this;

            sequenceAccesser = accessorFactory.CreateSequenceAccesser(sequenceDocInfoFormatter);
            sequenceAccesser.OwnerIndexAccessor = this;

            bhsIndexAccesser = accessorFactory.CreateBHSIndexAccesser(analyzer, indexDocInfoFormatter);
            bhsIndexAccesser.OwnerIndexAccessor = this;

            bufIndexAccesser = accessorFactory.CreateBufferedIndexAccesser(analyzer, indexDocInfoFormatter);
            bufIndexAccesser.OwnerIndexAccessor = this;

            keyIndexAccesser = accessorFactory.CreateKeyIndexAccesser();
            keyIndexAccesser.OwnerIndexAccessor = this;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void New(IDirectory dir)
        {
            // Defaults to the widest id range, 0 up to Int32.MaxValue.
            New(dir, 0, Int32.MaxValue);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void New(IDirectory dir, int minDocId)
        {
            New(dir, minDocId, Int32.MaxValue);
        }

        [MethodImpl(MethodImplOptions.Synchronized | MethodImplOptions.NoInlining)]
        public void New(IDirectory dir, int minDocId, int maxDocId)
        {
            // Accessors are created before the directory is set, and each sub-accessor is then
            // initialized in that directory. The id range goes only to the document store.
            CreateAccessors();
            this.dir = dir;
            this.deletes = new List<int>();
            docAccesser.New(this.dir, minDocId, maxDocId);
            sequenceAccesser.New(this.dir);
            bhsIndexAccesser.New(this.dir);
            bufIndexAccesser.New(this.dir);
            keyIndexAccesser.New(this.dir);
            // Marked dirty even with no documents, so the first Flush writes the delete list, the
            // settings and all sub-accessors.
            flag = true;
        }

        [MethodImpl(MethodImplOptions.Synchronized | MethodImplOptions.NoInlining)]
        public void New(IDirectory dir,
            IDocumentAccessor da,
            IBufferedIndexAccessor ba, IBHSIndexAccessor ia,
            ISequenceAccessor sa, IKeyIndexAccessor ka,
            List<int> deletes)
        {
            // Adopts ready-made sub-accessors without calling New or Open on them and takes the
            // deletes list as given, which must already be ascending for the binary searches. Each
            // adopted accessor is re-pointed at this owner.
            this.dir = dir;
            this.deletes = deletes;
            this.docAccesser = da;
            this.bufIndexAccesser = ba;
            this.bhsIndexAccesser = ia;
            this.sequenceAccesser = sa;
            this.keyIndexAccesser = ka;
            this.docAccesser.OwnerIndexAccessor = this;
            this.bufIndexAccesser.OwnerIndexAccessor = this;
            this.bhsIndexAccesser.OwnerIndexAccessor = this;
            this.sequenceAccesser.OwnerIndexAccessor = this;
            this.keyIndexAccesser.OwnerIndexAccessor = this;
            flag = true;
        }

        [MethodImpl(MethodImplOptions.Synchronized | MethodImplOptions.NoInlining)]
        public void Open(IDirectory dir)
        {
            // Reopening builds new sub-accessors and discards any deletes held in memory, so the
            // lists read from the directory replace the current state.
            CreateAccessors();
            this.dir = dir;
            this.deletes = new List<int>();
            using (Stream st = this.dir.Open("8QRP5h0MZ1QB"))
            using (StreamReader sr = new StreamReader(st, Encoding.UTF8))
            {
                // Reads one id per line until Peek reports the end of the stream. Ids keep file
                // order and are not re-sorted, so the file must already be ascending.
                while (sr.Peek() > 0)
                {
                    deletes.Add(Convert.ToInt32(sr.ReadLine()));
                }
            }
            // The settings file is optional. When present, its first line is the dump size and its
            // second the dump document count, the same order Flush writes them; int.Parse throws
            // on a malformed line.
            if (this.dir.Exists("7oY8UzIufGBC"))
            {
                using (Stream st = this.dir.Open("ca9Z8x2IGI31"))
                using (StreamReader sr = new StreamReader(st, Encoding.UTF8))
                {
                    dumpsize = int.Parse(sr.ReadLine());
                    dumpdocs = int.Parse(sr.ReadLine());
                }
            }
            // The flag is not set here, so a Flush straight after Open writes nothing until
            // something changes.
            docAccesser.Open(this.dir);
            sequenceAccesser.Open(this.dir);
            bhsIndexAccesser.Open(this.dir);
            bufIndexAccesser.Open(this.dir);
            keyIndexAccesser.Open(this.dir);
        }

        [MethodImpl(MethodImplOptions.Synchronized | MethodImplOptions.NoInlining)]
        public void Add(Document doc)
        {
            // The BHS index is not given the document directly; its postings arrive only when Dump
            // moves whole keywords out of the buffered index.
            docAccesser.Add(doc);
            bufIndexAccesser.Add(doc);
            sequenceAccesser.Add(doc);
            currentDocs++;
            // Each call hands the key index the complete key sets of both keyword indexes, not
            // only the keywords of the new document.
            keyIndexAccesser.Add(bufIndexAccesser.AllKeys);
            keyIndexAccesser.Add(bhsIndexAccesser.AllKeys);
            // With dumpdocs 100, the 100th Add since the last dump runs Dump and resets the
            // counter, so the 200th triggers the next one.
            if (currentDocs >= dumpdocs)
            {
                this.Dump();
                currentDocs = 0;
            }
            flag = true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Delete(Document doc)
        {
            Delete(doc.Id);
        }

        [MethodImpl(MethodImplOptions.Synchronized | MethodImplOptions.NoInlining)]
        public void Delete(int docId)
        {
            // Inserts at the position the helper returns, which keeps the list in the ascending
            // order that the binary searches need. No sub-accessor is touched: the document stays
            // stored and is only hidden from queries until Optimize.
            int index = BinarySearchHelper.GetItemIndex(deletes, docId);
            deletes.Insert(index, docId);
            flag = true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Undelete(Document doc)
        {
            Undelete(doc.Id);
        }

        [MethodImpl(MethodImplOptions.Synchronized | MethodImplOptions.NoInlining)]
        public void Undelete(int docId)
        {
            // A non-negative index means the id is present, and removing it makes the document
            // visible again; an id that is not in the list raises ArgumentOutOfRangeException.
            int index = BinarySearchHelper.Search(deletes, docId);
            if (index >= 0)
            {
                deletes.RemoveAt(index);
                flag = true;
            }
            else
            {
                throw new ArgumentOutOfRangeException("k4g9LZNTAufARx14a9qU");
            }
        }

        [MethodImpl(MethodImplOptions.Synchronized | MethodImplOptions.NoInlining)]
        public void UndeleteAll()
        {
            // Brings back every soft-deleted document that Optimize has not already removed from
            // storage.
            deletes.Clear();
            flag = true;
        }

        [MethodImpl(MethodImplOptions.Synchronized | MethodImplOptions.NoInlining)]
        public void Optimize()
        {
            // Each deleted id is fetched first because the buffered, sequence and BHS indexes
            // remove by Document, and the store removes it last. Ids with no stored document are
            // skipped, and the deletes list is left as it is, so the ids stay hidden.
            foreach (int docid in deletes)
            {
                Document doc = docAccesser.SelectDoc(docid);
                if (doc != null)
                {
                    bufIndexAccesser.Delete(doc);
                    sequenceAccesser.Delete(doc);
                    bhsIndexAccesser.Delete(doc);
                    docAccesser.Delete(doc);
                    flag = true;
                }
            }
        }

        [MethodImpl(MethodImplOptions.Synchronized | MethodImplOptions.NoInlining)]
        public void Flush()
        {
            // Does nothing when clean. Dump runs first so that keywords reaching dumpsize move to
            // the BHS index before the sub-accessors write their state.
            if (flag)
            {
                Dump();
                using (Stream s = dir.New("UY0u0CUBr0ou", true))
                using (StreamWriter sw = new StreamWriter(s, Encoding.UTF8))
                {
                    // One id per line in list order, which Open reads back with one
                    // Convert.ToInt32 per line.
                    foreach (int docid in deletes)
                    {
                        sw.WriteLine(docid);
                    }
                }
                using (Stream s = dir.New("HhppFTO5quEP", true))
                using (StreamWriter sw = new StreamWriter(s, Encoding.UTF8))
                {
                    // Dump size first, then dump document count, the order Open parses them in.
                    sw.WriteLine(DumpSize);
                    sw.WriteLine(DumpDocs);
                }
                // Every sub-accessor writes before the directory itself is flushed, and the flag
                // is cleared only after all of these calls return.
                bufIndexAccesser.Flush();
                docAccesser.Flush();
                bhsIndexAccesser.Flush();
                sequenceAccesser.Flush();
                keyIndexAccesser.Flush();
                dir.Flush();
                flag = false;
            }
        }

        [MethodImpl(MethodImplOptions.Synchronized | MethodImplOptions.NoInlining)]
        public void Close()
        {
            // Optimize runs first and marks the index dirty if it removed anything, so the Flush
            // that follows saves the compacted state before the sub-accessors close. The directory
            // stays open here.
            Optimize();
            Flush();
            docAccesser.Close();
            bufIndexAccesser.Close();
            bhsIndexAccesser.Close();
            sequenceAccesser.Close();
            keyIndexAccesser.Close();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Close(bool closeDir)
        {
            // The directory is closed only on request, leaving it usable by a caller that still
            // needs it.
            Close();
            if (closeDir)
            {
                dir.Close();
            }
        }

        /// <summary>
        /// Keyword lookups go straight to the key index and return keywords, not documents, so no
        /// delete filtering applies.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized | MethodImplOptions.NoInlining)]
        public List<string> SelectPrefixKeyword(string prefix)
        {
            return keyIndexAccesser.SelectPrefix(prefix);
        }

        [MethodImpl(MethodImplOptions.Synchronized | MethodImplOptions.NoInlining)]
        public List<string> SelectPostfixKeyword(string postfix)
        {
            return keyIndexAccesser.SelectPostfix(postfix);
        }

        [MethodImpl(MethodImplOptions.Synchronized | MethodImplOptions.NoInlining)]
        public List<string> SelectWildcardKeyword(string wildcard)
        {
            return keyIndexAccesser.SelectWildcard(wildcard);
        }
        [MethodImpl(MethodImplOptions.Synchronized | MethodImplOptions.NoInlining)]
        public List<string> SelectRegexKeyword(string pattern)
        {
            return keyIndexAccesser.SelectRegex(pattern);
        }
        [MethodImpl(MethodImplOptions.Synchronized | MethodImplOptions.NoInlining)]
        public List<string> SelectRegexKeyword(string pattern, RegexOptions options)
        {
            return keyIndexAccesser.SelectRegex(pattern, options);
        }

        [MethodImpl(MethodImplOptions.Synchronized | MethodImplOptions.NoInlining)]
        public List<string> GetKeywords()
        {
            return keyIndexAccesser.GetKeywords();
        }

        [MethodImpl(MethodImplOptions.Synchronized | MethodImplOptions.NoInlining)]
        public Document SelectDoc()
        {
            // Returns the document at position 0 of the store, or null when the store is empty.
            // Unlike the other overloads it does not check the deletes list.
            if (docAccesser.DocCount > 0)
            {
                return docAccesser[0];
            }
            else
            {
                return null;
            }
        }

        [MethodImpl(MethodImplOptions.Synchronized | MethodImplOptions.NoInlining)]
        public Document SelectDoc(int docId)
        {
            // BinarySearch returns a negative value when the id is absent from the sorted deletes
            // list, that is, when the document is live.
            if (deletes.BinarySearch(docId) < 0)
            {
                return docAccesser.SelectDoc(docId);
            }
            else
            {
                return null;
            }
        }

        [MethodImpl(MethodImplOptions.Synchronized | MethodImplOptions.NoInlining)]
        public List<Document> SelectDoc(int[] docIds)
        {
            // Deleted documents are removed from the fetched list in place before it is returned.
            List<Document> list = docAccesser.SelectDoc(docIds);
            return this.CompressList(list);
        }

        [MethodImpl(MethodImplOptions.Synchronized | MethodImplOptions.NoInlining)]
        public Document SelectDoc(int docId, IFormatter formatter)
        {
            if (deletes.BinarySearch(docId) < 0)
            {
                return docAccesser.SelectDoc(docId, formatter);
            }
            else
            {
                return null;
            }
        }

        [MethodImpl(MethodImplOptions.Synchronized | MethodImplOptions.NoInlining)]
        public List<SequenceDocInfo> SelectSequence(string fieldname, object value)
        {
            // All the list overloads below pass their arguments to the sequence accessor unchanged
            // and then drop entries whose DocId is soft-deleted, so a length limit is applied
            // before filtering and the result may be shorter.
            List<SequenceDocInfo> list = sequenceAccesser.SelectSequence(fieldname, value);
            return this.CompressList(list);
        }

        [MethodImpl(MethodImplOptions.Synchronized | MethodImplOptions.NoInlining)]
        public List<SequenceDocInfo> SelectSequence(string fieldname, object min, object max)
        {
            List<SequenceDocInfo> list = sequenceAccesser.SelectSequence(fieldname, min, max);
            return this.CompressList(list);
        }

        [MethodImpl(MethodImplOptions.Synchronized | MethodImplOptions.NoInlining)]
        public List<SequenceDocInfo> SelectSequence(string fieldname, object min, object max, bool asc, int length)
        {
            List<SequenceDocInfo> list = sequenceAccesser.SelectSequence(fieldname, min, max, asc, length);
            return this.CompressList(list);
        }

        [MethodImpl(MethodImplOptions.Synchronized | MethodImplOptions.NoInlining)]
        public List<SequenceDocInfo> SelectSequence(string fieldname, object min, object max, bool asc)
        {
            List<SequenceDocInfo> list = sequenceAccesser.SelectSequence(fieldname, min, max, asc);
            return this.CompressList(list);
        }

        [MethodImpl(MethodImplOptions.Synchronized | MethodImplOptions.NoInlining)]
        public List<SequenceDocInfo> SelectSequence(string fieldname, object min, object max, int length)
        {
            List<SequenceDocInfo> list = sequenceAccesser.SelectSequence(fieldname, min, max, length);
            return this.CompressList(list);
        }

        [MethodImpl(MethodImplOptions.Synchronized | MethodImplOptions.NoInlining)]
        public List<SequenceDocInfo> SelectSequence(string fieldname, params int[] docIds)
        {
            List<SequenceDocInfo> list = sequenceAccesser.SelectSequence(fieldname, docIds);
            return this.CompressList(list);
        }

        [MethodImpl(MethodImplOptions.Synchronized | MethodImplOptions.NoInlining)]
        public SequenceDocInfo SelectSequence(string fieldname, int docId)
        {
            SequenceDocInfo info;
            // A single entry is returned only when its DocId is not in the deletes list; otherwise
            // the result is null.
            info = sequenceAccesser.SelectSequence(fieldname, docId);
            if (!this.ContainsDelete(info.DocId))
            {
                return info;
            }
            else
            {
                return null;
            }
        }

        [MethodImpl(MethodImplOptions.Synchronized | MethodImplOptions.NoInlining)]
        public List<IndexDocInfo> SelectIndex(string fieldname, string keyword)
        {
            // A keyword can have postings in both indexes, older ones moved to BHS by Dump and
            // newer ones still buffered, so both are merged and sorted by the ordering of
            // IndexDocInfo before deleted ids are removed.
            List<IndexDocInfo> list = new List<IndexDocInfo>();
            List<IndexDocInfo> docs1 = bufIndexAccesser.SelectIndex(fieldname, keyword);
            List<IndexDocInfo> docs2 = bhsIndexAccesser.SelectIndex(fieldname, keyword);
            if (docs1 != null) { list.AddRange(docs1); }
            if (docs2 != null) { list.AddRange(docs2); } 
            list.Sort();
            return this.CompressList(list);
        }

        [MethodImpl(MethodImplOptions.Synchronized | MethodImplOptions.NoInlining)]
        public List<IndexDocInfo> SelectIndex(string fieldname, string keyword, int length)
        {
            List<IndexDocInfo> docs1 = bufIndexAccesser.SelectIndex(fieldname, keyword, length);
            // When the buffered index alone supplies length entries, the BHS index is not queried.
            // The copy keeps CompressList, which removes in place, from altering the list the
            // buffered accessor returned.
            if (docs1 != null && docs1.Count == length)
            {
                //全部找到
                return this.CompressList(new List<IndexDocInfo>(docs1));
            }
            else
            {
                //未找全部
                if (docs1 != null)
                {
                    // Only the shortfall is asked of the BHS index: for length 10 and 4 buffered
                    // hits, 6 are requested. Buffered entries come first, with no sort, and
                    // deleted ids are removed after the counts, so fewer than length may come
                    // back.
                    length -= docs1.Count;
                }
                List<IndexDocInfo> docs2 = bhsIndexAccesser.SelectIndex(fieldname, keyword,length);
                List<IndexDocInfo> list = new List<IndexDocInfo>();
                if (docs1 != null) { list.AddRange(docs1); }
                if (docs2 != null) { list.AddRange(docs2); } 
                return this.CompressList(list);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Dump()
        {
            ConsoleHelper.WriteTitle("gLjaZLz2rLz8AzDGm5gH");
            foreach (string fieldname in bufIndexAccesser.FieldNames)
            {
                // Keywords are collected and deleted only after the key loop, so the buffered keys
                // do not change while they are being enumerated.
                List<string> dumpedKeywords = new List<string>();
                foreach (string key in bufIndexAccesser.GetKeys(fieldname))
                {
                    string keyword = key;
                    List<IndexDocInfo> docs = bufIndexAccesser.SelectIndex(fieldname, keyword);
                    // With dumpsize 10, a keyword holding 12 postings moves to the BHS index as a
                    // whole, while one holding 9 stays buffered.
                    if (docs.Count >= dumpsize)
                    {
                        bhsIndexAccesser.Add(fieldname, keyword, docs);
                        dumpedKeywords.Add(keyword);
                    }
                }
                // Reports on the console how many keywords of this field were moved.
                ConsoleHelper.WriteKeyValue(fieldname, dumpedKeywords.Count);
                foreach (string key in dumpedKeywords)
                {
                    string keyword = key;
                    bufIndexAccesser.Delete(fieldname, keyword);
                }
            }
            ConsoleHelper.WriteLine("hdk9tRwRTiAdeem128Qu");
            // A full garbage collection is forced after every dump, both the automatic ones from
            // Add and those run by Flush.
            GC.Collect();
        }

        [MethodImpl(MethodImplOptions.Synchronized | MethodImplOptions.NoInlining)]
        public void Analyse()
        {
            ConsoleHelper.WriteTitle("rYD9jchwSLzphvLLaxu5");
            // Writes this index's own figures to the console first, then has each sub-accessor
            // report its own.
            ConsoleHelper.WriteKeyValue("RlLXdZ9y24tadsE2XsDE", this.DocCount);
            ConsoleHelper.WriteKeyValue("qdmCU3Wf80x5E6TvHGWg", this.Seed);
            ConsoleHelper.WriteKeyValue("BPKvTr5YgNLr06FKDEap", this.IsFull);
            ConsoleHelper.WriteKeyValue("dad7mgrwlOLsC6TcrLhd", this.DumpSize);
            ConsoleHelper.WriteKeyValue("hlKlT4RYzZMoEJlZnobo", string.Format("zbHvJoN6uVhy15SK6hpm", this.MinDocId, this.MaxDocId));
            docAccesser.Analyse();
            bufIndexAccesser.Analyse();
            bhsIndexAccesser.Analyse();
            sequenceAccesser.Analyse();
            keyIndexAccesser.Analyse();
            ConsoleHelper.WriteLine();
        }

        [MethodImpl(MethodImplOptions.Synchronized | MethodImplOptions.NoInlining)]
        public int CompareTo(object obj)
        {
            // The argument is cast with as and compared through its document accessor, so ordering
            // between indexes follows the ordering between their document stores.
            return docAccesser.CompareTo((obj as IIndexAccessor).DocAccesser);
        }

        [MethodImpl(MethodImplOptions.Synchronized | MethodImplOptions.NoInlining)]
        private Boolean ContainsDelete(int docId)
        {
            // Binary search on the ascending deletes list; a non-negative index means the id is
            // soft-deleted.
            if (deletes.BinarySearch(docId) >= 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        [MethodImpl(MethodImplOptions.Synchronized | MethodImplOptions.NoInlining)]
        private List<Document> CompressList(List<Document> list)
        {
            // Filters in place and returns the same list. After a removal, i steps back so the
            // element that shifted into slot i is still checked: for ids [3, 5, 7] with 5 deleted,
            // 5 is removed at i = 1, i returns to 0, and the next pass checks 7 at index 1.
            for (int i = 0; i < list.Count; i++)
            {
                if (deletes.BinarySearch(list[i].Id) >= 0)
                {
                    list.RemoveAt(i);
                    i--;
                }
            }
            return list;
        }

        [MethodImpl(MethodImplOptions.Synchronized | MethodImplOptions.NoInlining)]
        private List<SequenceDocInfo> CompressList(List<SequenceDocInfo> list)
        {
            // Same in-place filter as the Document overload, keyed on DocId.
            for (int i = 0; i < list.Count; i++)
            {
                if (deletes.BinarySearch(list[i].DocId) >= 0)
                {
                    list.RemoveAt(i);
                    i--;
                }
            }
            return list;
        }

        [MethodImpl(MethodImplOptions.Synchronized | MethodImplOptions.NoInlining)]
        private List<IndexDocInfo> CompressList(List<IndexDocInfo> list)
        {
            // Same in-place filter, keyed on DocId. When the input was sorted, as SelectIndex
            // sorts it, the result stays sorted.
            for (int i = 0; i < list.Count; i++)
            {
                if (deletes.BinarySearch(list[i].DocId) >= 0)
                {
                    list.RemoveAt(i);
                    i--;
                }
            }
            return list;
        }
    }
}
