using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Runtime.Serialization;

using Zendarel.Helpers;
using Zendarel.Documents;
using Zendarel.Analysis;
using Zendarel.Index.Formatters;
using Zendarel.IO;

namespace Zendarel.Index.Accessors
{
    /// <summary>
    /// The accessor of Index.
    /// </summary>
    sealed class IndexAccessor : IIndexAccessor, IComparable
    {
        #region filenames
        const string DUMPS_FILENAME = "dump.ini";
        const string DELETES_FILENAME = "deletes.idx";
        #endregion

        #region local
        AccessorFactory factory;
        int dumpSize;
        int dumpDocs;
        int docs;
        IAnalyzer analyzer;
        IDocumentAccessor docAccessor;
        ISequenceAccessor seqAccessor;
        IBHSIndexAccessor indexAccessor;
        IBufferedIndexAccessor bufIndexAccessor;
        IKeyIndexAccessor keyAccessor;
        IDirectory dir;
        IFormatter docFormatter;
        IFormatter indexDocInfoFormatter;
        IFormatter sequenceDocInfoFormatter;
        /// <summary>
        /// DocIds marked deleted, kept in ascending order. A marked document is hidden from every
        /// Select call but stays stored until Optimize, which removes the document and its id.
        /// </summary>
        List<int> deletes;
        bool dirty;
        #endregion

        #region properties
        public IDocumentAccessor DocAccesser { get { return docAccessor; } }
        public ISequenceAccessor SeqAccesser { get { return seqAccessor; } }
        public IBHSIndexAccessor BHSIdxAccesser { get { return indexAccessor; } }
        public IBufferedIndexAccessor BufIdxAccesser { get { return bufIndexAccessor; } }
        public IKeyIndexAccessor KeyAccesser { get { return keyAccessor; } }
        /// <summary>
        /// Setting either value marks the index dirty, so the next Flush rewrites dump.ini with it.
        /// </summary>
        public int DumpSize { get { lock (this) return dumpSize; } set { lock (this) { dumpSize = value; dirty = true; } } }
        public int DumpDocs { get { lock (this) return dumpDocs; } set { lock (this) { dumpDocs = value; dirty = true; } } }
        public IDirectory Directory { get { return dir; } }
        public int DocCount { get { return docAccessor.DocCount; } }
        /// <summary>
        /// With the default range of 0 to int.MaxValue, this is int.MaxValue. It is the size of the
        /// id range, not the number of documents stored.
        /// </summary>
        public int Capacity { get { return docAccessor.MaxDocId - docAccessor.MinDocId; } }
        public int Seed { get { return docAccessor.Seed; } }
        public int MinDocId { get { return docAccessor.MinDocId; } }
        public int MaxDocId { get { return docAccessor.MaxDocId; } }
        public List<string> IndexFieldNames
        {
            get
            {
                // Buffered field names come first, then persisted names not already listed, so
                // each name appears once.
                List<string> fieldnames = new List<string>();
                fieldnames.AddRange(bufIndexAccessor.FieldNames);
                foreach (string fieldname in indexAccessor.FieldNames)
                    if (!fieldnames.Contains(fieldname))
                        fieldnames.Add(fieldname);
                return fieldnames;
            }
        }
        public List<string> SortFieldNames { get { return seqAccessor.FieldNames; } }
        /// <summary>
        /// The index counts as full once the next id seed has reached MaxDocId.
        /// </summary>
        public bool IsFull { get { return (docAccessor.Seed >= docAccessor.MaxDocId); } }
        public List<int> Deletes { get { return deletes; } }
        #endregion

