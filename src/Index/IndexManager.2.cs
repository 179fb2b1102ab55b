/*
 * Keeps a searchable index as an ordered list of segment accessors, each covering a half-open
 * range of document ids, and records their directory names in a list file inside the index
 * directory. Add writes to the last segment and opens a new one of minIndexSize ids when that
 * segment is full. PoxMerge then folds each tail run of mergeFactor full, equal-capacity segments
 * into one segment, rewrites the list file and deletes directories no longer listed. Queries go to
 * every segment under a lock on the manager, drop nulls and mostly drop duplicates, while lookups
 * by doc id go to the segment whose range holds the id. Open or New must run before Add, Flush
 * persists dirty state, and Close closes the directory only when the manager built it from a path.
 */
namespace Zendarel.Index {
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Runtime.Serialization;
    
    using Zendarel;
    using Zendarel.Analysis;
    using Zendarel.Documents;
    using Zendarel.Collections;
    using Zendarel.Index.Accessors;
    using Zendarel.Index.Mergers;
    using Zendarel.IO;
    
    
    /// <summary>
    /// Segments in indexAccessors stay in ascending doc-id order: Add appends higher ranges and
    /// PoxMerge replaces a tail run with one segment. The first/last lookups below depend on that
    /// order, and members that touch the list take lock(this).
    /// </summary>
    [Serializable()]
    public class IndexManager : IIndexable, IIndexer, IQueriable, IComparable
    {
        
        /// <summary>
        /// Text file holding one segment directory name per line; Open reads it, WriteFiles_ST
        /// rewrites it, and ClearIndexes never deletes an entry with this name.
        /// </summary>
        private const string DEFAULT_INDEXLIST = "indexes.lst";
        
        private AccessorFactory accessorFactory;
        
        private IDirectory dir;
        
        /// <summary>
        /// Id span given to each segment Add creates, and the first level PoxMerge checks; defaults
        /// to 10.
        /// </summary>
        private int minIndexSize;
        
        /// <summary>
        /// Upper bound on the merge levels PoxMerge examines; the default int.MaxValue leaves
        /// docCount as the only limit.
        /// </summary>
        private int maxIndexSize;
        
        /// <summary>
        /// Number of full segments of one capacity merged at once, and the step between merge
        /// levels; 1 or less turns merging off.
        /// </summary>
        private int mergeFactor;
        
        private int dumpSize;
        
        private int dumpDocs;
        
        /// <summary>
        /// Segments in doc-id order; Add writes to the tail and PoxMerge merges from the tail.
        /// </summary>
        private List<IIndexAccessor> indexAccessors;
        
        private IAnalyzer analyzer;
        
        private IFormatter docFormatter;
        
        private IFormatter indexDocInfoFormatter;
        
        private IFormatter sequenceDocInfoFormatter;
        
        /// <summary>
        /// Number of Add calls on this instance, used only to bound merge levels; Open does not
        /// restore it, so it can differ from DocCount.
        /// </summary>
        private int docCount;
        
        /// <summary>
        /// Set by every change; Flush writes only while it is true.
        /// </summary>
        private bool isDirty;
        
        /// <summary>
        /// True when the caller supplied the directory, so Close leaves it open.
        /// </summary>
        private bool isOpenAlways;
        
        private bool output;
        
        /// <summary>
        /// Counts live documents by subtracting each segment's deletions from its document count;
        /// e.g. segments holding 10 and 7 documents with 2 deletions give 15.
        /// </summary>
        public int DocCount {
            get {
                int count;
                lock (this)
                {
                    count = 0;
                    foreach (IIndexAccessor indexAccesser in indexAccessors)
                    {
                        count += (indexAccesser.DocCount - indexAccesser.Deletes.Count);
                    }
                    return count;
                }
            }
        }
        
        public int Seed {
            get {
                // -1 when there are no segments; otherwise the newest segment's seed.
                int seed = indexAccessors.Count>0?indexAccessors[indexAccessors.Count - 1].Seed:-1;
                return seed;
            }
        }
        
        public int MinDocId {
            get {
                // The first segment holds the lowest range, so its MinDocId is the index minimum;
                // -1 when empty.
                int count = indexAccessors.Count>0?indexAccessors[0].MinDocId:-1;
                return count;
            }
        }
        
        public int MaxDocId {
            get {
                // The last segment holds the highest range; -1 when empty.
                int count = indexAccessors.Count>0?indexAccessors[indexAccessors.Count - 1].MaxDocId:-1;
                return count;
            }
        }
        
