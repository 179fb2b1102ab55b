/*
 * Coordinates the index's component stores (documents, sort sequences, a buffered inverted index,
 * a bundle-hash-sequence inverted index and a keyword list) and keeps a sorted list of
 * soft-deleted document ids. Add writes each document to the document, buffer and sequence stores
 * and rebuilds the keyword list. Every dumpDocs additions, Dump moves posting lists that have
 * grown to dumpSize entries from the buffer into the BHS store. Reads merge and filter results
 * against the deleted-id list, and Optimize later removes those documents physically. New or Open
 * must run before any other call, and Flush persists deletes.idx, dump.ini and every component.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Runtime.Serialization;

using Zendarel.IO;
using Zendarel.Helpers;
using Zendarel.Analysis;
using Zendarel.Documents;
using Zendarel.Index.Formatters;
using System.Text.RegularExpressions;

namespace Zendarel.Index.Accessors.SQLite
{
    /// <summary>
    /// 建引访问器类，主要用于建引和维护索引，所有增加Document的修改操作在dump之前还是在内存中，只有搜索才能读取记录
    /// </summary>
    internal sealed class IndexAccessor : IIndexAccessor, IComparable
    {
        /// <summary>
        /// 删除Document的文件名
        /// </summary>
        const string IDX_DELETE_FILE_NAME = "deletes.idx";
        /// <summary>
        /// dump信息保存的文件名
        /// </summary>
        const string IDX_DUMP_FILE_NAME = "dump.ini";
        /// <summary>
        /// 配置工厂对象
        /// </summary>
        AccessorFactory factory;
        /// <summary>
        /// Dump大小，根据索引需要调整这个参数
        /// </summary>
        int dumpSize;
        /// <summary>
        /// 每次dump保存索引的Document数
        /// </summary>
        int dumpDocs;
        /// <summary>
        /// 累计经过的Document数
        /// </summary>
        int writeDocCounter;
        /// <summary>
        /// 分析器
        /// </summary>
        IAnalyzer analyser;
        /// <summary>
        /// Directory类
        /// </summary>
        IDirectory directory;
        /// <summary>
        /// 文档访问器
        /// </summary>
        IDocumentAccessor docAccesser;
        /// <summary>
        /// 序列访问器
        /// </summary>
        ISequenceAccessor seqAccesser;
        /// <summary>
        /// Bundle-Hash-Sequence存储的索引访问器
        /// </summary>
        IBHSIndexAccessor bhsIdxAccesser;
        /// <summary>
        /// 缓冲索引访问器
        /// </summary>
        IBufferedIndexAccessor bufIdxAccesser;
        /// <summary>
        /// 关键字索引访问器
        /// </summary>
        IKeyIndexAccessor keyAccesser;
        /// <summary>
        /// 文档序列化格式
        /// </summary>
        IFormatter docFormatter;
        /// <summary>
        /// 索引文档信息序列化格式
        /// </summary>
        IFormatter indexDocFormatter;
        /// <summary>
        /// 序列文档信息序列化格式
        /// </summary>
        IFormatter seqDocFormatter;
        /// <summary>
        /// 被删除Document的升序排列Id集合
        /// </summary>
        List<int> delDocIds;
        /// <summary>
        /// 修改标志
        /// </summary>
        bool modified;

        /// <summary>
        /// 文档访问器
        /// </summary>
        public IDocumentAccessor DocAccesser { get { return docAccesser; } }
        /// <summary>
        /// 序列访问器
        /// </summary>
        public ISequenceAccessor SeqAccesser { get { return seqAccesser; } }
        /// <summary>
        /// BHS索引访问器
        /// </summary>
        public IBHSIndexAccessor BHSIdxAccesser { get { return bhsIdxAccesser; } }
        /// <summary>
        /// 缓冲索引访问器
        /// </summary>
        public IBufferedIndexAccessor BufIdxAccesser { get { return bufIdxAccesser; } }
        /// <summary>
        /// 关键词访问器
        /// </summary>
        public IKeyIndexAccessor KeyAccesser { get { return keyAccesser; } }
        /// <summary>
        /// Dump大小
        /// </summary>
        public int DumpSize
        {
            // The lock makes the read consistent with the setter and with Flush, which reads this
            // property while already holding the same reentrant monitor.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get { lock (this) { return dumpSize; } }
            // Setting modified makes the next Flush rewrite dump.ini, so a changed dump size
            // survives a reopen even if no document was added.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set { lock (this) { dumpSize = value; modified = true; } }
        }
        /// <summary>
        /// 每次Dump保存索引的Document数
        /// </summary>
        public int DumpDocs
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get { lock (this) { return dumpDocs; } }
            // Like DumpSize, a change marks the index modified so Flush writes the new value as
            // the second line of dump.ini.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set { lock (this) { dumpDocs = value; modified = true; } }
        }
        /// <summary>
        /// 索引使用的Directory
        /// </summary>
        public IDirectory Directory { get { return directory; } }
        /// <summary>
        /// Document数
        /// </summary>
        public int DocCount { get { return docAccesser.DocCount; } }
        /// <summary>
        /// 索引容量
        /// </summary>
        public int Capacity { get { return (docAccesser.MaxDocId - docAccesser.MinDocId); } }
        /// <summary>
        /// 当前文档种子
        /// </summary>
        public int Seed { get { return docAccesser.Seed; } }
        /// <summary>
        /// 文档编号范围起始号
        /// </summary>
        public int MinDocId { get { return docAccesser.MinDocId; } }
        /// <summary>
        /// 文档编号范围终止号
        /// </summary>
        public int MaxDocId { get { return docAccesser.MaxDocId; } }
        /// <summary>
        /// 索引字段名
        /// </summary>
        public List<string> IndexFieldNames
        {
            // The list is rebuilt on every read, so callers may change it without affecting the
            // index.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                // Buffer field names come first and keep their order; BHS names are appended only
                // if missing. For example, buffer [title, body] and BHS [body, tag] give [title,
                // body, tag].
                List<string> list = new List<string>();
                list.AddRange(bufIdxAccesser.FieldNames);
                // List.Contains is a linear scan, so the merge costs the product of the two field
                // counts, which is small for typical schemas.
                foreach (string name in bhsIdxAccesser.FieldNames)//去除重复的字段
                    if (!list.Contains(name)) list.Add(name);
                return list;
            }
        }
        /// <summary>
        /// 排序字段名
        /// </summary>
        public List<string> SortFieldNames { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] get { return seqAccesser.FieldNames; } }
        /// <summary>
        /// 文档池是否已满
        /// </summary>
        public bool IsFull
        {
            // Seed is compared against the upper bound of the id range. With range 0..100, a seed
            // of 100 reports full and a seed of 99 does not.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get { return docAccesser.Seed >= docAccesser.MaxDocId; }
        }
        /// <summary>
        /// 被删除文档Id的升序列表
        /// </summary>
        public List<int> Deletes { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] get { return delDocIds; } }

        /// <summary>
        /// 构造一个建引访问器
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal IndexAccessor(IAnalyzer analyzer,  IFormatter docFormatter, IFormatter indexDocInfoFormatter, IFormatter sequenceDocInfoFormatter)
        {
            // The component stores always come from the SQLite factory. Defaults of 10 and 100
            // mean that, until Open reads dump.ini or a setter runs, Add dumps after every 100
            // documents and moves keys that have at least 10 buffered postings.
            this.factory = new SQLiteAccessorFactory();
            this.dumpSize = 10;
            this.dumpDocs = 100;
            this.writeDocCounter = 0;
            // A fresh accessor starts unmodified; only New, Add, deletes and setting the dump
            // parameters make Flush do any work.
            this.modified = false;
            this.analyser = analyzer;
            this.docFormatter = docFormatter;
            this.indexDocFormatter = indexDocInfoFormatter;
            this.seqDocFormatter = sequenceDocInfoFormatter;
        }
        /// <summary>
        /// 用标准的序列化器构造一个建引访问器
        /// </summary>
        internal IndexAccessor(IAnalyzer analyzer)
            : this(analyzer, DocumentFormatterFactory.CreateDocumentFormatter(), new IndexDocInfoFormatter(), new SequenceDocInfoFormatter())
        {
        }
        /// <summary>
        /// 初始化访问器对象
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void InitAccessors()
        {
            //初始化文档访问器对象
            this.docAccesser = factory.CreateDocumentAccesser(docFormatter);
            // Each component gets a back reference to this accessor right after creation, before
            // New or Open is called on it.
            this.docAccesser.OwnerIndexAccessor = this;
            //初始化文档访问器的序列访问器对象
            this.seqAccesser = factory.CreateSequenceAccesser(seqDocFormatter);
            this.seqAccesser.OwnerIndexAccessor = this;
            //初始化文档访问器的BHS访问器对象
            this.bhsIdxAccesser = factory.CreateBHSIndexAccesser(analyser, indexDocFormatter);
            this.bhsIdxAccesser.OwnerIndexAccessor = this;
            //初始化文档访问器的缓冲访问器对象
            this.bufIdxAccesser = factory.CreateBufferedIndexAccesser(analyser, indexDocFormatter);
            this.bufIdxAccesser.OwnerIndexAccessor = this;
            //初始化文档访问器的关键词访问器对象
            this.keyAccesser = factory.CreateKeyIndexAccesser();
            this.keyAccesser.OwnerIndexAccessor = this;
        }
        #region 索引构建、维护、文档修改
        /// <summary>
        /// 新建索引文件
        /// </summary>
        /// <param name="dir">Directory类，索引文件操作类</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void New(IDirectory dir)
        {
            // The default range 0..Int32.MaxValue makes Capacity equal Int32.MaxValue.
            New(dir, 0, Int32.MaxValue);
        }
        /// <summary>
        /// 新建索引文件
        /// </summary>
        /// <param name="dir">Directory类，索引文件操作类</param>
        /// <param name="minDocId">文档编号范围起始号</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void New(IDirectory dir, int minDocId)
        {
            New(dir, minDocId, Int32.MaxValue);
        }
        /// <summary>
        /// 新建索引文件
        /// </summary>
        /// <param name="dir">Directory类，索引文件操作类</param>
        /// <param name="minDocId">文档编号范围起始号</param>
        /// <param name="maxDocId">文档编号范围终止号</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void New(IDirectory dir, int minDocId,int maxDocId)
        {
            // The whole creation runs under the instance lock, so no read or Add can see a
            // half-built set of components.
            lock (this)
            {
                // Fresh components are built on each call, replacing any held from an earlier New
                // or Open on this instance.
                InitAccessors();
                directory = dir;
                delDocIds = new List<int>();
                // Only the document store receives the id range; the other stores are created just
                // from the directory.
                docAccesser.New(directory, minDocId, maxDocId);
                seqAccesser.New(directory);
                bhsIdxAccesser.New(directory);
                bufIdxAccesser.New(directory);
                keyAccesser.New(directory);
                // Marked modified so that the first Flush writes deletes.idx and dump.ini even if
                // nothing was added.
                modified = true;
            }
        }
        /// <summary>
        /// 新建索引文件
        /// </summary>
        /// <param name="dir">Directory类，索引文件操作类</param>
        /// <param name="da">文档访问器</param>
        /// <param name="ba">缓冲访问器</param>
        /// <param name="ia">BHS索引访问器</param>
        /// <param name="sa">序列访问器</param>
        /// <param name="ka">关键词访问器</param>
        /// <param name="deletes">被删除文档编号列表</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void New(IDirectory dir,
            IDocumentAccessor da,IBufferedIndexAccessor ba, IBHSIndexAccessor ia, ISequenceAccessor sa, IKeyIndexAccessor ka,
            List<int> deletes)
        {
            // Adopts ready-made components instead of creating them; dumpSize and dumpDocs keep
            // their current values.
            lock (this)
            {
                directory = dir;
                // The list is held by reference, not copied, so later Delete and Optimize calls
                // change the caller's list too. It must already be in ascending order, because
                // every membership test here is a binary search.
                delDocIds = deletes;
                docAccesser = da;
                bufIdxAccesser = ba;
                bhsIdxAccesser = ia;
                seqAccesser = sa;
                keyAccesser = ka;
                //初始化文档访问器对象
                this.docAccesser.OwnerIndexAccessor = this;
                //初始化文档访问器的序列访问器对象
                this.seqAccesser.OwnerIndexAccessor = this;
                //初始化文档访问器的BHS访问器对象
                this.bhsIdxAccesser.OwnerIndexAccessor = this;
                //初始化文档访问器的缓冲访问器对象
                this.bufIdxAccesser.OwnerIndexAccessor = this;
                //初始化文档访问器的关键词访问器对象
                this.keyAccesser.OwnerIndexAccessor = this;
                // Flagged modified so the adopted state is written out on the next Flush.
                modified = true;
            }
        }
        /// <summary>
        /// 打开索引文件
        /// </summary>
        /// <param name="dir">Directory类，索引文件操作类</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Open(IDirectory dir)
        {
            // Loading follows a fixed order: components are created, the deleted-id list and dump
            // parameters are read from their files, and only then is each component opened on the
            // directory.
            lock (this)
            {
                InitAccessors();
                directory = dir;
                delDocIds = new List<int>();
                //删除列表读取
                Stream stream = directory.Open(IDX_DELETE_FILE_NAME);
                StreamReader reader = new StreamReader(stream, Encoding.UTF8);
                while (reader.Peek() > 0) delDocIds.Add(Convert.ToInt32(reader.ReadLine()));
                stream.Close();
                //Dump读取
                if (directory.Exists(IDX_DUMP_FILE_NAME))
                {
                    stream = directory.Open(IDX_DUMP_FILE_NAME);
                    reader = new StreamReader(stream, Encoding.UTF8);
                    // The first line is the dump size and the second the dump document count,
                    // matching the order Flush writes them.
                    dumpSize = Int32.Parse(reader.ReadLine());
                    dumpDocs = Int32.Parse(reader.ReadLine());
                    stream.Close();
                }
                //其他打开
                docAccesser.Open(directory);
                seqAccesser.Open(directory);
                bhsIdxAccesser.Open(directory);
                bufIdxAccesser.Open(directory);
                keyAccesser.Open(directory);
            }
        }
        /// <summary>
        /// 添加Document、建引
        /// </summary>
        /// <param name="doc">文档</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Add(Document doc)
        {
            // The lock covers the whole sequence, including a triggered Dump, so no reader sees a
            // document stored but not yet indexed.
            lock (this)
            {
                //保存Document、建引到缓冲
                docAccesser.Add(doc);
                // New postings always go to the buffered index first; they reach the BHS store
                // only through Dump.
                bufIdxAccesser.Add(doc);
                seqAccesser.Add(doc);
                writeDocCounter++;
                // The keyword store receives the complete key sets of both inverted indexes on
                // every Add, not just the new document's keys.
                keyAccesser.Add(bufIdxAccesser.AllKeys);
                keyAccesser.Add(bhsIdxAccesser.AllKeys);
                // With dumpDocs = 100, the 100th Add since the last reset runs Dump and sets the
                // counter back to 0. The counter is not stored in dump.ini, so it restarts from 0
                // in a new instance.
                if (writeDocCounter >= dumpDocs)
                {
                    Dump();
                    writeDocCounter = 0;
                }
                modified = true;
            }
        }
        /// <summary>
        /// 删除Document
        /// </summary>
        /// <param name="doc">文档</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Delete(Document doc)
        {
            // Only the id is used; the document's content plays no part in the deletion.
            Delete(doc.Id);
        }
        /// <summary>
        /// 删除Document
        /// </summary>
        /// <param name="docId">文档Id</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Delete(int docId)
        {
            lock (this)
            {
                // delDocIds must stay in ascending order, because SelectDoc, HasDeleted and every
                // RemoveDeletedObject test membership with List.BinarySearch. The id is therefore
                // inserted at the index GetItemIndex returns, not appended, and only once.
                if (delDocIds.BinarySearch(docId) >= 0)
                    return;
                int index = BinarySearchHelper.GetItemIndex(delDocIds, docId);
                delDocIds.Insert(index, docId);
                // Reached only when the id was new to the list, so a repeated delete leaves the
                // modified flag unchanged.
                modified = true;
            }
        }
        /// <summary>
        /// 恢复文档
        /// </summary>
        /// <param name="doc">文档</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Undelete(Document doc)
        {
            Undelete(doc.Id);
        }
        /// <summary>
        /// 恢复文档
        /// </summary>
        /// <param name="docId">文档Id</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Undelete(int docId)
        {
            lock (this)
            {
                // A non-negative index means the id is in the deleted list. Undeleting an id that
                // was never deleted, or was already purged by Optimize, throws instead of being
                // ignored.
                int index = BinarySearchHelper.Search(delDocIds, docId);
                if (index >= 0)
                {
                    delDocIds.RemoveAt(index);
                    modified = true;
                }
                else throw new ArgumentOutOfRangeException("无效的文档Id");
            }
        }
        /// <summary>
        /// 恢复所有删除文档
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void UndeleteAll()
        {
            lock (this)
            {
                // Clearing only the soft-delete list restores every pending document at once;
                // documents already removed by Optimize do not come back.
                delDocIds.Clear();
                modified = true;
            }
        }
        /// <summary>
        /// 优化索引结构，删除标记的文档及相关索引
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Optimize()
        {
            // The loop runs over an array copy because delDocIds.Remove inside it would otherwise
            // change the list being enumerated and make the enumerator throw.
            lock (this)
                foreach (int docId in delDocIds.ToArray())
                {
                    // The document store is queried directly, because this class's own
                    // SelectDoc(int) returns null for any id in delDocIds.
                    Document doc = docAccesser.SelectDoc(docId);
                    // Ids whose document the store no longer returns are skipped. The id of a
                    // removed document leaves delDocIds.
                    if (doc != null)
                    {
                        // The full Document is handed to each index store, so it is fetched before
                        // the document store deletes it last. The keyword store is not called
                        // here.
                        bufIdxAccesser.Delete(doc);
                        seqAccesser.Delete(doc);
                        bhsIdxAccesser.Delete(doc);
                        docAccesser.Delete(doc);
                        delDocIds.Remove(docId);
                        modified = true;
                    }
                }
        }
        /// <summary>
        /// 刷新索引数据改变
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Flush()
        {
            // Without pending changes Flush does nothing, so repeated calls are cheap. The flag is
            // cleared only after every step succeeds, so an exception leaves it set and a later
            // Flush writes everything again.
            lock (this)
                if (modified)
                {
                    // Dumping first lets posting lists that reached dumpSize move into the BHS
                    // store before the component stores are flushed.
                    Dump();
                    Stream stream = directory.New(IDX_DELETE_FILE_NAME, true);
                    StreamWriter writer = new StreamWriter(stream, Encoding.UTF8);
                    // Ids are written in list order, which is ascending, so Open can read them
                    // back in the same order.
                    foreach (int delId in delDocIds) writer.WriteLine(delId);
                    writer.Close();
                    stream.Close();
                    stream = directory.New(IDX_DUMP_FILE_NAME, true);
                    writer = new StreamWriter(stream, Encoding.UTF8);
                    // The properties re-enter the lock already held; .NET monitors are reentrant,
                    // so this does not block.
                    writer.WriteLine(DumpSize);
                    writer.WriteLine(DumpDocs);
                    writer.Close();
                    stream.Close();
                    bufIdxAccesser.Flush();
                    docAccesser.Flush();
                    bhsIdxAccesser.Flush();
                    seqAccesser.Flush();
                    keyAccesser.Flush();
                    // The directory is flushed after every component has written its data.
                    directory.Flush();
                    modified = false;
                }
        }
        /// <summary>
        /// 关闭访问器
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Close()
        {
            lock (this)
            {
                // Optimize runs first so documents marked as deleted are removed before the final
                // Flush. Its changes set modified, which makes that Flush write them.
                Optimize();
                Flush();
                // Components are closed only after everything has been flushed; the directory
                // itself stays open.
                docAccesser.Close();
                bufIdxAccesser.Close();
                bhsIdxAccesser.Close();
                seqAccesser.Close();
                keyAccesser.Close();
            }
        }
        /// <summary>
        /// 关闭访问器
        /// </summary>
        /// <param name="closeDir">是否包括Directory</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Close(bool closeDir)
        {
            Close();
            // The directory is closed last, and only when requested, because callers may share it
            // with other accessors.
            if (closeDir) directory.Close();
        }
        #endregion
        #region 关键词查找
        /// <summary>
        /// 按前缀查找关键词
        /// </summary>
        /// <param name="prefix">前缀</param>
        /// <returns>对应关键词</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public List<string> SelectPrefixKeyword(string prefix)
        {
            // Keyword lookups go straight to the keyword store and are not filtered by the
            // deleted-id list.
            lock (this)
                return keyAccesser.SelectPrefix(prefix);
        }
        /// <summary>
        /// 按后缀查找关键词
        /// </summary>
        /// <param name="postfix">后缀</param>
        /// <returns>对应关键词</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public List<string> SelectPostfixKeyword(string postfix)
        {
            lock (this)
                return keyAccesser.SelectPostfix(postfix);
        }
        /// <summary>
        /// 按通配符查找关键词
        /// </summary>
        /// <param name="wildcard">通配符</param>
        /// <returns>对应关键词</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public List<string> SelectWildcardKeyword(string wildcard)
        {
            lock (this)
                return keyAccesser.SelectWildcard(wildcard);
        }
        /// <summary>
        /// 按正则表达式查找关键词
        /// </summary>
        /// <param name="pattern">正则表达式</param>
        /// <returns>对应关键词</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public List<string> SelectRegexKeyword(string pattern)
        {
            lock (this)
                return keyAccesser.SelectRegex(pattern);
        }
        /// <summary>
        /// 按正则表达式查找关键词
        /// </summary>
        /// <param name="pattern">正则表达式</param>
        /// <param name="options">正则参数</param>
        /// <returns>对应关键词</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public List<string> SelectRegexKeyword(string pattern,RegexOptions options)
        {
            lock (this)
                return keyAccesser.SelectRegex(pattern, options);
        }
        /// <summary>
        /// 返回全部关键字
        /// </summary>
        /// <returns>关键字表</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public List<string> GetKeywords()
        {
            lock (this)
                return keyAccesser.GetKeywords();
        }
        #endregion
        #region 文档查找
        /// <summary>
        /// 选择一个文档
        /// </summary>
        /// <returns>沿用已有顺序的文档</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public Document SelectDoc()
        {
            // Unlike the id-based overloads, this does not consult delDocIds, so it returns
            // whatever the document store holds at position 0, or null when it is empty.
            lock (this)
                return docAccesser.DocCount > 0 ? docAccesser[0] : null;
        }
        /// <summary>
        /// 选择一个文档
        /// </summary>
        /// <param name="docId">文档Id</param>
        /// <returns>文档</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public Document SelectDoc(int docId)
        {
            // A deleted id returns null without touching the document store; any other id is
            // passed through, and the result is whatever the store returns for it.
            lock (this)
                return delDocIds.BinarySearch(docId) < 0 ? docAccesser.SelectDoc(docId) : null;
        }
        /// <summary>
        /// 选择制定文档编号集合
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public List<Document> SelectDoc(int[] docIds)
        {
            lock (this)
            {
                // The store's list is filtered in place and keeps its order.
                List<Document> result = docAccesser.SelectDoc(docIds);
                return RemoveDeletedObject(result);
            }
        }
        /// <summary>
        /// 选择一个文档
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public Document SelectDoc(int docId, IFormatter formatter)
        {
            // Same deleted-id check as SelectDoc(int), but decoding uses the caller's formatter
            // instead of the store's default.
            lock (this)
                return delDocIds.BinarySearch(docId) < 0 ? docAccesser.SelectDoc(docId, formatter) : null;
        }
        /// <summary>
        /// 查找序列
        /// </summary>
        /// <param name="fieldname">字段名</param>
        /// <param name="value">值</param>
        /// <returns>序列文档信息列表</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public List<SequenceDocInfo> SelectSequence(string fieldname, object value)
        {
            lock (this)
            {
                // Entries whose DocId is in the deleted list are removed after the store query, in
                // place and in the store's order.
                List<SequenceDocInfo> result = seqAccesser.SelectSequence(fieldname, value);
                return RemoveDeletedObject(result);
            }
        }
        /// <summary>
        /// 查找序列
        /// </summary>
        /// <param name="fieldname">字段名</param>
        /// <param name="min">最小值</param>
        /// <param name="max">最大值</param>
        /// <returns>序列文档信息列表</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public List<SequenceDocInfo> SelectSequence(string fieldname, object min, object max)
        {
            lock (this)
            {
                List<SequenceDocInfo> result = seqAccesser.SelectSequence(fieldname, min, max);
                return RemoveDeletedObject(result);
            }
        }
        /// <summary>
        /// 查找序列
        /// </summary>
        /// <param name="fieldname">字段名</param>
        /// <param name="min">最小值</param>
        /// <param name="max">最大值</param>
        /// <param name="asc">排序标记</param>
        /// <param name="length">长度</param>
        /// <returns>序列文档信息列表</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public List<SequenceDocInfo> SelectSequence(string fieldname, object min, object max, bool asc, int length)
        {
            lock (this)
            {
                // The length limit goes to the sequence store before deleted entries are filtered
                // out, so the returned list can be shorter than length.
                List<SequenceDocInfo> result = seqAccesser.SelectSequence(fieldname, min, max, asc, length);
                return RemoveDeletedObject(result);
            }
        }
        /// <summary>
        /// 查找序列
        /// </summary>
        /// <param name="fieldname">字段名</param>
        /// <param name="min">最小值</param>
        /// <param name="max">最大值</param>
        /// <param name="asc">排序标记</param>
        /// <returns>序列文档信息列表</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public List<SequenceDocInfo> SelectSequence(string fieldname, object min, object max, bool asc)
        {
            lock (this)
            {
                List<SequenceDocInfo> result = seqAccesser.SelectSequence(fieldname, min, max, asc);
                return RemoveDeletedObject(result);
            }
        }
        /// <summary>
        /// 查找序列
        /// </summary>
        /// <param name="fieldname">字段名</param>
        /// <param name="min">最小值</param>
        /// <param name="max">最大值</param>
        /// <param name="length">长度</param>
        /// <returns>序列文档信息列表</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public List<SequenceDocInfo> SelectSequence(string fieldname, object min, object max, int length)
        {
            lock (this)
            {
                // As in the other length overloads, filtering happens after the limit is applied,
                // so fewer than length entries may come back.
                List<SequenceDocInfo> result = seqAccesser.SelectSequence(fieldname, min, max, length);
                return RemoveDeletedObject(result);
            }
        }
        /// <summary>
        /// 查找序列
        /// </summary>
        /// <param name="fieldname">字段名</param>
        /// <param name="docIds">文档编号</param>
        /// <returns>序列文档信息列表</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public List<SequenceDocInfo> SelectSequence(string fieldname, params int[] docIds)
        {
            lock (this)
            {
                List<SequenceDocInfo> result = seqAccesser.SelectSequence(fieldname, docIds);
                return RemoveDeletedObject(result);
            }
        }
        /// <summary>
        /// 查找序列
        /// </summary>
        /// <param name="fieldname">字段名</param>
        /// <param name="docId">文档ID</param>
        /// <returns>序列文档信息</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public SequenceDocInfo SelectSequence(string fieldname, int docId)
        {
            lock (this)
            {
                // A missing entry and a deleted document both yield null, so callers cannot tell
                // the two cases apart.
                SequenceDocInfo sdi = seqAccesser.SelectSequence(fieldname, docId);
                return sdi == null || HasDeleted(sdi.DocId) ? null : sdi;
            }
        }
        /// <summary>
        /// 按关键词查找索引记录
        /// </summary>
        /// <param name="fieldname">字段名</param>
        /// <param name="keyword">关键字</param>
        /// <returns>索引文档信息</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public List<IndexDocInfo> SelectIndex(string fieldname, string keyword)
        {
            lock (this)
            {
                // Postings for one keyword may sit in both the buffer and the BHS store, so the
                // two lists are joined and sorted by IndexDocInfo's own ordering.
                List<IndexDocInfo> iafList = new List<IndexDocInfo>();
                List<IndexDocInfo> idilBuf = bufIdxAccesser.SelectIndex(fieldname, keyword);
                List<IndexDocInfo> idilBhs = bhsIdxAccesser.SelectIndex(fieldname, keyword);
                // Either store may return null for an unknown key; the null is skipped rather than
                // added, and two nulls give an empty list.
                if (idilBuf != null) iafList.AddRange(idilBuf);
                if (idilBhs != null) iafList.AddRange(idilBhs);
                iafList.Sort();
                return RemoveDeletedObject(iafList);
            }
        }
        /// <summary>
        /// 按关键词和长度查找索引记录
        /// </summary>
        /// <param name="fieldname">字段名</param>
        /// <param name="keyword">关键词</param>
        /// <param name="length">长度</param>
        /// <returns>索引文档信息列表</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public List<IndexDocInfo> SelectIndex(string fieldname, string keyword,int length)
        {
            lock (this)
            {
                // The buffer is asked first. If it alone fills the limit, the BHS store is never
                // queried.
                List<IndexDocInfo> idilBuf = bufIdxAccesser.SelectIndex(fieldname, keyword,length);
                // The buffer's list is copied before filtering, because RemoveDeletedObject
                // removes items in place and would otherwise change the list the buffer returned.
                if (idilBuf != null && idilBuf.Count == length) return RemoveDeletedObject(new List<IndexDocInfo>(idilBuf));
                // The BHS request is reduced by what the buffer supplied. For a limit of 20 and 5
                // buffered postings, the BHS store is asked for 15.
                if (idilBuf != null) length -= idilBuf.Count;
                List<IndexDocInfo> idilBhs = bhsIdxAccesser.SelectIndex(fieldname, keyword,length);
                List<IndexDocInfo> iafList = new List<IndexDocInfo>();
                if (idilBuf != null) iafList.AddRange(idilBuf);
                if (idilBhs != null) iafList.AddRange(idilBhs);
                // This merge is not sorted, so buffered postings come before BHS ones. Filtering
                // can leave fewer than length entries.
                return RemoveDeletedObject(iafList);
            }
        }
        #endregion
        /// <summary>
        /// Dump全部关键词的逆文档序列数据
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Dump()
        {
            // Dump takes no lock of its own. Add and Flush call it while holding the instance
            // lock, but a direct call runs without it.
            ConsoleHelper.WriteTitle("Word dump...");
            foreach (string name in bufIdxAccesser.FieldNames)
            {
                List<string> arrDel = new List<string>();
                foreach (string key in bufIdxAccesser.GetKeys(name))
                {
                    List<IndexDocInfo> list = bufIdxAccesser.SelectIndex(name, key);
                    // Only keys whose buffered posting list has reached dumpSize move. With
                    // dumpSize = 10, a key with 12 postings goes to the BHS store and one with 9
                    // stays buffered.
                    if (list.Count >= dumpSize)
                    {
                        bhsIdxAccesser.Add(name, key, list);
                        // Keys are collected and deleted from the buffer after the key loop ends,
                        // so the sequence from GetKeys is not changed while it is being
                        // enumerated.
                        arrDel.Add(key);
                    }
                }
                // The console line reports how many keys of this field moved to the BHS store.
                ConsoleHelper.WriteKeyValue(name, arrDel.Count);
                foreach (string key in arrDel)
                    bufIdxAccesser.Delete(name, key);
            }
            ConsoleHelper.WriteLine("done.");
            // A full collection is forced after moving the posting lists.
            GC.Collect();
        }
        /// <summary>
        /// 输出索引分析信息
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Analyse()
        {
            // The summary covers counts, the seed, the full flag, the dump size and the id range,
            // followed by each component's own analysis in turn.
            lock (this)
            {
                ConsoleHelper.WriteTitle("Index [IndexSeqAccessor] analysis...");
                ConsoleHelper.WriteKeyValue("Document number", DocCount);
                ConsoleHelper.WriteKeyValue("Document seed", Seed);
                ConsoleHelper.WriteKeyValue("Document full", IsFull);
                ConsoleHelper.WriteKeyValue("Dump size", DumpSize);
                ConsoleHelper.WriteKeyValue("Seed blance", String.Format("{0} - {1}", MinDocId, MaxDocId));
                docAccesser.Analyse();
                bufIdxAccesser.Analyse();
                bhsIdxAccesser.Analyse();
                seqAccesser.Analyse();
                keyAccesser.Analyse();
                ConsoleHelper.WriteLine();
            }
        }
        /// <summary>
        /// 比较大小
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public int CompareTo(object obj)
        {
            // Ordering is delegated to the document stores. A null or non-IIndexAccessor argument
            // makes the as-cast yield null, and the member access then throws
            // NullReferenceException.
            lock (this)
                return docAccesser.CompareTo((obj as IIndexAccessor).DocAccesser);
        }
        #region 私有方法
        /// <summary>
        /// 判断文档是否已经被删除
        /// </summary>
        /// <param name="docId">文档编号</param>
        /// <returns>是否已被删除</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool HasDeleted(int docId)
        {
            // BinarySearch gives a correct answer only because delDocIds is kept in ascending
            // order.
            lock (this)
                return delDocIds.BinarySearch(docId) >= 0 ? true : false;
        }
        /// <summary>
        /// 按指定次序除去被删除的文档
        /// </summary>
        /// <param name="list">文档编号列表</param>
        /// <returns>已除去被删除文档的编号列表</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private List<Document> RemoveDeletedObject(List<Document> list)
        {
            // Removal is in place on the caller's list, and the same instance is returned. Callers
            // already hold the lock, which re-enters here.
            lock (this)
                for (int i = 0; i < list.Count; i++)
                    if (delDocIds.BinarySearch(list[i].Id) >= 0)
                    {
                        // The index steps back after a removal so the element that shifted into
                        // slot i is checked too. For ids [3, 5, 7] with 5 deleted, i = 1 removes
                        // 5, i becomes 0, and the next pass checks 7 at index 1.
                        list.RemoveAt(i--);
                    }
            return list;
        }
        /// <summary>
        /// Same in-place filter as the Document overload, keyed on SequenceDocInfo.DocId and
        /// keeping the input order.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private List<SequenceDocInfo> RemoveDeletedObject(List<SequenceDocInfo> list)
        {
            lock (this)
                for (int i = 0; i < list.Count; i++)
                    if (delDocIds.BinarySearch(list[i].DocId) >= 0)
                    {
                        list.RemoveAt(i--);
                    }
            return list;
        }
        /// <summary>
        /// Same in-place filter for posting entries, keyed on IndexDocInfo.DocId. Both SelectIndex
        /// overloads pass it a list they built themselves, so no store's list is changed.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private List<IndexDocInfo> RemoveDeletedObject(List<IndexDocInfo> list)
        {
            lock (this)
                for (int i = 0; i < list.Count; i++)
                    if (delDocIds.BinarySearch(list[i].DocId) >= 0)
                    {
                        list.RemoveAt(i--);
                    }
            return list;
        }
        #endregion
    }
}