        #region constructor
        /// <summary>
        /// Initialize an instance of IndexAccessor with necessary information.
        /// </summary>
        /// <param name="analyzer">The analyzer used with the index.</param>
        /// <param name="docFormatter">The formatter used to serialize Documents.</param>
        /// <param name="indexDocInfoFormatter">The formatter used to serialize IndexDocInfos.</param>
        /// <param name="sequenceDocInfoFormatter">The formatter used to serialize SequenceDocInfos.</param>
        internal IndexAccessor(IAnalyzer analyzer, IFormatter docFormatter, IFormatter indexDocInfoFormatter, IFormatter sequenceDocInfoFormatter)
        {
            this.factory = new StandardAccessorFactory();
            //default values
            this.dumpSize = 10;
            this.dumpDocs = 100;
            this.docs = 0;
            this.dirty = false;
            //passed-in values
            this.analyzer = analyzer;
            this.docFormatter = docFormatter;
            this.indexDocInfoFormatter = indexDocInfoFormatter;
            this.sequenceDocInfoFormatter = sequenceDocInfoFormatter;
        }

        /// <summary>
        /// Initialize an instance of IndexAccessor with the standard formatters.
        /// </summary>
        /// <param name="analyzer">The analyzer used with the index.</param>
        internal IndexAccessor(IAnalyzer analyzer)
            : this(analyzer, DocumentFormatterFactory.CreateDocumentFormatter(), new IndexDocInfoFormatter(), new SequenceDocInfoFormatter())
        {
        }

        /// <summary>
        /// Initialize the main accessors with necessary information.
        /// </summary>
        void InitAccessors()
        {
            this.docAccessor = factory.CreateDocumentAccesser(this.docFormatter);
            // Each sub-accessor is given this instance as its owner right after it is created,
            // before New or Open is called on it.
            docAccessor.OwnerIndexAccessor = this;
            this.seqAccessor = factory.CreateSequenceAccesser(this.sequenceDocInfoFormatter);
            seqAccessor.OwnerIndexAccessor = this;
            this.indexAccessor = factory.CreateBHSIndexAccesser(this.analyzer, this.indexDocInfoFormatter);
            indexAccessor.OwnerIndexAccessor = this;
            this.bufIndexAccessor = factory.CreateBufferedIndexAccesser(this.analyzer, this.indexDocInfoFormatter);
            bufIndexAccessor.OwnerIndexAccessor = this;
            this.keyAccessor = factory.CreateKeyIndexAccesser();
            keyAccessor.OwnerIndexAccessor = this;
        }
        #endregion

        #region ready
        /// <summary>
        /// Create a index at specified directory with MinDocId=0, MaxDocId=int.MaxValue.
        /// </summary>
        /// <param name="dir">The directory used to create the index, should be empty.</param>
        public void New(IDirectory dir)
        {
            // Uses the widest range, from 0 to int.MaxValue.
            New(dir, 0, int.MaxValue);
        }

        /// <summary>
        /// Create a index at specified directory with MinDocId=minDocId, MaxDocId=int.MaxValue.
        /// </summary>
        /// <param name="dir">The directory used to create the index, should be empty.</param>
        /// <param name="minDocId">The minimal DocId to be used.</param>
        public void New(IDirectory dir, int minDocId)
        {
            New(dir, minDocId, int.MaxValue);
        }

        /// <summary>
        /// Create a index at specified directory.
        /// </summary>
        /// <param name="dir">The directory used to create the index, should be empty.</param>
        /// <param name="minDocId">The minimal DocId to be used.</param>
        /// <param name="maxDocId">The maximal DocId to be used.</param>
        public void New(IDirectory dir, int minDocId, int maxDocId)
        {
            lock (this)
            {
                // Fresh accessors are created on every New or Open, so any accessors from an
                // earlier use of this instance are replaced, not reused.
                this.InitAccessors();
                this.dir = dir;
                this.deletes = new List<int>();

                docAccessor.New(this.dir, minDocId, maxDocId);
                seqAccessor.New(this.dir);
                indexAccessor.New(this.dir);
                bufIndexAccessor.New(this.dir);
                keyAccessor.New(this.dir);

                dirty = true;
            }
        }