        public int MinIndexSize {
            get {
                int count = minIndexSize;
                return count;
            }
            set {
                // Affects only segments created afterwards and the starting merge level; existing
                // segments keep their ranges.
                minIndexSize = value;
            }
        }
        
        public int MaxIndexSize {
            get {
                int count = maxIndexSize;
                return count;
            }
            set {
                maxIndexSize = value;
            }
        }
        
        public int MergeFactor {
            get {
                int count = mergeFactor;
                return count;
            }
            set {
                mergeFactor = value;
            }
        }
        
        public int DumpSize {
            get {
                int count = dumpSize;
                return count;
            }
            set {
                lock (this)
                {
                    // Also pushed into every existing segment, while Add copies it into new ones,
                    // so all segments share one setting.
                    dumpSize = value;
                    foreach (IIndexAccessor indexAccesser in indexAccessors)
                    {
                        indexAccesser.DumpSize = dumpSize;
                    }
                    isDirty = true;
                }
            }
        }
        
        public int DumpDocs {
            get {
                int count = dumpDocs;
                return count;
            }
            set {
                lock (this)
                {
                    // Propagated the same way as DumpSize and marks the index dirty.
                    dumpDocs = value;
                    foreach (IIndexAccessor indexAccesser in indexAccessors)
                    {
                        indexAccesser.DumpDocs = dumpDocs;
                    }
                    isDirty = true;
                }
            }
        }
        
        public bool Output {
            get {
                bool output_ = output;
                return output_;
            }
            set {
                output = value;
            }
        }
        
        public List<string> IndexFieldNames {
            get {
                lock (this)
                {
                    // Union of field names across segments in first-seen order; List.Contains
                    // makes this quadratic in the number of names.
                    List<string> fields = new List<string>();
                    foreach (IIndexAccessor indexAccesser in indexAccessors)
                    {
                        foreach (string field in indexAccesser.IndexFieldNames)
                        {
                            if (!fields.Contains(field))
                            {
                                fields.Add(field);
                            }
                        }
                    }
                    return fields;
                }
            }
        }
        
        public List<string> SortFieldNames {
            get {
                lock (this)
                {
                    List<string> fields = new List<string>();
                    foreach (IIndexAccessor indexAccesser in indexAccessors)
                    {
                        foreach (string field in indexAccesser.SortFieldNames)
                        {
                            if (!fields.Contains(field))
                            {
                                fields.Add(field);
                            }
                        }
                    }
                    return fields;
                }
            }
        }
        
        /// <summary>
        /// Starts with no directory and no segments; Open, New or OpenOrNew must run before Add.
        /// </summary>
        internal IndexManager(IAnalyzer analyzer, IFormatter docFormatter, IFormatter indexDocInfoFormatter, IFormatter sequenceDocInfoFormatter) {
            accessorFactory = new StandardAccessorFactory();
            minIndexSize = 10;
            maxIndexSize = int.MaxValue;
            mergeFactor = 10;
            dumpSize = 10;
            dumpDocs = 1000;
            docCount = 0;
            isDirty = false;
            isOpenAlways = true;
            output = false;
            this.analyzer = analyzer;
            this.docFormatter = docFormatter;
            this.indexDocInfoFormatter = indexDocInfoFormatter;
            this.sequenceDocInfoFormatter = sequenceDocInfoFormatter;
            indexAccessors = new List<IIndexAccessor>();
        }
        
        public void OpenOrNew(IDirectory dir) {
            // Only the list file decides, so a directory with segment folders but no list file is
            // treated as new.
            bool exists = dir.Exists(DEFAULT_INDEXLIST);
            if (exists) {
                Open(dir);
            }
            else {
                New(dir);
            }
            // Marks the directory as caller-owned; the string overload overrides this after the
            // call returns.
            isOpenAlways = true;
        }
        
        public void OpenOrNew(string indexPath) {
            IDirectory dir = new PhysicalDirectory(indexPath);
            OpenOrNew(dir);
            // Must come after OpenOrNew(dir), which sets the flag true, so that Close later closes
            // the directory this overload created.
            isOpenAlways = false;
        }
        
        public void New(string indexPath) {
            IDirectory dir = new PhysicalDirectory(indexPath);
            New(dir);
            isOpenAlways = false;
        }
        
