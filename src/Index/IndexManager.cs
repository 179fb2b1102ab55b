/*
 * Keeps a full-text index as an ordered list of segment accessors, each with its own subdirectory
 * and a contiguous range of document ids, and presents them as one indexer and query source. Open
 * reads the segment directory names from a list file and opens an accessor for each. Add appends
 * to the last segment, starts a new segment of _minIndexSize once that one is full, and then runs
 * a size-tiered merge that folds _mergeFactor full segments of equal capacity into one. Queries
 * either gather results from every segment and remove duplicates, or send a single id to the
 * segment whose range holds it. Add, Delete, Flush, Close and all queries lock on the manager
 * itself.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using Zendarel.Documents;
using Zendarel.Analysis;
using Zendarel.IO;
using Zendarel.Index.Accessors;
using Zendarel.Index.Mergers;
using Zendarel.Index.Builders;
using System.Collections;
using System.Text;

namespace Zendarel.Index
{
    /// <summary>
    /// 索引管理器
    /// </summary>
    [Serializable]
    public class IndexManager : IIndexable, IIndexer, IQueriable, IComparable
    {

        /// <summary>
        /// Holds one segment subdirectory name per line. Its presence decides whether OpenOrNew
        /// opens an index or starts a new one.
        /// </summary>
        private const string _indexFileName = "indexes.lst";

        /// <summary>
        /// Builds segment accessors both when Open loads segments and when Add starts a new one.
        /// </summary>
        private AccessorFactory _accessFactory;            // 索引访问器工厂

        private IDirectory _directory;    // 索引物理存储目录

        /// <summary>
        /// Each segment that Add creates gets this capacity, and it is also the first level the
        /// merge loop checks. With the defaults the levels are 10, 100, 1000 and so on.
        /// </summary>
        private int _minIndexSize;        // 索引区间最小值，也是MinCapacity
        /// <summary>
        /// The merge loop in InsureNewAccessor stops growing its level once the level passes this
        /// value.
        /// </summary>
        private int _maxIndexSize;        // 索引区间最大值，也是MaxCapacity
        /// <summary>
        /// This is how many full segments of one capacity are merged at once, and also the
        /// multiplier between merge levels. A value of 1 or less turns merging off.
        /// </summary>
        private int _mergeFactor;         // 索引合并因子
        private int _dumpSize;            // 当缓存数组超过该值时返回
        private int _dumpDocs;            // 当缓存的文档数超过该值时返回    

        /// <summary>
        /// Segments are kept in ascending doc id order. The last one is the only one that takes new
        /// documents, and merging replaces a run at the tail.
        /// </summary>
        private List<IIndexAccessor> _accessers;   // 索引访问器集合

        private IAnalyzer _analyzer;               // 文本分析器

        // 序列化设置
        private IFormatter _documentFormatter;     // 文档格式化器
        private IFormatter _indexDocInfoFormatter; // 索引格式化器
        private IFormatter _sequenceDocInfoFormatter; // 正排格式化器

        /// <summary>
        /// Counts calls to Add on this instance and caps the merge levels InsureNewAccessor tries.
        /// It is unrelated to the DocCount property.
        /// </summary>
        private int _docCount;            // 当前索引管理器下的文档总数

        /// <summary>
        /// Flush does nothing while this is false. Add, Delete, the undelete methods, the dump
        /// setters and New set it.
        /// </summary>
        private bool _hasChanged = false;
        /// <summary>
        /// Close closes _directory only when this is false. The string-path overloads set it to
        /// false after they delegate, because the IDirectory overloads set it back to true.
        /// </summary>
        private bool _privateDir = true;
        /// <summary>
        /// When set, Add and InsureNewAccessor write progress lines to the console.
        /// </summary>
        private bool _output = false;

        #region IIndexable 成员

        /// <summary>
        /// 当前索引管理器下的文档总数
        /// </summary>
        public int DocCount
        {
            // Counts live documents: each segment's DocCount minus its deleted entries. For
            // example, segments of 10 and 7 documents with 2 deletes in the first give 15.
            get
            {
                // Locks so that no merge can swap segments while the sum is taken.
                lock (this)
                {
                    int count = 0;
                    foreach (IIndexAccessor accesser in _accessers)
                    {
                        count += accesser.DocCount - accesser.Deletes.Count;
                    }
                    return count;
                }
            }
        }

        /// <summary>
        /// 最后一个索引访问器可以继续增加的文档个数
        /// </summary>
        public int Seed
        {
            get
            {
                // Only the tail segment can still take documents, so its Seed is the one reported.
                // With no segments the result is -1.
                return _accessers.Count > 0 ? _accessers[_accessers.Count - 1].Seed : -1;
            }
        }

        /// <summary>
        /// 第一个索引访问器的最小文档号
        /// </summary>
        public int MinDocId
        {
            get
            {
                // Segments are ordered by id, so the first one holds the lowest id. With no
                // segments the result is -1.
                return _accessers.Count > 0 ? _accessers[0].MinDocId : -1;
            }
        }

        /// <summary>
        /// 最后一个索引访问器的最大文档号
        /// </summary>
        public int MaxDocId
        {
            get
            {
                // Reports the last segment's exclusive upper id. With no segments the result is
                // -1.
                return _accessers.Count > 0 ? _accessers[_accessers.Count - 1].MaxDocId : -1;
            }
        }

        /// <summary>
        /// 最初创建的索引访问器的初始容量，也是最大可创建的索引访问器的容量
        /// </summary>
        public int MinIndexSize
        {
            get
            {
                return _minIndexSize;
            }
            set
            {
                _minIndexSize = value;
            }
        }

        /// <summary>
        /// 最大索引访问器(不被合并的索引访问器)大小
        /// </summary>
        public int MaxIndexSize
        {
            get
            {
                return _maxIndexSize;
            }
            set
            {
                _maxIndexSize = value;
            }
        }

        /// <summary>
        /// 合并因子
        /// </summary>
        public int MergeFactor
        {
            get
            {
                return _mergeFactor;
            }
            set
            {
                _mergeFactor = value;
            }
        }

        /// <summary>
        /// 当解析文本缓存超过该值时会导出到可扫描索引项
        /// </summary>
        public int DumpSize
        {
            get
            {
                return _dumpSize;
            }
            set
            {
                // Pushes the new value to every open segment and marks the manager changed, so the
                // next Flush persists segment state. Segments that Add creates later pick the
                // value up when they are created.
                lock (this)
                {
                    _dumpSize = value;
                    foreach (IIndexAccessor accesser in _accessers)
                    {
                        accesser.DumpSize = _dumpSize;
                    }
                    _hasChanged = true;
                }
            }
        }

        /// <summary>
        /// 解析文档缓存集合中的元素个数超过该值时会返回
        /// </summary>
        public int DumpDocs
        {
            get
            {
                return _dumpDocs;
            }
            set
            {
                // Like DumpSize: every open segment gets the value now, and new segments get it
                // when Add creates them.
                lock (this)
                {
                    _dumpDocs = value;
                    foreach (IIndexAccessor accesser in _accessers)
                    {
                        accesser.DumpDocs = _dumpDocs;
                    }
                    _hasChanged = true;
                }
            }
        }

        /// <summary>
        /// 输出处理数据信息
        /// </summary>
        public bool Output
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return _output;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set
            {
                _output = value;
            }
        }

        /// <summary>
        /// 获得所有索引访问器的索引属性集合
        /// </summary>
        public List<string> IndexFieldNames
        {
            get
            {
                // Builds the union of field names across segments, with no duplicates, in the
                // order each name first appears.
                lock (this)
                {
                    List<string> names = new List<string>();
                    foreach (IIndexAccessor accesser in _accessers)
                    {
                        foreach (string name in accesser.IndexFieldNames)
                        {
                            if (!names.Contains(name))
                            {
                                names.Add(name);
                            }
                        }
                    }
                    return names;
                }
            }
        }

        /// <summary>
        /// 返回所有索引访问器的排序属性集合
        /// </summary>
        public List<string> SortFieldNames
        {
            get
            {
                // Builds the union of sort field names in order of first appearance, the same way
                // IndexFieldNames does.
                lock (this)
                {
                    List<string> names = new List<string>();
                    foreach (IIndexAccessor accesser in _accessers)
                    {
                        foreach (string name in accesser.SortFieldNames)
                        {
                            if (!names.Contains(name))
                            {
                                names.Add(name);
                            }
                        }
                    }
                    return names;
                }
            }
        }

        #endregion

        #region 构造函数及实例化方法

        /// <summary>
        /// 初始化索引管理器
        /// </summary>
        /// <param name="analyzer">文本分析器</param>
        /// <param name="docFormatter">文档格式化器</param>
        /// <param name="indexDocInfoFormatter">索引格式化器</param>
        /// <param name="sequenceDocInfoFormatter">正排格式化器</param>
        internal IndexManager(IAnalyzer analyzer, IFormatter docFormatter, IFormatter indexDocInfoFormatter, IFormatter sequenceDocInfoFormatter)
        {
            // With these defaults the merge levels are 10, 100, 1000 and so on. Each new segment
            // holds 10 ids, and a merge needs ten full segments of one level.
            _accessFactory = new StandardAccessorFactory();
            _minIndexSize = 10;
            _maxIndexSize = int.MaxValue;
            _mergeFactor = 10;
            _dumpSize = 10;
            _dumpDocs = 1000;
            _docCount = 0;

            _analyzer = analyzer;
            _documentFormatter = docFormatter;
            _indexDocInfoFormatter = indexDocInfoFormatter;
            _sequenceDocInfoFormatter = sequenceDocInfoFormatter;

            // The manager starts with no segments and no directory. One of Open, New or OpenOrNew
            // must run before Add or Flush, since both use _directory.
            _accessers = new List<IIndexAccessor>();
        } 
        
        #endregion

        #region IIndexer 成员

        /// <summary>
        /// 打开或创建一个新索引
        /// </summary>
        /// <param name="dir">文件夹</param>
        public void OpenOrNew(IDirectory dir)
        {
            // A missing list file means the directory holds no index, so a new one is started
            // instead.
            if (dir.Exists(_indexFileName))
            {
                Open(dir);
            }
            else
            {
                New(dir);
            }
            _privateDir = true;
        }

        /// <summary>
        /// 打开或创建一个新索引
        /// </summary>
        /// <param name="indexPath">索引文件夹路径</param>
        public void OpenOrNew(string indexPath)
        {
            // The manager built this directory itself, so it clears _privateDir after OpenOrNew
            // has set it, and Close will then close the directory.
            IDirectory dir = new PhysicalDirectory(indexPath);
            OpenOrNew(dir);
            _privateDir = false;
        }

        /// <summary>
        /// 创建一个新索引
        /// </summary>
        /// <param name="indexPath">索引文件夹路径</param>
        public void New(string indexPath)
        {
            // _privateDir is cleared after New(dir) runs, so Close will close the directory built
            // here.
            IDirectory dir = new PhysicalDirectory(indexPath);
            New(dir);
            _privateDir = false;
        }

        /// <summary>
        /// 打开一个索引
        /// </summary>
        /// <param name="indexPath">索引文件夹路径</param>
        /// <param name="mode">访问模式</param>
        public void Open(string indexPath, IndexOpenMode mode)
        {
            IDirectory dir;
            // Either mode builds the same PhysicalDirectory over indexPath.
            if (mode == IndexOpenMode.Read)
            {
                dir = new PhysicalDirectory(indexPath);
            }
            else
            {
                dir = new PhysicalDirectory(indexPath);
            }
            Open(dir);
            _privateDir = false;
        }

        /// <summary>
        /// 创建一个新索引
        /// </summary>
        /// <param name="dir">文件夹</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void New(IDirectory dir)
        {
            // Only binds the directory and marks the manager changed, so the next Flush writes an
            // empty list file. No segment is created until the first Add, and existing entries in
            // _accessers are kept.
            _directory = dir;
            _hasChanged = true;
            _privateDir = true;
        }

        /// <summary>
        /// 打开一个索引
        /// </summary>
        /// <param name="dir">文件夹</param>
        public void Open(IDirectory dir)
        {
            _directory = dir;
            // Drops any segments already loaded, so the list file alone decides which segments are
            // active.
            _accessers.Clear();
            List<string> names = new List<string>();
            Stream stream;
            StreamReader reader;
            string name;
            using (stream = _directory.Open(_indexFileName))
            {
                using (reader = new StreamReader(stream, Encoding.UTF8))
                {
                    // Peek returns -1 at end of stream, which ends the loop. The UTF-8 reader also
                    // consumes the byte-order mark that WriteTxtIndexLst writes.
                    while (reader.Peek() > 0)
                    {
                        name = reader.ReadLine();
                        names.Add(name);
                    }
                }
            }
            IDirectory subDir;
            IIndexAccessor accesser;
            foreach (string s in names)
            {
                name = s;
                // Names are read back exactly as WriteTxtIndexLst wrote them.
                subDir = _directory.OpenDirectory(name);
                // Loaded segments get all three formatters. Segments that Add creates are built
                // from the analyzer alone.
                accesser = _accessFactory.CreateIndexAccesser(_analyzer,
                _documentFormatter, _indexDocInfoFormatter, _sequenceDocInfoFormatter);
                accesser.Open(subDir);
                _accessers.Add(accesser);
            }
            // A tail segment that was already full when saved gets a merge check here. The check's
            // levels are bounded by _docCount, which counts only documents added through this
            // instance.
            if (_accessers.Count > 0 && _accessers[_accessers.Count - 1].IsFull)
            {
                InsureNewAccessor();
            }
            
            _privateDir = true;
        }

        /// <summary>
        /// 添加文档到索引里
        /// </summary>
        /// <param name="doc">文档</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Add(Document doc)
        {
            // DocCount takes the lock itself, so it is read before this method's own lock is
            // entered.
            if (_output)
            {
                Console.WriteLine("添加文档到索引 DocCount = {0}", DocCount);
            }
            lock (this)
            {
                // Raising _docCount before the merge check lets the document just added count
                // toward reaching a merge level.
                _docCount++;
                string dirname;
                IDirectory indexDir;
                IIndexAccessor accessor;
                int seed;
                // The first document ever added creates segment "[0-N].idx", where N is
                // _minIndexSize, and covers ids starting at 0.
                if (_accessers.Count == 0)
                {
                    dirname = GetDirectoryName(0, _minIndexSize);
                    indexDir = _directory.NewDirectory(dirname);
                    accessor = _accessFactory.CreateIndexAccesser(_analyzer);
                    accessor.DumpSize = _dumpSize;
                    accessor.DumpDocs = _dumpDocs;
                    accessor.New(indexDir, 0, _minIndexSize);
                    accessor.Add(doc);
                    _accessers.Add(accessor);
                }
                else if (_accessers[_accessers.Count - 1].IsFull)
                {
                    accessor = _accessers[_accessers.Count - 1];
                    seed = accessor.MaxDocId;
                    dirname = GetDirectoryName(seed, _minIndexSize);
                    indexDir = _directory.NewDirectory(dirname);
                    accessor = _accessFactory.CreateIndexAccesser(_analyzer);
                    accessor.DumpSize = _dumpSize;
                    accessor.DumpDocs = _dumpDocs;
                    accessor.New(indexDir, seed, seed + _minIndexSize);
                    accessor.Add(doc);
                    _accessers.Add(accessor);
                }
                else
                {
                    // Normal path: the document goes to the tail segment.
                    accessor = _accessers[_accessers.Count - 1];
                    accessor.Add(doc);
                    if (accessor.IsFull)
                    {
                        // A segment that has just filled is flushed and the list file rewritten,
                        // so the full segment is on disk and listed before any merge reads it. A
                        // newly created segment reaches the list only on its fill, a merge or a
                        // Flush.
                        accessor.Flush();
                        WriteTxtIndexLst();
                    }
                }
                // Runs after every Add, so merges cascade as soon as enough segments of one level
                // are full.
                InsureNewAccessor();
                _hasChanged = true;
            }
        }

        /// <summary>
        /// 插入一个新的Accessor到索引管理器里
        /// </summary>
        private void InsureNewAccessor()
        {

            // With a factor of 0 or 1 a merge would never shrink the segment list, so merging is
            // skipped.
            if (_mergeFactor <= 1)
            {
                return;
            }

            if (_output)
            {
                Console.WriteLine("尝试新建索引");
            }
            // mergeFactor大于1才能合并
            int index = 0;
            // Tries each level from _minIndexSize upward, multiplying by _mergeFactor. With
            // defaults and _docCount 100, levels 10 and 100 are tried and 1000 ends the loop. A
            // merge at one level can produce a segment that lets the next level merge in the same
            // call.
            for (int seed = _minIndexSize; seed <= _maxIndexSize; seed *= _mergeFactor)
            {
                if (seed > _docCount)
                {
                    break;
                }
                index++;
                bool canMerge = true;
                // Checks the last _mergeFactor segments. Every one must be full and have exactly
                // this level's capacity. If fewer segments exist, the index drops below 0 and
                // there is no merge.
                for (int i = _accessers.Count - 1; i >= _accessers.Count - _mergeFactor; i--)
                {
                    if (i < 0)
                    {
                        canMerge = false;
                        break;
                    }
                    if (_accessers[i].Capacity != seed || _accessers[i].IsFull == false)
                    {
                        canMerge = false;
                        break;
                    }

                }
                if (canMerge)
                {
                    IIndexMerger mg = MergerFactory.CreateIndexMerger(_analyzer, _documentFormatter, _indexDocInfoFormatter, _sequenceDocInfoFormatter);
                    mg.DumpSize = _dumpSize;
                    mg.DumpDocs = _dumpDocs;
                    // Pops the tail segments one by one, newest first, into the merger, so
                    // _accessers briefly lacks them until the merged segment is added back.
                    int i = _mergeFactor;
                    while (i > 0)
                    {
                        mg.Add(_accessers[_accessers.Count - 1]);
                        _accessers.RemoveAt(_accessers.Count - 1);
                        i--;
                    }
                    // The merged directory is named from the merger's MinDocId and Capacity, the
                    // same fields GetIndexDirectorys later uses to list it.
                    string dirname = GetDirectoryName(mg.MinDocId, mg.Capacity);
                    IDirectory dir = _directory.NewDirectory(dirname);
                    IIndexAccessor accessor = mg.Merge(dir);
                    _accessers.Add(accessor);
                    // The list is rewritten before stale directories are removed, so the file
                    // never names a directory that has already been deleted.
                    WriteTxtIndexLst();
                    RemoveInvalidDirectorys();
                    GC.Collect();
                    
                }
            }
        }

        /// <summary>
        /// 根据文档删除一个文档
        /// </summary>
        /// <param name="doc">文档</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Delete(Document doc)
        {
            // Delete works by document id only; the rest of the document is not used.
            Delete(doc.Id);
        }

        /// <summary>
        /// 根据文档的ID删除文档
        /// </summary>
        /// <param name="docId">文档号</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Delete(int docId)
        {
            // Only the first matching segment is told to delete. Deletion only marks the entry,
            // and DocCount subtracts it through Deletes.
            lock (this)
            {
                IIndexAccessor accessor = null;
                int i = 0;
                for (; i < _accessers.Count; i++)
                {
                    // Uses the segment whose issued ids [MinDocId, Seed) cover docId. An id that no
                    // segment has issued is ignored and leaves _hasChanged untouched.
                    if (_accessers[i].MinDocId <= docId && _accessers[i].Seed > docId)
                    {
                        accessor = _accessers[i]; break;
                    }
                }
                if (accessor != null)
                {
                    accessor.Delete(docId);
                    _hasChanged = true;
                }
            }
        }

        /// <summary>
        /// 恢复根据文档ID删除的文档
        /// </summary>
        /// <param name="docId">文档ID</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Undelete(int docId)
        {
            // Every segment whose [MinDocId, MaxDocId) range holds docId is asked to undelete.
            // _hasChanged is set even when no segment matches.
            lock (this)
            {
                foreach (IIndexAccessor accessor in _accessers)
                {
                    if (accessor.MinDocId <= docId && accessor.MaxDocId > docId)
                    {
                        accessor.Undelete(docId);
                    }
                }
                _hasChanged = true;
            }
        }

        /// <summary>
        /// 恢复根据文档删除的文档
        /// </summary>
        /// <param name="doc">文档</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Undelete(Document doc)
        {
            Undelete(doc.Id);
        }

        /// <summary>
        /// 恢复所有删除的文档
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void UndeleteAll()
        {
            // Clears deletion marks in every segment and marks the manager changed.
            lock (this)
            {
                foreach (IIndexAccessor accessor in _accessers)
                {
                    accessor.UndeleteAll();
                }
                _hasChanged = true;
            }
        }

        /// <summary>
        /// 优化索引
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Optimize()
        {
            // Each segment optimizes itself; segments are never combined here. _hasChanged is not
            // set, so a later Flush writes only if something else changed.
            lock (this)
            {
                foreach (IIndexAccessor accessor in _accessers)
                {
                    accessor.Optimize();
                }
            }
        }

        /// <summary>
        /// 分析索引
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Analyse()
        {
            // Runs each segment's own analysis in list order, without touching _hasChanged.
            lock (this)
            {
                foreach (IIndexAccessor accessor in _accessers)
                {
                    accessor.Analyse();
                }
            }
        }

        /// <summary>
        /// 将所有数据写入文件，使其生效
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Flush()
        {
            // Segments are flushed before the list file is rewritten, and the directory is flushed
            // last, so the list only names segments whose data has been written.
            lock (this)
            {
                if (_hasChanged)
                {
                    foreach (IIndexAccessor accessor in _accessers)
                    {
                        accessor.Flush();
                    }
                    WriteTxtIndexLst();
                    _directory.Flush();
                    _hasChanged = false;
                }
            }
        }

        /// <summary>
        /// 关闭所有资源
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Close()
        {
            lock (this)
            {
                // Flush takes the same lock again; a lock on the same thread can be re-entered, so
                // this does not block.
                Flush();
                foreach (IIndexAccessor accessor in _accessers)
                {
                    accessor.Close();
                }
                // Clearing the list means later queries see no segments and get empty or null
                // results.
                _accessers.Clear();

                if (_privateDir == false)
                {
                    _directory.Close();
                }
            }
            // Runs after the lock is released, so collection does not hold up other threads
            // waiting on the manager.
            GC.Collect();
            
        }

        #endregion

        #region IQueriable 成员
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public List<string> SelectPrefixKeyword(string prefix)
        {
            // Gathers matches from every segment in order, skipping nulls, then removes duplicates
            // while keeping first-seen order.
            lock (this)
            {
                List<string> array = new List<string>();
                List<string> words;
                for (int i = 0; i < _accessers.Count; i++)
                {
                    words = _accessers[i].SelectPrefixKeyword(prefix);
                    for (int j = 0; j < words.Count; j++)
                    {
                        if (words[j] != null)
                        {
                            array.Add(words[j]);
                        }
                    }
                }
                return Unique(array.ToArray());
            }
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public List<string> SelectPostfixKeyword(string postfix)
        {
            // Same gathering as SelectPrefixKeyword, using each segment's postfix match.
            lock (this)
            {
                List<string> array = new List<string>();
                List<string> words;
                for (int i = 0; i < _accessers.Count; i++)
                {
                    words = _accessers[i].SelectPostfixKeyword(postfix);
                    for (int j = 0; j < words.Count; j++)
                    {
                        if (words[j] != null)
                        {
                            array.Add(words[j]);
                        }
                    }
                }
                return Unique(array.ToArray());
            }
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public List<string> SelectWildcardKeyword(string wildcard)
        {
            // Same gathering as SelectPrefixKeyword, using each segment's wildcard match.
            lock (this)
            {
                List<string> array = new List<string>();
                List<string> words;
                for (int i = 0; i < _accessers.Count; i++)
                {
                    words = _accessers[i].SelectWildcardKeyword(wildcard);
                    for (int j = 0; j < words.Count; j++)
                    {
                        if (words[j] != null)
                        {
                            array.Add(words[j]);
                        }
                    }
                }
                return Unique(array.ToArray());
            }
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public List<string> SelectRegexKeyword(string pattern)
        {
            // Same gathering as SelectPrefixKeyword; each segment applies the pattern itself.
            lock (this)
            {
                List<string> array = new List<string>();
                List<string> words;
                for (int i = 0; i < _accessers.Count; i++)
                {
                    words = _accessers[i].SelectRegexKeyword(pattern);
                    for (int j = 0; j < words.Count; j++)
                    {
                        if (words[j] != null)
                        {
                            array.Add(words[j]);
                        }
                    }
                }
                return Unique(array.ToArray());
            }
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public List<string> SelectRegexKeyword(string pattern, RegexOptions options)
        {
            // Same as the other regex overload, with the options passed through to each segment.
            lock (this)
            {
                List<string> array = new List<string>();
                List<string> words;
                for (int i = 0; i < _accessers.Count; i++)
                {
                    words = _accessers[i].SelectRegexKeyword(pattern, options);
                    for (int j = 0; j < words.Count; j++)
                    {
                        if (words[j] != null)
                        {
                            array.Add(words[j]);
                        }
                    }
                }
                return Unique(array.ToArray());
            }
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public List<string> GetKeywords()
        {
            // Returns the union of every segment's keywords in first-seen order.
            lock (this)
            {
                List<string> array = new List<string>();
                List<string> words;
                for (int i = 0; i < _accessers.Count; i++)
                {
                    words = _accessers[i].GetKeywords();
                    for (int j = 0; j < words.Count; j++)
                    {
                        if (words[j] != null)
                        {
                            array.Add(words[j]);
                        }
                    }
                }
                return Unique(array.ToArray());
            }
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public List<SequenceDocInfo> SelectSequence(string fieldname, object value)
        {
            // Unlike the other overloads, this one tolerates a null list from a segment and keeps
            // duplicates.
            lock (this)
            {
                List<SequenceDocInfo> infos = new List<SequenceDocInfo>();
                List<SequenceDocInfo> temp;
                foreach (IIndexAccessor accesser in _accessers)
                {
                    temp = accesser.SelectSequence(fieldname, value);
                    if (temp != null)
                    {
                        infos.AddRange(temp);
                    }
                }
                return infos;
            }
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public List<SequenceDocInfo> SelectSequence(string fieldname, object min, object max)
        {
            lock (this)
            {
                // Gathers range matches from all segments, skips nulls and removes duplicates. The
                // result follows segment order and is not sorted.
                List<SequenceDocInfo> infos = new List<SequenceDocInfo>();
                List<SequenceDocInfo> temp;
                for (int i = 0; i < _accessers.Count; i++)
                {
                    temp = _accessers[i].SelectSequence(fieldname, min, max);
                    for (int j = 0; j < temp.Count; j++)
                    {
                        if (temp[j] != null)
                        {
                            infos.Add(temp[j]);
                        }
                    }
                }
                return Unique(infos.ToArray());
            }
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public List<SequenceDocInfo> SelectSequence(string fieldname, object min, object max, bool asc, int length)
        {
            lock (this)
            {
                List<SequenceDocInfo> infos = new List<SequenceDocInfo>();
                List<SequenceDocInfo> temp;
                for (int i = 0; i < _accessers.Count; i++)
                {
                    // Each segment gives up to length entries in the asked order; the combined
                    // list is ordered again by value and cut to length.
                    temp = _accessers[i].SelectSequence(fieldname, min, max, asc, length);
                    for (int j = 0; j < temp.Count; j++)
                    {
                        if (temp[j] != null)
                        {
                            infos.Add(temp[j]);
                        }
                    }
                }
                // Duplicates are removed before sorting and trimming, so they never take up slots.
                // For example, with length 3, two segments returning 3 entries each give up to 6,
                // which are sorted, reversed if descending, and cut to 3.
                infos = Unique(infos.ToArray());
                infos.Sort();
                if (!asc)
                    infos.Reverse();
                if (infos.Count > length)
                    infos.RemoveRange(length, infos.Count - length);
                return infos;
            }
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public List<SequenceDocInfo> SelectSequence(string fieldname, object min, object max, bool asc)
        {
            // int.MaxValue as the length means the trim step never removes anything.
            return SelectSequence(fieldname, min, max, asc, int.MaxValue);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public List<SequenceDocInfo> SelectSequence(string fieldname, object min, object max, int length)
        {
            // Ascending order with the given limit.
            return SelectSequence(fieldname, min, max, true, length);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public List<SequenceDocInfo> SelectSequence(string fieldname, params int[] docIds)
        {
            // Each segment receives the full id list and returns whatever it holds. Results are
            // deduplicated in segment order.
            lock (this)
            {
                List<SequenceDocInfo> infos = new List<SequenceDocInfo>();
                List<SequenceDocInfo> temp;
                for (int i = 0; i < _accessers.Count; i++)
                {
                    temp = _accessers[i].SelectSequence(fieldname, docIds);
                    for (int j = 0; j < temp.Count; j++)
                    {
                        if (temp[j] != null)
                        {
                            infos.Add(temp[j]);
                        }
                    }
                }
                return Unique(infos.ToArray());
            }
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public SequenceDocInfo SelectSequence(string fieldname, int docId)
        {
            // Only the first segment whose [MinDocId, MaxDocId) range holds docId is asked. An id
            // outside all ranges gives null.
            lock (this)
            {
                foreach (IIndexAccessor accesser in _accessers)
                {
                    if (accesser.MinDocId <= docId && accesser.MaxDocId > docId)
                    {
                        return accesser.SelectSequence(fieldname, docId);
                    }
                }
                return null;
            }
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public List<IndexDocInfo> SelectIndex(string fieldname, string keyword)
        {
            // Collects postings from every segment, skips nulls and removes duplicates in segment
            // order.
            lock (this)
            {
                List<IndexDocInfo> infos = new List<IndexDocInfo>();
                List<IndexDocInfo> temp;
                for (int i = 0; i < _accessers.Count; i++)
                {
                    temp = _accessers[i].SelectIndex(fieldname, keyword);
                    for (int j = 0; j < temp.Count; j++)
                    {
                        if (temp[j] != null)
                        {
                            infos.Add(temp[j]);
                        }
                    }
                }
                return Unique(infos.ToArray());
            }
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public List<IndexDocInfo> SelectIndex(string fieldname, string keyword, int length)
        {
            lock (this)
            {
                List<IndexDocInfo> infos = new List<IndexDocInfo>();
                List<IndexDocInfo> temp;
                for (int i = 0; i < _accessers.Count; i++)
                {
                    temp = _accessers[i].SelectIndex(fieldname, keyword, length);
                    for (int j = 0; j < temp.Count; j++)
                    {
                        if (temp[j] != null)
                        {
                            infos.Add(temp[j]);
                        }
                    }
                    // Stops at the first segment that brings the total to length, so later
                    // segments are never read. For example, with length 5, segment results of 3
                    // and then 4 give 7, which is trimmed to 5. Removing duplicates afterwards can
                    // leave fewer than length.
                    if (infos.Count >= length)
                    {
                        infos.RemoveRange(length, infos.Count - length); break;
                    }
                }
                return Unique(infos.ToArray());
            }
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public Document SelectDoc()
        {
            lock (this)
            {
                if (_accessers.Count > 0)
                {
                    // Only the first segment is asked. With no segments the result is null.
                    return _accessers[0].SelectDoc();
                }
                return null;
            }
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public Document SelectDoc(int docId)
        {
            lock (this)
            {
                // Routes docId to the first segment whose [MinDocId, MaxDocId) range holds it. Ids
                // outside every range give null.
                foreach (IIndexAccessor accesser in _accessers)
                {
                    if (accesser.MinDocId <= docId && accesser.MaxDocId > docId)
                    {
                        return accesser.SelectDoc(docId);
                    }
                }
                return null;
            }
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public List<Document> SelectDoc(int[] docIds)
        {
            lock (this)
            {
                // The result has one entry per requested id, in the same order, with null for ids
                // no segment covers. The lock is re-entered on each SelectDoc call.
                List<Document> docs = new List<Document>();
                foreach (int docId in docIds)
                {
                    Document doc = SelectDoc(docId);
                    docs.Add(doc);
                }
                return docs;
            }
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public Document SelectDoc(int docId, IFormatter formatter)
        {
            lock (this)
            {
                // Same routing as SelectDoc(int), with the caller's formatter passed to the
                // segment.
                foreach (IIndexAccessor accesser in _accessers)
                {
                    if (accesser.MinDocId <= docId && accesser.MaxDocId > docId)
                    {
                        return accesser.SelectDoc(docId, formatter);
                    }
                }
                return null;
            }
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public List<Document> SelectDoc(int[] docIds, IFormatter formatter)
        {
            lock (this)
            {
                // Keeps the position of each requested id, with null for ids no segment covers.
                List<Document> docs = new List<Document>();
                foreach (int docId in docIds)
                {
                    Document doc = SelectDoc(docId, formatter);
                    docs.Add(doc);
                }
                return docs;
            }
        }
        #endregion
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private List<T> Unique<T>(T[] arr)
        {
            // Keeps the first occurrence of each element in input order, comparing through the
            // Hashtable's key equality. Hashtable keys cannot be null, which is why every caller
            // drops null entries first.
            List<T> result = new List<T>();
            Hashtable tb = new Hashtable();

            foreach (T t in arr)
            {
                if (!tb.ContainsKey(t))
                {
                    result.Add(t);
                    tb.Add(t, null);
                }
            }
            return result;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private string GetDirectoryName(int seed, int capacity)
        {
            // Produces "[seed-capacity].idx"; for example, (0, 10) gives "[0-10].idx".
            return string.Format("[{0}-{1}].idx", seed, capacity);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private List<string> GetIndexDirectorys()
        {
            // Rebuilds each segment's directory name from its MinDocId and Capacity, in list
            // order. Open can reopen a segment only if these values reproduce the name its
            // directory was created under.
            List<string> names = new List<string>();
            foreach (IIndexAccessor accessor in _accessers)
            {
                names.Add(GetDirectoryName(accessor.MinDocId, accessor.Capacity));
            }
            return names;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void WriteTxtIndexLst()
        {
            Stream stream;
            StreamWriter writer;
            string name;
            // An existing list file is truncated with SetLength(0) before writing, so no lines
            // from a longer earlier list are left behind.
            if (_directory.Exists(_indexFileName))
            {
                using (stream = _directory.Open(_indexFileName))
                {
                    stream.SetLength(0);
                    using (writer = new StreamWriter(stream, Encoding.UTF8))
                    {
                        foreach (string s in GetIndexDirectorys())
                        {
                            name = s;
                            writer.WriteLine(name);
                        }
                    }
                }
            }
            else
            {
                using (stream = _directory.New(_indexFileName, true))
                {
                    using (writer = new StreamWriter(stream, Encoding.UTF8))
                    {
                        foreach (string s in GetIndexDirectorys())
                        {
                            name = s;
                            writer.WriteLine(name);
                        }
                    }
                }
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void RemoveInvalidDirectorys()
        {
            // Stale directories left after a merge are found by the directory's own pattern search
            // and compared by their last path component.
            string[] dirs = _directory.SearchDirectories("[*].idx");
            List<string> indexDirs = GetIndexDirectorys();
            foreach (string dir in dirs)
            {
                FileInfo info = new FileInfo(dir);
                // Keeps every directory named in the current list, and "[not.idx]" in any letter
                // case.
                if (indexDirs.Contains(info.Name)==false 
                    && info.Name.Equals("[not.idx]",StringComparison.CurrentCultureIgnoreCase)==false)
                {
                    try
                    {
                        // A directory that cannot be deleted now is left in place, and a later
                        // merge's cleanup tries it again.
                        _directory.DeleteDirectory(dir);
                    }
                    catch (IOException)
                    {
                        // File cannot be deleted
                    }
                }
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public int CompareTo(object obj)
        {
            // Orders managers by their lowest document id, so an empty manager (-1) sorts first.
            // obj must be an IndexManager.
            return MinDocId.CompareTo((obj as IndexManager).MinDocId);
        }
    }

    /// <summary>
    /// 索引管理器打开方式
    /// </summary>
    public enum IndexOpenMode
    {
        /// <summary>
        /// 只读模式
        /// </summary>
        Read,
        /// <summary>
        /// 可读写模式
        /// </summary>
        ReadWrite
    }
}