        /// <summary>
        /// Create a index using specified information.
        /// </summary>
        /// <param name="dir">The directory of index.</param>
        /// <param name="da">The main accessor.</param>
        /// <param name="ba">The partitions accessor.</param>
        /// <param name="ia">The persisted partitons accessor.</param>
        /// <param name="sa">The sortfields accessor.</param>
        /// <param name="ka">The keywords accessor.</param>
        /// <param name="deletes">The deleted Documents.</param>
        public void New(IDirectory dir, IDocumentAccessor da,
            IBufferedIndexAccessor ba, IBHSIndexAccessor ia, ISequenceAccessor sa, IKeyIndexAccessor ka, List<int> deletes)
        {
            lock (this)
            {
                this.dir = dir;
                // The list is taken as given, not copied, and must already be in ascending order.
                // The accessors are used as passed in, so InitAccessors is not called here.
                this.deletes = deletes;
                this.docAccessor = da;
                this.bufIndexAccessor = ba;
                this.indexAccessor = ia;
                this.seqAccessor = sa;
                this.keyAccessor = ka;
                docAccessor.OwnerIndexAccessor = this;
                bufIndexAccessor.OwnerIndexAccessor = this;
                indexAccessor.OwnerIndexAccessor = this;
                seqAccessor.OwnerIndexAccessor = this;
                keyAccessor.OwnerIndexAccessor = this;

                dirty = true;
            }
        }

        /// <summary>
        /// Open a index at specified directory.
        /// </summary>
        /// <param name="dir">The directory holding the index.</param>
        public void Open(IDirectory dir)
        {
            lock (this)
            {
                this.InitAccessors();
                this.dir = dir;
                this.deletes = new List<int>();
                // The deletes file has no existence check and must be present, while dump.ini is
                // optional. Without dump.ini, the constructor defaults of 10 and 100 stay in
                // effect.
                using (Stream stream = this.dir.Open(DELETES_FILENAME))
                using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
                    while (reader.Peek() > 0)
                        deletes.Add(Convert.ToInt32(reader.ReadLine()));
                if (this.dir.Exists(DUMPS_FILENAME))
                    using (Stream stream = this.dir.Open(DUMPS_FILENAME))
                    using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
                    {
                        dumpSize = int.Parse(reader.ReadLine());
                        dumpDocs = int.Parse(reader.ReadLine());
                    }

                docAccessor.Open(this.dir);
                seqAccessor.Open(this.dir);
                indexAccessor.Open(this.dir);
                bufIndexAccessor.Open(this.dir);
                keyAccessor.Open(this.dir);
            }
        }
        #endregion

        #region actions
        /// <summary>
        /// Add a new Document into the index.
        /// </summary>
        /// <param name="doc">The Document to add.</param>
        public void Add(Document doc)
        {
            lock (this)
            {
                docAccessor.Add(doc);

                bufIndexAccessor.Add(doc);
                seqAccessor.Add(doc);
                docs++;
                // The keyword accessor is given the full key set of both the buffered and the
                // persisted index on every add, not just this document's words.
                keyAccessor.Add(bufIndexAccessor.AllKeys);
                keyAccessor.Add(indexAccessor.AllKeys);

                // docs counts documents added since the last dump and is not saved. It starts at 0
                // after Open, so a fresh run waits another dumpDocs additions (default 100) before
                // dumping.
                if (docs >= dumpDocs)
                {
                    Dump();
                    docs = 0;
                }
                // dirty is set after any dump, so the next Flush still writes the deletes file,
                // dump.ini and every accessor.
                dirty = true;
            }
        }

        /// <summary>
        /// Delete a Document from the index.
        /// </summary>
        /// <param name="doc">The Document to delete.</param>
        public void Delete(Document doc)
        {
            Delete(doc.Id);
        }

        /// <summary>
        /// Delete a Document from the index.
        /// </summary>
        /// <param name="docId">The DocId of the Document to delete.</param>
        public void Delete(int docId)
        {
            lock (this)
            {
                // The deleted DocIds must stay in ascending order, because every lookup against
                // this list uses List.BinarySearch, which only gives correct answers on a sorted
                // list. Insert at the position the helper returns, never append, and only once.
                if (deletes.BinarySearch(docId) >= 0)
                    return;
                int index = BinarySearchHelper.GetItemIndex(deletes, docId);
                deletes.Insert(index, docId);
                dirty = true;
            }
        }