        public void Open(string indexPath, IndexOpenMode mode) {
            IDirectory dir;
            // Both branches build the same PhysicalDirectory, so mode does not change how the
            // index is opened here.
            if (mode == IndexOpenMode.Read) {
                dir = new PhysicalDirectory(indexPath);
            }
            else {
                dir = new PhysicalDirectory(indexPath);
            }
            Open(dir);
            isOpenAlways = false;
        }
        
        /// <summary>
        /// Creates no segment and writes nothing; the dirty flag makes the next Flush write an
        /// empty list file, and the first Add creates segment 0_minIndexSize.
        /// </summary>
        public void New(IDirectory dir) {
            this.dir = dir;
            isDirty = true;
            isOpenAlways = true;
        }
        
        public void Open(IDirectory dir) {
            this.dir = dir;
            // Drops any previously loaded segments before reading the list file.
            indexAccessors.Clear();
            List<string> indexNames = new List<string>();
            using (Stream stream = this.dir.Open(DEFAULT_INDEXLIST))
            {
                using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
                {
                    // Peek returns -1 at end of stream, ending the loop; all names are read and
                    // the file closed before any segment directory is opened.
                    while (reader.Peek() > 0)
                    {
                        string name = reader.ReadLine();
                        indexNames.Add(name);
                    }
                }
            }
            foreach (string name in indexNames)
            {
                IDirectory indexDirectory = this.dir.OpenDirectory(name);
                // Segments opened here get all three formatters, and each keeps the range stored
                // in its own directory.
                IIndexAccessor indexAccesser = accessorFactory.CreateIndexAccesser(analyzer, docFormatter, indexDocInfoFormatter, sequenceDocInfoFormatter);
                indexAccesser.Open(indexDirectory);
                indexAccessors.Add(indexAccesser);
            }
            // Runs PoxMerge when the newest segment is full, though its level loop is bounded by
            // docCount, which counts only Add calls on this instance.
            if (indexAccessors.Count > 0 && indexAccessors[indexAccessors.Count - 1].IsFull) {
                PoxMerge();
            }
            isOpenAlways = true;
        }
        
        /// <summary>
        /// Three cases: no segments creates one covering ids 0 to minIndexSize, a full tail starts
        /// a new segment after it, otherwise the tail takes the document; a merge check follows in
        /// every case.
        /// </summary>
        public void Add(Document doc) {
            if (output)
            {
                // DocCount is read before the lock is taken and before this document is added, so
                // it shows the live count so far.
                System.Console.WriteLine("Add document id = {0}", DocCount);
            }
            lock (this)
            {
                docCount++;
                string indexname;
                IDirectory indexDirectory;
                IIndexAccessor indexAccesser;
                int membase;
                if (indexAccessors.Count == 0)
                {
                    indexname = ConsTokenName(0, minIndexSize);
                    indexDirectory = dir.NewDirectory(indexname);
                    indexAccesser = accessorFactory.CreateIndexAccesser(analyzer);
                    indexAccesser.DumpSize = dumpSize;
                    indexAccesser.DumpDocs = dumpDocs;
                    // Range 0 up to minIndexSize; with the default 10 the directory is "0_10" and
                    // covers ids 0 to 9.
                    indexAccesser.New(indexDirectory, 0, minIndexSize);
                    indexAccesser.Add(doc);
                    indexAccessors.Add(indexAccesser);
                }
                else
                {
                    // e.g. with minIndexSize 10 and a full tail 0_10, membase is 10, so the new
                    // directory is "10_10" covering ids 10 to 19.
                    if (indexAccessors[indexAccessors.Count - 1].IsFull)
                    {
                        IIndexAccessor last = indexAccessors[indexAccessors.Count - 1];
                        membase = last.MaxDocId;
                        indexname = ConsTokenName(membase, minIndexSize);
                        indexDirectory = dir.NewDirectory(indexname);
                        indexAccesser = accessorFactory.CreateIndexAccesser(analyzer);
                        indexAccesser.DumpSize = dumpSize;
                        indexAccesser.DumpDocs = dumpDocs;
                        indexAccesser.New(indexDirectory, membase, (membase + minIndexSize));
                        indexAccesser.Add(doc);
                        indexAccessors.Add(indexAccesser);
                    }
                    else
                    {
                        indexAccesser = indexAccessors[indexAccessors.Count - 1];
                        indexAccesser.Add(doc);
                        // When this document fills the segment, its data and the list file are
                        // written at once, so the list is current before any merge.
                        if (indexAccesser.IsFull)
                        {
                            indexAccesser.Flush();
                            WriteFiles_ST();
                        }
                    }
                }
                // Checked after every add, so a run of full segments is merged as soon as it
                // completes.
                PoxMerge();
                isDirty = true;
            }
        }
        