        /// <summary>
        /// Undelete a Document from the index.
        /// </summary>
        /// <param name="doc">The Document to undelete.</param>
        public void Undelete(Document doc)
        {
            Undelete(doc.Id);
        }

        /// <summary>
        /// Undelete a Document from the index.
        /// </summary>
        /// <param name="docId">The DocId of the Document to undelete.</param>
        public void Undelete(int docId)
        {
            lock (this)
            {
                int index = BinarySearchHelper.Search(deletes, docId);
                if (index >= 0)
                {
                    deletes.RemoveAt(index);
                    dirty = true;
                }
                else
                    throw new ArgumentOutOfRangeException("Doc not deleted yet.");
            }
        }

        /// <summary>
        /// Undelete all deleted Documents.
        /// </summary>
        public void UndeleteAll()
        {
            lock (this)
            {
                deletes.Clear();
                dirty = true;
            }
        }

        /// <summary>
        /// Actually removed deleted Documents.
        /// </summary>
        public void Optimize()
        {
            lock (this)
            {
                foreach (int docId in this.deletes.ToArray())
                {
                    // A null result means the store no longer has this DocId, for example after an
                    // earlier Optimize, so that id is skipped.
                    Document doc = docAccessor.SelectDoc(docId);
                    if (doc != null)
                    {
                        bufIndexAccessor.Delete(doc);
                        seqAccessor.Delete(doc);
                        indexAccessor.Delete(doc);
                        // The document store is deleted from last. The Document object used by the
                        // other accessors was read from it before any removal began.
                        docAccessor.Delete(doc);
                        deletes.Remove(docId);
                        dirty = true;
                    }
                }
            }
        }

        /// <summary>
        /// Flush all pending changes, if exists.
        /// </summary>
        public void Flush()
        {
            lock (this)
            {
                // Nothing is written unless something has set dirty since the last flush. Setting
                // DumpSize or DumpDocs counts as a change.
                if (dirty)
                {
                    // Dump runs first, so partitions that have reached dumpSize are moved before
                    // any accessor is flushed.
                    Dump();
                    // The deletes file is rewritten in full, one DocId per line in list order.
                    // Open relies on this format and on the ascending order being kept.
                    using (Stream stream = dir.New(DELETES_FILENAME, true))
                    using (StreamWriter writer = new StreamWriter(stream, Encoding.UTF8))
                        foreach (int docId in deletes)
                            writer.WriteLine(docId);

                    using (Stream stream = dir.New(DUMPS_FILENAME, true))
                    using (StreamWriter writer = new StreamWriter(stream, Encoding.UTF8))
                    {
                        // The properties lock again. This is allowed because a monitor can be
                        // re-entered by the thread that already holds it.
                        writer.WriteLine(this.DumpSize);
                        writer.WriteLine(this.DumpDocs);
                    }

                    bufIndexAccessor.Flush();
                    docAccessor.Flush();
                    indexAccessor.Flush();
                    seqAccessor.Flush();
                    keyAccessor.Flush();
                    dir.Flush();
                    dirty = false;
                }
            }
        }

        /// <summary>
        /// Close the index.
        /// </summary>
        public void Close()
        {
            lock (this)
            {
                // Optimize runs before Flush so that removals of deleted documents are included in
                // the final write. Both calls re-enter the lock already held here.
                Optimize();
                Flush();

                docAccessor.Close();
                bufIndexAccessor.Close();
                indexAccessor.Close();
                seqAccessor.Close();
                keyAccessor.Close();
            }
        }

        /// <summary>
        /// Close the index.
        /// </summary>
        /// <param name="closeDir">If it's true, the directory is also closed.</param>
        public void Close(bool closeDir)
        {
            Close();
            if (closeDir)
            {
                // The directory is closed only after Close has flushed and closed every accessor
                // that writes through it.
                dir.Close();
            }
        }

        /// <summary>
        /// Select all keywords with prefix.
        /// </summary>
        /// <param name="prefix">The prefix used to select.</param>
        /// <returns>All keywords with prefix.</returns>
        public List<string> SelectPrefixKeyword(string prefix)
        {
            lock (this)
            {
                return keyAccessor.SelectPrefix(prefix);
            }
        }

        /// <summary>
        /// Select all keywords with postfix.
        /// </summary>
        /// <param name="postfix">The postfix used to select.</param>
        /// <returns>All keywords with postfix.</returns>
        public List<string> SelectPostfixKeyword(string postfix)
        {
            lock (this)
            {
                return keyAccessor.SelectPostfix(postfix);
            }
        }

        /// <summary>
        /// Select all keywords with wild card.
        /// </summary>
        /// <param name="wildcard">The wild card used to select.
        /// <see cref="WildcardPatternHelper"/></param>
        /// <returns>All keywords matching the wild card.</returns>
        public List<string> SelectWildcardKeyword(string wildcard)
        {
            lock (this)
            {
                return keyAccessor.SelectWildcard(wildcard);
            }
        }

        /// <summary>
        /// Select all keywords matching the regular expression pattern.
        /// </summary>
        /// <param name="pattern">The regular expression used to select.</param>
        /// <returns>All keywords matching the pattern.</returns>
        public List<string> SelectRegexKeyword(string pattern)
        {
            lock (this)
            {
                return keyAccessor.SelectRegex(pattern);
            }
        }

        /// <summary>
        /// Select all keywords matching the regular expression pattern.
        /// </summary>
        /// <param name="pattern">The regular expression used to select.</param>
        /// <param name="options">Options used when using the regular expression.</param>
        /// <returns>All keywords matching the pattern.</returns>
        public List<string> SelectRegexKeyword(string pattern, RegexOptions options)
        {
            lock (this)
            {
                return keyAccessor.SelectRegex(pattern, options);
            }
        }

        /// <summary>
        /// Get all keywords in the index.
        /// </summary>
        /// <returns>All keywords in the index.</returns>
        public List<string> GetKeywords()
        {
            lock (this)
            {
                return keyAccessor.GetKeywords();
            }
        }

        /// <summary>
        /// Select a Document from the begining of the index.
        /// </summary>
        /// <returns>The Document selected.</returns>
        public Document SelectDoc()
        {
            lock (this)
            {
                if (docAccessor.DocCount > 0)
                    return docAccessor[0];
                return null;
            }
        }

        /// <summary>
        /// Select a Document from the index by its DocId.
        /// </summary>
        /// <param name="docId">The DocId of the Document selected.</param>
        /// <returns>The Document selected.</returns>
        public Document SelectDoc(int docId)
        {
            lock (this)
            {
                // A DocId found in the deletes list reads as missing (null) even though the
                // document is still stored.
                if (deletes.BinarySearch(docId) < 0)
                    return docAccessor.SelectDoc(docId);
                return null;
            }
        }

        /// <summary>
        /// Select a series of Documents by their DocIds.
        /// </summary>
        /// <param name="docIds">An array of DocIds.</param>
        /// <returns>List of Documents selected.</returns>
        public List<Document> SelectDoc(int[] docIds)
        {
            lock (this)
            {
                List<Document> docs = docAccessor.SelectDoc(docIds);
                return TrimWithDeletes(docs);
            }
        }

        /// <summary>
        /// Select a Document from the index by its DocId, using special Formatter.
        /// </summary>
        /// <param name="docId">The DocId of the Document selected.</param>
        /// <param name="formatter">The Formatter used to deserialize the Document.</param>
        /// <returns>The Document selected.</returns>
        public Document SelectDoc(int docId, IFormatter formatter)
        {
            lock (this)
            {
                if (deletes.BinarySearch(docId) < 0)
                    return docAccessor.SelectDoc(docId, formatter);
                return null;
            }
        }