        /// <summary>
        /// For each capacity level from minIndexSize upward, merges the last mergeFactor segments
        /// when all have exactly that capacity and are full. It then rewrites the list file and
        /// deletes the source directories, so later levels see the merged segment at the tail.
        /// </summary>
        private void PoxMerge() {
            if ((mergeFactor <= 1)) {
                return;
            }
            if (output)
            {
                System.Console.WriteLine("Begin check merge condition");
            }
            // Levels grow by mergeFactor and stop past maxIndexSize or docCount; e.g. minIndexSize
            // 10, mergeFactor 10, docCount 250 checks levels 10 and 100, and 1000 exceeds 250.
            for (
            int start = 0, membase = minIndexSize; 
            ((membase <= maxIndexSize) 
                        && (membase <= docCount)); 
            membase = (membase * mergeFactor)) {
                // start is incremented each level but never read.
                ++start;
                bool points = true;
                // Walks back from the tail over mergeFactor segments; i < 0 means there are fewer
                // segments than mergeFactor, which fails the level.
                for (int i = (indexAccessors.Count - 1); (i >= (indexAccessors.Count - mergeFactor)); --i) {
                    if ((i < 0) 
                                || !((indexAccessors[i].Capacity == membase) 
                                && indexAccessors[i].IsFull)) {
                        points = false;
                        break;
                    }
                }
                if (points) {
                    IIndexMerger merger = MergerFactory.CreateIndexMerger(analyzer, docFormatter, indexDocInfoFormatter, sequenceDocInfoFormatter);
                    merger.DumpSize = dumpSize;
                    merger.DumpDocs = dumpDocs;
                    // Pops from the tail, so the merger receives segments newest first and the
                    // list shrinks by mergeFactor.
                    for (
                    int count = mergeFactor; 
                    (count > 0); 
                    --count) {
                        merger.Add(indexAccessors[(indexAccessors.Count - 1)]);
                        indexAccessors.RemoveAt((indexAccessors.Count - 1));
                    }
                    // Named from the merger's MinDocId and Capacity; e.g. 0 and 100 give "0_100".
                    string indexname = ConsTokenName(merger.MinDocId, merger.Capacity);
                    IDirectory indexDirectory = dir.NewDirectory(indexname);
                    IIndexAccessor indexAccesser = merger.Merge(indexDirectory);
                    indexAccessors.Add(indexAccesser);
                    // The list file must be rewritten before ClearIndexes, because ClearIndexes
                    // deletes every directory not in the current list, which now includes the
                    // merged sources.
                    WriteFiles_ST();
                    ClearIndexes();
                    GC.Collect();
                }
            }
            if (output) {
                System.Console.WriteLine("End check merge condition");
            }
        }
        
        public void Delete(Document doc) {
            Delete(doc.Id);
        }
        
        /// <summary>
        /// Deletes in the first segment whose range MinDocId &lt;= id &lt; MaxDocId holds the id;
        /// e.g. with 0_10 and 10_10, id 10 goes to the second. With no match nothing changes and
        /// isDirty stays as it was.
        /// </summary>
        public void Delete(int docId) {
            lock (this)
            {
                IIndexAccessor delAccessor = null;
                for (
                int i = 0; 
                (i < indexAccessors.Count); 
                ++i) {
                    if (((indexAccessors[i].MinDocId > docId) 
                                || (indexAccessors[i].MaxDocId <= docId))) {
                    }
                    else {
                        delAccessor = indexAccessors[i];
                        break;
                    }
                }
                if ((delAccessor != null)) {
                    delAccessor.Delete(docId);
                    isDirty = true;
                }
            }
        }
        
        /// <summary>
        /// Applies to every segment whose range holds the id, and marks the index dirty even when
        /// none matches.
        /// </summary>
        public void Undelete(int docId) {
            lock (this)
            {
                foreach (IIndexAccessor indexAccesser in indexAccessors)
                {
                    if (((indexAccesser.MinDocId <= docId) 
                                && (indexAccesser.MaxDocId > docId))) {
                        indexAccesser.Undelete(docId);
                    }
                }
                isDirty = true;
            }
        }
        
        public void Undelete(Document doc) {
            Undelete(doc.Id);
        }
        