        /// <summary>
        /// Select SequenceDocInfos of Documents in the index by its field.
        /// </summary>
        /// <param name="fieldname">The field of sequence.</param>
        /// <param name="value">The value of sequence.</param>
        /// <returns>The SequenceDocInfos selected.</returns>
        public List<SequenceDocInfo> SelectSequence(string fieldname, object value)
        {
            lock (this)
            {
                List<SequenceDocInfo> docInfos = seqAccessor.SelectSequence(fieldname, value);
                return TrimWithDeletes(docInfos);
            }
        }

        /// <summary>
        /// Select SequenceDocInfos of Documents in the index by its field. They are sorted ascending.
        /// </summary>
        /// <param name="fieldname">The field of sequence.</param>
        /// <param name="min">The minimal value of sequence.</param>
        /// <param name="max">The maximal value of sequence.</param>
        /// <returns>The SequenceDocInfos selected.</returns>
        public List<SequenceDocInfo> SelectSequence(string fieldname, object min, object max)
        {
            lock (this)
            {
                List<SequenceDocInfo> docInfos = seqAccessor.SelectSequence(fieldname, min, max);
                return TrimWithDeletes(docInfos);
            }
        }

        /// <summary>
        /// Select SequenceDocInfos of Documents in the index by its field.
        /// </summary>
        /// <param name="fieldname">The field of sequence.</param>
        /// <param name="min">The minimal value of sequence.</param>
        /// <param name="max">The maximal value of sequence.</param>
        /// <param name="asc">true make the results sorted ascending.</param>
        /// <param name="length">The maximal number of results to be selected.</param>
        /// <returns>The SequenceDocInfos selected.</returns>
        public List<SequenceDocInfo> SelectSequence(string fieldname, object min, object max, bool asc, int length)
        {
            lock (this)
            {
                List<SequenceDocInfo> docInfos = seqAccessor.SelectSequence(fieldname, min, max, asc, length);
                return TrimWithDeletes(docInfos);
            }
        }

        /// <summary>
        /// Select SequenceDocInfos of Documents in the index by its field.
        /// </summary>
        /// <param name="fieldname">The field of sequence.</param>
        /// <param name="min">The minimal value of sequence.</param>
        /// <param name="max">The maximal value of sequence.</param>
        /// <param name="asc">true make the results sorted ascending.</param>
        /// <returns>The SequenceDocInfos selected.</returns>
        public List<SequenceDocInfo> SelectSequence(string fieldname, object min, object max, bool asc)
        {
            lock (this)
            {
                List<SequenceDocInfo> docInfos = seqAccessor.SelectSequence(fieldname, min, max, asc);
                return TrimWithDeletes(docInfos);
            }
        }

        /// <summary>
        /// Select SequenceDocInfos of Documents in the index by its field.
        /// </summary>
        /// <param name="fieldname">The field of sequence.</param>
        /// <param name="min">The minimal value of sequence.</param>
        /// <param name="max">The maximal value of sequence.</param>
        /// <param name="length">The maximal number of results to be selected.</param>
        /// <returns>The SequenceDocInfos selected.</returns>
        public List<SequenceDocInfo> SelectSequence(string fieldname, object min, object max, int length)
        {
            lock (this)
            {
                List<SequenceDocInfo> docInfos = seqAccessor.SelectSequence(fieldname, min, max, length);
                return TrimWithDeletes(docInfos);
            }
        }

        /// <summary>
        /// Select the SequenceDocInfos of Document with special DocIds in the index by its field.
        /// </summary>
        /// <param name="fieldname">The field of sequence.</param>
        /// <param name="docIds">Series of DocIds.</param>
        /// <returns>The SequenceDocInfos selected.</returns>
        public List<SequenceDocInfo> SelectSequence(string fieldname, params int[] docIds)
        {
            lock (this)
            {
                List<SequenceDocInfo> docInfos = seqAccessor.SelectSequence(fieldname, docIds);
                return TrimWithDeletes(docInfos);
            }
        }

        /// <summary>
        /// Select the SequenceDocInfo of given Document in the index by its field.
        /// </summary>
        /// <param name="fieldname">The field of sequence.</param>
        /// <param name="docId">The DocId of the given Document.</param>
        /// <returns>The SequenceDocInfo of the Document selected.</returns>
        public SequenceDocInfo SelectSequence(string fieldname, int docId)
        {
            lock (this)
            {
                SequenceDocInfo docInfo = seqAccessor.SelectSequence(fieldname, docId);
                if (docInfo != null && !IsDeletedDocId(docInfo.DocId))
                    return docInfo;
                return null;
            }
        }

        /// <summary>
        /// Select the IndexDocInfo for given Document in the index by its field.
        /// </summary>
        /// <param name="fieldname">The field of select.</param>
        /// <param name="keyword">The Keyword of select.</param>
        /// <returns>List of IndexDocInfos.</returns>
        public List<IndexDocInfo> SelectIndex(string fieldname, string keyword)
        {
            lock (this)
            {
                List<IndexDocInfo> docInfos = new List<IndexDocInfo>();
                List<IndexDocInfo> a = bufIndexAccessor.SelectIndex(fieldname, keyword);
                List<IndexDocInfo> n = indexAccessor.SelectIndex(fieldname, keyword);
                if (a != null)
                    docInfos.AddRange(a);
                if (n != null)
                    docInfos.AddRange(n);
                // Buffered and persisted hits are concatenated, so they are sorted together before
                // deleted ids are removed.
                docInfos.Sort();
                return TrimWithDeletes(docInfos);
            }
        }

        /// <summary>
        /// Select the IndexDocInfo for given Document in the index by its field.
        /// </summary>
        /// <param name="fieldname">The field of index.</param>
        /// <param name="keyword">The Keyword of index.</param>
        /// <param name="length">The maximal number of results to be selected.</param>
        /// <returns>List of IndexDocInfos.</returns>
        public List<IndexDocInfo> SelectIndex(string fieldname, string keyword, int length)
        {
            lock (this)
            {
                List<IndexDocInfo> docInfos;
                //优先查询buffer
                List<IndexDocInfo> a = bufIndexAccessor.SelectIndex(fieldname, keyword, length);
                // When the buffer alone fills the requested length, its results are returned
                // without the sort done in the overload without a length.
                if (a != null && a.Count == length)
                    return TrimWithDeletes(new List<IndexDocInfo>(a));
                //然后查询bhs
                if (a != null)
                    length -= a.Count;
                List<IndexDocInfo> n = indexAccessor.SelectIndex(fieldname, keyword, length);
                docInfos = new List<IndexDocInfo>();
                if (a != null)
                    docInfos.AddRange(a);
                if (n != null)
                    docInfos.AddRange(n);
                return TrimWithDeletes(docInfos);
            }
        }
        #endregion

        #region administrative
        /// <summary>
        /// Pour out all partitions in the index buffer with size <c>DumpSize</c> into persisting buffer.
        /// </summary>
        public void Dump()
        {
            // This method takes no lock of its own. Add and Flush call it while already holding
            // the lock on this accessor.
            ConsoleHelper.WriteTitle("Dumping buffered Partitions...");
            foreach (string fieldname in bufIndexAccessor.FieldNames)
            {
                List<string> keywords = new List<string>();
                foreach (string keyword in bufIndexAccessor.GetKeys(fieldname))
                {
                    List<IndexDocInfo> infolist = bufIndexAccessor.SelectIndex(fieldname, keyword);
                    // Only keywords whose buffered list has reached dumpSize entries are moved.
                    // With the default of 10, a keyword with 9 entries stays in the buffer.
                    if (infolist.Count < this.dumpSize)
                        continue;
                    indexAccessor.Add(fieldname, keyword, infolist);
                    keywords.Add(keyword);
                }
                ConsoleHelper.WriteKeyValue(fieldname, keywords.Count);
                // Buffered keywords are deleted in a second pass, after enumeration of GetKeys has
                // finished, so the collection being enumerated is not changed mid-loop.
                foreach (string keyword in keywords)
                {
                    bufIndexAccessor.Delete(fieldname, keyword);
                }
            }
            ConsoleHelper.WriteLine("Dump OK.");
            GC.Collect();
        }