        public void UndeleteAll() {
            lock (this)
            {
                foreach (IIndexAccessor indexAccesser in indexAccessors)
                {
                    indexAccesser.UndeleteAll();
                }
                isDirty = true;
            }
        }
        
        /// <summary>
        /// Passes straight to each segment and leaves isDirty unchanged, so a later Flush writes
        /// nothing unless something else changed.
        /// </summary>
        public void Optimize() {
            lock (this)
            {
                foreach (IIndexAccessor indexAccesser in indexAccessors)
                {
                    indexAccesser.Optimize();
                }
            }
        }
        
        public void Analyse() {
            lock (this)
            {
                foreach (IIndexAccessor indexAccesser in indexAccessors)
                {
                    indexAccesser.Analyse();
                }
            }
        }
        
        /// <summary>
        /// Order matters: segment data is flushed first, then the list file names the segments,
        /// then the directory is flushed.
        /// </summary>
        public void Flush() {
            lock (this)
            {
                if (isDirty) {
                    foreach (IIndexAccessor indexAccesser in indexAccessors)
                    {
                        indexAccesser.Flush();
                    }
                    WriteFiles_ST();
                    this.dir.Flush();
                    isDirty = false;
                }
            }
        }
        
        /// <summary>
        /// Flushes before closing the segments so dirty data and the list file are written. The
        /// directory is closed only when this manager created it, and GC.Collect runs after the
        /// lock is released.
        /// </summary>
        public void Close() {
            lock (this)
            {
                this.Flush();
                foreach (IIndexAccessor indexAccesser in indexAccessors)
                {
                    indexAccesser.Close();
                }
                indexAccessors.Clear();
                if (!isOpenAlways) {
                    dir.Close();
                }
            }
            GC.Collect();
        }
        
        /// <summary>
        /// Collects matches from every segment and drops nulls before UniqueLists, whose Hashtable
        /// rejects null keys. The result keeps the first occurrence of each keyword in segment
        /// order.
        /// </summary>
        public List<string> SelectPrefixKeyword(string prefix) {
            lock (this)
            {
                List<string> keywords = new List<string>();
                foreach (IIndexAccessor indexAccesser in indexAccessors)
                {
                    List<string> prefixs = indexAccesser.SelectPrefixKeyword(prefix);
                    for (int i = 0; (i < prefixs.Count); i++) {
                        if ((prefixs[i] != null)) {
                            keywords.Add(prefixs[i]);
                        }
                    }
                }
                return UniqueLists(keywords.ToArray());
            }
        }
        
        /// <summary>
        /// Same gather, filter and dedupe pattern as SelectPrefixKeyword, applied to suffix
        /// matches.
        /// </summary>
        public List<string> SelectPostfixKeyword(string postfix) {
            lock (this)
            {
                List<string> keywords = new List<string>();
                foreach (IIndexAccessor indexAccesser in indexAccessors)
                {
                    List<string> postfixs = indexAccesser.SelectPostfixKeyword(postfix);
                    for (int i = 0; (i < postfixs.Count); i++) {
                        if ((postfixs[i] != null)) {
                            keywords.Add(postfixs[i]);
                        }
                    }
                }
                return UniqueLists(keywords.ToArray());
            }
        }
        
        /// <summary>
        /// Same pattern for wildcard matches; how the wildcard is interpreted is left to each
        /// segment.
        /// </summary>
        public List<string> SelectWildcardKeyword(string wildcard) {
            lock (this)
            {
                List<string> keywords = new List<string>();
                foreach (IIndexAccessor indexAccesser in indexAccessors)
                {
                    List<string> wildcards = indexAccesser.SelectWildcardKeyword(wildcard);
                    for (int i = 0; (i < wildcards.Count); i++) {
                        if ((wildcards[i] != null)) {
                            keywords.Add(wildcards[i]);
                        }
                    }
                }
                return UniqueLists(keywords.ToArray());
            }
        }
        
        /// <summary>
        /// Same pattern; each segment applies the regex itself.
        /// </summary>
        public List<string> SelectRegexKeyword(string pattern) {
            lock (this)
            {
                List<string> keywords = new List<string>();
                foreach (IIndexAccessor indexAccesser in indexAccessors)
                {
                    List<string> patterns = indexAccesser.SelectRegexKeyword(pattern);
                    for (int i = 0; (i < patterns.Count); i++) {
                        if ((patterns[i] != null)) {
                            keywords.Add(patterns[i]);
                        }
                    }
                }
                return UniqueLists(keywords.ToArray());
            }
        }
        
        public List<string> SelectRegexKeyword(string pattern, RegexOptions options) {
            lock (this)
            {
                List<string> keywords = new List<string>();
                foreach (IIndexAccessor indexAccesser in indexAccessors)
                {
                    List<string> patterns = indexAccesser.SelectRegexKeyword(pattern, options);
                    for (int i = 0; (i < patterns.Count); i++) {
                        if ((patterns[i] != null)) {
                            keywords.Add(patterns[i]);
                        }
                    }
                }
                return UniqueLists(keywords.ToArray());
            }
        }
        
        /// <summary>
        /// All keywords across segments, deduplicated in first-seen order.
        /// </summary>
        public List<string> GetKeywords() {
            lock (this)
            {
                List<string> keywords = new List<string>();
                foreach (IIndexAccessor indexAccesser in indexAccessors)
                {
                    List<string> foundkeywords = indexAccesser.GetKeywords();
                    for (int i = 0; (i < foundkeywords.Count); i++) {
                        if ((foundkeywords[i] != null)) {
                            keywords.Add(foundkeywords[i]);
                        }
                    }
                }
                return UniqueLists(keywords.ToArray());
            }
        }
        
        public List<SequenceDocInfo> SelectSequence(string fieldname, object value) {
            lock (this)
            {
                List<SequenceDocInfo> infos = new List<SequenceDocInfo>();
                foreach (IIndexAccessor indexAccesser in indexAccessors)
                {
                    // Results from every segment that returns a non-null list are combined.
                    // These results are not deduplicated.
                    List<SequenceDocInfo> foundinfos = indexAccesser.SelectSequence(fieldname, value);
                    if ((foundinfos != null)) {
                        infos.AddRange(foundinfos);
                    }
                }
                return infos;
            }
        }
        
        /// <summary>
        /// Deduplicated by SequenceDocInfo's Equals and GetHashCode, as UniqueLists keys a
        /// Hashtable with each item.
        /// </summary>
        public List<SequenceDocInfo> SelectSequence(string fieldname, object min, object max) {
            lock (this)
            {
                List<SequenceDocInfo> infos = new List<SequenceDocInfo>();
                foreach (IIndexAccessor indexAccesser in indexAccessors)
                {
                    List<SequenceDocInfo> foundinfos = indexAccesser.SelectSequence(fieldname, min, max);
                    for (int i = 0; (i < foundinfos.Count); i++) {
                        if ((foundinfos[i] != null)) {
                            infos.Add(foundinfos[i]);
                        }
                    }
                }
                return UniqueLists(infos.ToArray());
            }
        }
        
        /// <summary>
        /// length is applied inside each segment and the combined list is not cut, so the result
        /// can hold more than length items.
        /// </summary>
        public List<SequenceDocInfo> SelectSequence(string fieldname, object min, object max, bool asc, int length) {
            lock (this)
            {
                List<SequenceDocInfo> infos = new List<SequenceDocInfo>();
                foreach (IIndexAccessor indexAccesser in indexAccessors)
                {
                    List<SequenceDocInfo> foundinfos = indexAccesser.SelectSequence(fieldname, min, max, asc, length);
                    for (int i = 0; (i < foundinfos.Count); i++) {
                        if ((foundinfos[i] != null)) {
                            infos.Add(foundinfos[i]);
                        }
                    }
                }
                return UniqueLists(infos.ToArray());
            }
        }
        
        public List<SequenceDocInfo> SelectSequence(string fieldname, object min, object max, bool asc) {
            lock (this)
            {
                List<SequenceDocInfo> infos = new List<SequenceDocInfo>();
                foreach (IIndexAccessor indexAccesser in indexAccessors)
                {
                    List<SequenceDocInfo> foundinfos = indexAccesser.SelectSequence(fieldname, min, max, asc);
                    for (int i = 0; (i < foundinfos.Count); i++) {
                        if ((foundinfos[i] != null)) {
                            infos.Add(foundinfos[i]);
                        }
                    }
                }
                return UniqueLists(infos.ToArray());
            }
        }
        
        public List<SequenceDocInfo> SelectSequence(string fieldname, object min, object max, int length) {
            lock (this)
            {
                List<SequenceDocInfo> infos = new List<SequenceDocInfo>();
                foreach (IIndexAccessor indexAccesser in indexAccessors)
                {
                    List<SequenceDocInfo> foundinfos = indexAccesser.SelectSequence(fieldname, min, max, length);
                    for (int i = 0; (i < foundinfos.Count); i++) {
                        if ((foundinfos[i] != null)) {
                            infos.Add(foundinfos[i]);
                        }
                    }
                }
                return UniqueLists(infos.ToArray());
            }
        }
        