        /// <summary>
        /// Analyse the index and print statics.
        /// </summary>
        public void Analyse()
        {
            lock (this)
            {
                ConsoleHelper.WriteTitle("Analysing the index...");
                ConsoleHelper.WriteKeyValue("DocCount", this.DocCount);
                ConsoleHelper.WriteKeyValue("Seed", this.Seed);
                ConsoleHelper.WriteKeyValue("IsFull", this.IsFull);
                ConsoleHelper.WriteKeyValue("DumpSize", this.DumpSize);
                ConsoleHelper.WriteKeyValue("MinDocId/MaxDocId", string.Format("{0}/{1}", this.MinDocId, this.MaxDocId));
                docAccessor.Analyse();
                bufIndexAccessor.Analyse();
                indexAccessor.Analyse();
                seqAccessor.Analyse();
                keyAccessor.Analyse();
                ConsoleHelper.WriteLine();
            }
        }
        #endregion

        #region inner
        /// <summary>
        /// Implement IComparable interface.
        /// </summary>
        /// <param name="obj">IndexAccessor to be compared.</param>
        /// <returns>Result of comparison.</returns>
        public int CompareTo(object obj)
        {
            lock (this)
            {
                // obj must be an IIndexAccessor. Any other type makes the as cast yield null, and
                // the member access then throws. Ordering is decided entirely by the document
                // accessors.
                return this.docAccessor.CompareTo((obj as IIndexAccessor).DocAccesser);
            }
        }
        #endregion

        #region helper
        /// <summary>
        /// Is the given DocId deleted one?
        /// </summary>
        /// <param name="v">DocId to check.</param>
        /// <returns>true if it is deleted.</returns>
        bool IsDeletedDocId(int v)
        {
            lock (this)
            {
                if (deletes.BinarySearch(v) >= 0)
                    return true;
                return false;
            }
        }

        /// <summary>
        /// Trim documents to exclude those deleted.
        /// </summary>
        /// <param name="list">Documents to be trimmed.</param>
        /// <returns>Result of trim.</returns>
        List<Document> TrimWithDeletes(List<Document> list)
        {
            lock (this)
            {
                // After RemoveAt, i is stepped back so the element that moved into slot i is still
                // checked. The caller's list is changed in place and the same list is returned.
                for (int i = 0; i < list.Count; i++)
                    if (deletes.BinarySearch(list[i].Id) >= 0)
                    {
                        list.RemoveAt(i);
                        i--;
                    }
                return list;
            }
        }

        /// <summary>
        /// Trim SequenceDocInfos to exclude those deleted.
        /// </summary>
        /// <param name="list">SequenceDocInfos to be trimmed.</param>
        /// <returns>Result of trim.</returns>
        List<SequenceDocInfo> TrimWithDeletes(List<SequenceDocInfo> list)
        {
            lock (this)
            {
                // After RemoveAt, i is stepped back so the shifted element is not skipped. The
                // list is trimmed in place.
                for (int i = 0; i < list.Count; i++)
                    if (deletes.BinarySearch(list[i].DocId) >= 0)
                    {
                        list.RemoveAt(i);
                        i--;
                    }
                return list;
            }
        }

        /// <summary>
        /// Trim IndexDocInfos to exclude those deleted.
        /// </summary>
        /// <param name="list">IndexDocInfos to be trimmed.</param>
        /// <returns>Result of trim.</returns>
        List<IndexDocInfo> TrimWithDeletes(List<IndexDocInfo> list)
        {
            lock (this)
            {
                // After RemoveAt, i is stepped back so the shifted element is not skipped. The
                // list is trimmed in place.
                for (int i = 0; i < list.Count; i++)
                    if (deletes.BinarySearch(list[i].DocId) >= 0)
                    {
                        list.RemoveAt(i);
                        i--;
                    }
                return list;
            }
        }
        #endregion
    }
}