        /// <summary>
        /// The full id array goes to every segment whatever its range, and each segment returns
        /// what it holds.
        /// </summary>
        public List<SequenceDocInfo> SelectSequence(string fieldname, params int[] docIds) {
            lock (this)
            {
                List<SequenceDocInfo> infos = new List<SequenceDocInfo>();
                foreach (IIndexAccessor indexAccesser in indexAccessors)
                {
                    List<SequenceDocInfo> foundinfos = indexAccesser.SelectSequence(fieldname, docIds);
                    for (int i = 0; (i < foundinfos.Count); i++) {
                        if ((foundinfos[i] != null)) {
                            infos.Add(foundinfos[i]);
                        }
                    }
                }
                return UniqueLists(infos.ToArray());
            }
        }
        
        /// <summary>
        /// Returns the first non-null result in segment order, or null when no segment has the id.
        /// </summary>
        public SequenceDocInfo SelectSequence(string fieldname, int docId) {
            lock (this)
            {
                foreach (IIndexAccessor indexAccesser in indexAccessors)
                {
                    SequenceDocInfo docInfo = indexAccesser.SelectSequence(fieldname, docId);
                    if ((docInfo != null)) {
                        return docInfo;
                    }
                }
                return null;
            }
        }
        
        /// <summary>
        /// Matches from every segment for one field and keyword, nulls dropped and duplicates
        /// removed.
        /// </summary>
        public List<IndexDocInfo> SelectIndex(string fieldname, string keyword) {
            lock (this)
            {
                List<IndexDocInfo> indexes = new List<IndexDocInfo>();
                foreach (IIndexAccessor indexAccesser in indexAccessors)
                {
                    List<IndexDocInfo> foundindexes = indexAccesser.SelectIndex(fieldname, keyword);
                    for (int i = 0; (i < foundindexes.Count); i++) {
                        if ((foundindexes[i] != null)) {
                            indexes.Add(foundindexes[i]);
                        }
                    }
                }
                return UniqueLists(indexes.ToArray());
            }
        }
        
        /// <summary>
        /// Gathers segment by segment and stops once length is reached; e.g. length 5 with 3 from
        /// the first segment and 4 from the second gives 7, which is trimmed to 5 before stopping.
        /// Duplicates are removed after trimming, so fewer than length can come back, and length 0
        /// returns an empty list.
        /// </summary>
        public List<IndexDocInfo> SelectIndex(string fieldname, string keyword, int length) {
            lock (this)
            {
                List<IndexDocInfo> indexes = new List<IndexDocInfo>();
                foreach (IIndexAccessor indexAccesser in indexAccessors)
                {
                    List<IndexDocInfo> foundindexes = indexAccesser.SelectIndex(fieldname, keyword, length);
                    for (int i = 0; (i < foundindexes.Count); i++) {
                        if ((foundindexes[i] != null)) {
                            indexes.Add(foundindexes[i]);
                        }
                    }
                    if ((indexes.Count >= length)) {
                        indexes.RemoveRange(length, (indexes.Count - length));
                        break;
                    }
                }
                return UniqueLists(indexes.ToArray());
            }
        }
        
        /// <summary>
        /// Delegates to the first, lowest-range segment only; null with no segments.
        /// </summary>
        public Document SelectDoc() {
            lock (this)
            {
                if ((indexAccessors.Count > 0)) {
                    return indexAccessors[0].SelectDoc();
                }
                return null;
            }
        }
        
        /// <summary>
        /// Asks only the segment whose MinDocId &lt;= docId &lt; MaxDocId range holds the id; null
        /// when none does.
        /// </summary>
        public Document SelectDoc(int docId) {
            lock (this)
            {
                foreach (IIndexAccessor indexAccesser in indexAccessors)
                {
                    if (((indexAccesser.MinDocId <= docId) 
                                && (indexAccesser.MaxDocId > docId))) {
                        return indexAccesser.SelectDoc(docId);
                    }
                }
                return null;
            }
        }
        
        /// <summary>
        /// A null is added for each id no segment holds, so output positions match input positions.
        /// Calling the single-id overload inside this lock works because C# locks are re-entrant.
        /// </summary>
        public List<Document> SelectDoc(int[] docIds) {
            lock (this)
            {
                List<Document> docs = new List<Document>();
                foreach (int docId in docIds)
                {
                    Document doc = this.SelectDoc(docId);
                    docs.Add(doc);
                }
                return docs;
            }
        }
        
        /// <summary>
        /// Same range lookup as SelectDoc(int), with the caller's formatter instead of the
        /// segment's own.
        /// </summary>
        public Document SelectDoc(int docId, IFormatter formatter) {
            lock (this)
            {
                foreach (IIndexAccessor indexAccesser in indexAccessors)
                {
                    if (((indexAccesser.MinDocId <= docId) 
                                && (indexAccesser.MaxDocId > docId))) {
                        return indexAccesser.SelectDoc(docId, formatter);
                    }
                }
                return null;
            }
        }
        
        public List<Document> SelectDoc(int[] docIds, IFormatter formatter) {
            lock (this)
            {
                List<Document> docs = new List<Document>();
                foreach (int docId in docIds)
                {
                    Document doc = this.SelectDoc(docId, formatter);
                    docs.Add(doc);
                }
                return docs;
            }
        }
        
        /// <summary>
        /// Keeps the first occurrence of each item in input order, using the Hashtable as a
        /// seen-set; items must not be null.
        /// </summary>
        private List<T> UniqueLists<T>(T[] items) {
            List<T> list = new List<T>();
            Hashtable hashtable = new Hashtable();
            foreach (T t in items)
            {
                if ((hashtable.ContainsKey(t) == false))
                {
                    list.Add(t);
                    hashtable.Add(t, null);
                }
            }
            return list;
        }
        
        /// <summary>
        /// e.g. minDocId 20 and capacity 10 give "20_10"; this name is both the segment directory
        /// and its list entry.
        /// </summary>
        private string ConsTokenName(int minDocId, int capacity) {
            string format = string.Format("{0}_{1}",minDocId,capacity);
            return format;
        }
        
        private List<string> GetFileNamesFromDirectories() {
            List<string> names = new List<string>();
            foreach (IIndexAccessor acc in indexAccessors)
            {
                // Upper-cased so ClearIndexes can match directory names whatever their case.
                names.Add(ConsTokenName(acc.MinDocId, acc.Capacity).ToUpper());
            }
            return names;
        }
        
        private void WriteFiles_ST() {
            // Rewrites the existing file in place or creates it, writing one current segment name
            // per line.
            if (dir.Exists(DEFAULT_INDEXLIST))
            {
                using (Stream stream = dir.Open(DEFAULT_INDEXLIST))
                {
                    // Truncating first stops a shorter list from leaving stale names after the new
                    // ones.
                    stream.SetLength(0);
                    using (StreamWriter writer = new StreamWriter(stream, Encoding.UTF8))
                    {
                        foreach (string name in GetFileNamesFromDirectories())
                        {
                            writer.WriteLine(name);
                        }
                    }
                }
            }
            else
            {
                using (Stream stream = dir.New(DEFAULT_INDEXLIST, true))
                {
                    using (StreamWriter writer = new StreamWriter(stream, Encoding.UTF8))
                    {
                        foreach (string name in GetFileNamesFromDirectories())
                        {
                            writer.WriteLine(name);
                        }
                    }
                }
            }
        }
        
        private void ClearIndexes() {
            // Deletes every subdirectory not named in the current segment list, except one named
            // like the list file.
            string[] fis = dir.SearchDirectories("*");
            List<string> fns = GetFileNamesFromDirectories();
            foreach (string fi in fis)
            {
                // FileInfo is used only to take the last path component of each directory path.
                FileInfo fSys = new FileInfo(fi);
                if ((!fns.Contains(fSys.Name.ToUpper()) && !fSys.Name.Equals(DEFAULT_INDEXLIST, StringComparison.CurrentCultureIgnoreCase)))
                {
                    // An IOException leaves that directory in place; the next merge's ClearIndexes
                    // tries it again.
                    try
                    {
                        dir.DeleteDirectory(fi);
                    }
                    catch (IOException)
                    {
                    }
                }
            }
        }
        
        /// <summary>
        /// Orders managers by their lowest doc id; obj must be an IndexManager, because as yields
        /// null for any other type and reading MinDocId then throws.
        /// </summary>
        public int CompareTo(object obj) {
            int i = this.MinDocId.CompareTo((obj as IndexManager).MinDocId);
            return i;
        }
    }
}
