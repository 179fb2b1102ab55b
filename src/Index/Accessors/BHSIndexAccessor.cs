/*
 * Keeps an inverted index that is split by field. For each field, a hash storage maps a keyword to
 * an array of positions. Each position points to a block in one shared data file, and each block
 * holds length-prefixed, compressed, serialized document lists. New or Open must run first: they
 * bind the directory, the field-name list and the block space manager. Per-field storages are then
 * opened or created lazily, with the field's place in the name list choosing its directory. Add
 * and AppendData write blocks and register their positions, while SelectIndex and DeleteIndexDoc
 * walk the records inside those blocks. Flush persists field names, storages and the data file
 * only after a change. Every member locks on the instance, and private helpers re-enter that same
 * lock.
 */
namespace Zendarel.Index.Accessors
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Runtime.Serialization;
    using System.Text;
    using Zendarel.Analysis;
    using Zendarel.Collections;
    using Zendarel.Documents;
    using Zendarel.Exceptions;
    using Zendarel.Helpers;
    using Zendarel.IO;
    using Zendarel.SpaceManagement;
    #region IndexAccessor BHS存储

    /// <summary>
    /// 索引访问器。
    /// </summary>
    internal class BHSIndexAccessor : IBHSIndexAccessor
    {
        /// <summary>
        /// Name of the shared data file that the space manager allocates keyword blocks in.
        /// </summary>
        private const string _ext = "ext.bhsidx";
        /// <summary>
        /// File that lists the field names one per line; a name's line number is the index used in
        /// its storage directory name.
        /// </summary>
        private const string DefaultConfigFileName = "fields.bhsidx";
        /// <summary>
        /// Suffix of each per-field storage directory, which is named "{index}.bhsidx"; for
        /// example, the field at list position 2 lives in "2.bhsidx".
        /// </summary>
        private const string DefaultBHSIndexName = "bhsidx";

        /// <summary>
        /// Cache of the per-field storages opened so far in this session, keyed by field name and
        /// filled lazily by GetBHS and FindBHS.
        /// </summary>
        private IDictionary<string, IBHS> _indexDic;
        /// <summary>
        /// Ordered field names; the order must never change, because a field's position selects its
        /// directory.
        /// </summary>
        private List<string> _fieldNames;
        private IFormatter _formatter;
        private IDirectory _directory;
        private IAnalyzer _analyzer;
        private ISpaceManager _spaceMgr;
        /// <summary>
        /// Set by every change and cleared by Flush, so a Flush with nothing changed writes
        /// nothing.
        /// </summary>
        private bool _isDirty = false;
        /// <summary>
        /// Initial capacity passed to the hash storage of a field that is created for the first
        /// time.
        /// </summary>
        private const int DefaultCapacity = 2;
        /// <summary>
        /// Cleared on every Add and refilled only when that Add creates a new keyword, so it holds
        /// at most that one keyword.
        /// </summary>
        private List<string> _AllKeys;
        private IIndexAccessor _OwnerIndexAccessor;

        public IIndexAccessor OwnerIndexAccessor
        {
            get { return _OwnerIndexAccessor; }
            set { _OwnerIndexAccessor = value; }
        }


        /// <summary>
        /// 获取索引存储的文件夹结构。
        /// </summary>
        public IDirectory Directory
        {
            get { lock (this) { return _directory; } }
        }

        /// <summary>
        /// 获取字段名的集合。字段名不能重复。
        /// </summary>
        public List<String> FieldNames
        {
            // Returns the live list, not a copy, so a caller's later reads and writes happen
            // outside the lock.
            get { lock (this) { return _fieldNames; } }
        }


        /// <summary>
        /// 获取索引所有键值的集合。
        /// </summary>
        public List<string> AllKeys
        {
            get
            {
                lock (this)
                {
                    return _AllKeys;
                }
            }
        }

        /// <summary>
        /// Binds no directory; New or Open must be called before any other member, since both set
        /// the directory, field list, cache and space manager.
        /// </summary>
        internal BHSIndexAccessor(IAnalyzer analyzer, IFormatter formatter)
        {
            _isDirty = false;
            _formatter = formatter;
            _analyzer = analyzer;
            _AllKeys = new List<string>();
        }

        /// <summary>
        /// 创建新索引。
        /// </summary>
        /// <param name="dir">索引存储的文件夹。</param>
        public void New(IDirectory dir)
        {
            // Starts empty and marks the accessor dirty, so the first Flush writes a config file
            // even before any field exists.
            lock (this)
            {
                _directory = dir;
                _fieldNames = new List<string>();
                _indexDic = new Dictionary<string, IBHS>();
                Stream stream = _directory.New(_ext);
                _spaceMgr = new BitTag(stream);
                _isDirty = true;
            }
        }

        /// <summary>
        /// 打开索引。
        /// </summary>
        /// <param name="dir">索引存储的文件夹。</param>
        public void Open(IDirectory dir)
        {
            // Field storages are not opened here; only the name list is read, and each storage is
            // loaded when first used. The dirty flag stays false.
            lock (this)
            {
                _directory = dir;
                _fieldNames = ReadConfig();
                _indexDic = new Dictionary<string, IBHS>();
                Stream stream = _directory.Open(_ext);
                _spaceMgr = new BitTag(stream);
            }
        }

        /// <summary>
        /// 添加指定字段和关键词的索引信息。
        /// </summary>
        /// <param name="fieldname">字段名。</param>
        /// <param name="keyword">关键词。</param>
        /// <param name="docList">声明关键词的文档序列。</param>
        public void Add(string fieldname, string keyword, List<IndexDocInfo> docList)
        {
            lock (this)
            {
                // Clearing first makes AllKeys reflect only this call: it ends up holding the
                // keyword if the keyword is new, and otherwise stays empty.
                _AllKeys.Clear();
                IBHS bhs = GetBHS(fieldname);
                if (bhs.ContainsKey(keyword))
                {
                    long[] positions = bhs[keyword] as long[];
                    // The doc list is never merged into existing data; each call writes a new
                    // block and adds its position. For example, a 100-byte compressed list gets a
                    // 104-byte block with the length at offset 0 and the data at offset 4.
                    byte[] bytes = ObjectConverter.DocListToBytes(docList, _formatter);
                    bytes = CompressionHelper.Compress(bytes);
                    byte[] lengthByte = BitConverter.GetBytes(bytes.Length);
                    ISpaceBlock block = _spaceMgr.Allocate(4 + bytes.Length);
                    block.SetData(lengthByte, 0);
                    block.SetData(bytes, 4);
                    // The position array is replaced with a longer copy rather than grown in
                    // place, so the storage holds the new array.
                    List<long> posList = new List<long>(positions);
                    posList.Add(block.Position);
                    bhs[keyword] = posList.ToArray();
                }
                else
                {
                    byte[] bytes = ObjectConverter.DocListToBytes(docList, _formatter);
                    bytes = CompressionHelper.Compress(bytes);
                    byte[] lengthByte = BitConverter.GetBytes(bytes.Length);
                    ISpaceBlock block = _spaceMgr.Allocate(4 + bytes.Length);
                    block.SetData(lengthByte, 0);
                    block.SetData(bytes, 4);
                    long[] positions = new long[] { block.Position };
                    bhs.Add(keyword, positions);
                    _AllKeys.Add(keyword);
                }
                _isDirty = true;
            }
        }

        /// <summary>
        /// 添加指定field和keyword的索引内容。
        /// </summary>
        /// <param name="fieldname">字段名。</param>
        /// <param name="keyword">关键词。</param>
        /// <param name="blocks">存储关键词的存储块数组。</param>
        public void AppendData(string fieldname, string keyword, List<ISpaceBlock> blocks)
        {
            lock (this)
            {
            _isDirty = true;
            // The new block is sized to the exact sum of the source blocks' used sizes. For
            // example, sources of 104 and 60 bytes give a 164-byte block.
            int length = 0;
            foreach (ISpaceBlock b in blocks)
            {
                length += b.Header.Size;
            }
            IBHS bhs = GetBHS(fieldname);
            ISpaceBlock block = _spaceMgr.Allocate(length);
            // The position is registered before any data is copied; the copy loop below then fills
            // the block.
            if (bhs.ContainsKey(keyword))
            {
                long[] positions = bhs[keyword] as long[];
                List<long> posList = new List<long>(positions);
                posList.Add(block.Position);
                bhs[keyword] = posList.ToArray();
            }
            else
            {
                long[] positions = new long[] { block.Position };
                bhs.Add(keyword, positions);
            }
            // Each source block already holds length-prefixed records, so copying raw bytes gives
            // one block with several records, which SelectIndex and DeleteIndexDoc read in a loop.
            foreach (ISpaceBlock b in blocks)
            {
                int index = 0;
                while (index < b.Header.Size)
                {
                    // Bytes are copied in chunks of up to 32768 and appended at the target's
                    // current size. For the example above, the second source starts at offset 104.
                    byte[] bytes = b.GetData(index, 32768);
                    block.SetData(bytes, block.Header.Size);
                    index += bytes.Length;
                }
            }
            // After the copy, the used size must equal the allocated capacity; any difference
            // means a source's size changed during the copy.
            System.Diagnostics.Debug.Assert(block.Header.Size == block.Header.Capacity, "block.Header.Size != block.Header.Capacity", string.Format("{0} != {1}", block.Header.Size, block.Header.Capacity));
            }
        }

        /// <summary>
        /// 删除指定的索引。
        /// </summary>
        /// <param name="fieldname">字段名。</param>
        /// <param name="keyword">关键词。</param>
        public void Delete(string fieldname, string keyword)
        {
            lock (this)
            {
                IBHS bhs = GetBHS(fieldname);
                if (bhs.ContainsKey(keyword))
                {
                    // Only the keyword's entry is removed; the space manager is not called for its
                    // blocks.
                    bhs.Remove(keyword);
                    _isDirty = true;
                }
            }
        }

        /// <summary>
        /// 将文档的所有索引字段相关的索引内容在索引文件中删除。
        /// </summary>
        /// <param name="doc">文档对象。</param>
        public void Delete(Document doc)
        {
            lock (this)
            {
                foreach (Field field in doc.Fields)
                {
                    // Only fields flagged for indexing are processed; an analysed field's keywords
                    // come from the analyser, and any other field uses its whole value as the
                    // keyword.
                    if ((field.Attribute & FieldAttributes.Index) == FieldAttributes.Index)
                    {
                        // GetBHS creates a storage and a field name for a field that was never
                        // indexed.
                        IBHS bhs = GetBHS(field.Name);
                        if ((field.Attribute & FieldAttributes.Analyse) == FieldAttributes.Analyse)
                        {
                            ITokenStream stream = _analyzer.GetTokenStream(field);
                            try
                            {
                                // A null token stream is treated as having no tokens; the finally
                                // block disposes the stream even if a deletion throws.
                                while (stream != null && stream.Next())
                                {
                                    DeleteIndexDoc(bhs, stream.Current.Keyword, doc.Id);
                                    _isDirty = true;
                                }
                            }
                            finally
                            {
                                if (stream != null) stream.Dispose();
                            }
                        }
                        else
                        {
                            // The keyword is the field value's string form, so it must match the
                            // string used when the field was added.
                            string word = field.Value.ToString();
                            DeleteIndexDoc(bhs, word, doc.Id);
                            _isDirty = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 返回指定的字段和关键词匹配的所有索引信息。
        /// </summary>
        public List<IndexDocInfo> SelectIndex(string fieldname, string keyword)
        {
            // int.MaxValue removes the limit in practice, so the result is never trimmed.
            return SelectIndex(fieldname, keyword, int.MaxValue);
        }

        /// <summary>
        /// 返回指定的字段和关键词匹配的所有索引信息。设置搜索结果长度超过length时即终止搜索。
        /// </summary>
        public List<IndexDocInfo> SelectIndex(string fieldname, string keyword, int length)
        {
            lock (this)
            {
                // FindBHS does not create fields, so an unknown field returns null. A known field
                // with a missing keyword returns an empty list.
                IBHS bhs = FindBHS(fieldname);
                if (bhs != null)
                {
                    List<IndexDocInfo> result = new List<IndexDocInfo>();
                    if (bhs.ContainsKey(keyword))
                    {
                        long[] positions = bhs[keyword] as long[];
                        if (positions != null)
                        {
                            Console.Write("Search Field:{0} Keyword:{1} Length:{2} Arr[{3}]...", fieldname, keyword, length, positions.Length);
                        }
                        // cnt counts the blocks visited, including those that fail and those ended
                        // early by the limit, and is printed after the loop.
                        int cnt = 0;
                        foreach (long position in positions)
                        {
                            cnt++;
                            try
                            {
                                ISpaceBlock block = _spaceMgr.GetBlock(position);
                                int index = 0;
                                while (index < block.Header.Size)
                                {
                                    // Each record is a 4-byte length followed by that many
                                    // compressed bytes; the loop keeps reading records until it
                                    // reaches the block's used size.
                                    byte[] bytes = block.GetData(index, 4);
                                    index += 4;
                                    bytes = block.GetData(index, BitConverter.ToInt32(bytes, 0));
                                    index += bytes.Length;
                                    bytes = CompressionHelper.Decompress(bytes);
                                    result.AddRange(ObjectConverter.BytesToDocList(bytes, _formatter));
                                    // The limit is checked after every record, so the result can
                                    // overshoot by up to one record's entries; the trim below
                                    // removes the extra.
                                    if (result.Count >= length)
                                    {
                                        break;
                                    }
                                }

                                // Repeats the limit check so that breaking out of the record loop
                                // also stops the loop over blocks.
                                if (result.Count >= length)
                                {
                                    break;
                                }
                            }
                            catch (Exception ex)
                            {
                                // A failing block is logged and skipped, so its records are
                                // missing but the other blocks still contribute.
                                ExceptionManager.Publish(ex, ExceptionPublishWays.LogFile);
                            }
                        }
                        Console.WriteLine("Temp Result Count={0}", cnt);
                    }
                    // Trims the overshoot. For example, with length 10, records yielding 8 and 7
                    // entries give 15 entries, cut back to the first 10.
                    if (result.Count > length)
                    {
                        result.RemoveRange(length, result.Count - length);
                    }
                    return result;
                }
                return null;
            }
        }

        /// <summary>
        /// 返回指定的字段和关键词匹配的所有索引内容。
        /// </summary>
        public List<ISpaceBlock> SelectIndexBlocks(string fieldname, string keyword)
        {
            lock (this)
            {
                IBHS bhs = FindBHS(fieldname);
                // Returns the raw blocks, which can be passed to AppendData to copy a keyword's
                // data into another accessor. A missing field or keyword returns null.
                if (bhs != null && bhs.ContainsKey(keyword))
                {
                    long[] positions = bhs[keyword] as long[];
                    List<ISpaceBlock> blocks = new List<ISpaceBlock>();
                    foreach (long pos in positions)
                    {
                        blocks.Add(_spaceMgr.GetBlock(pos));
                    }
                    return blocks;
                }
                return null;
            }
        }

        #region Tools

        /// <summary>
        /// 获取此索引名字段的枚举器。
        /// </summary>
        /// <param name="fieldname">此索引名。</param>
        internal IDictionaryEnumerator GetEnumerator(string fieldname)
        {
            lock (this)
            {
                IBHS bhs = FindBHS(fieldname);
                // Uses FindBHS, so enumerating an unknown field returns null without creating it.
                return bhs == null ? null : bhs.GetEnumerator();
            }
        }

        /// <summary>
        /// 获取指定字段的索引数目。
        /// </summary>
        /// <param name="fieldname">字段.</param>
        internal int GetIndexCount(string fieldname)
        {
            lock (this)
            {
                IBHS bhs = FindBHS(fieldname);
                // An unknown field counts as 0 and is not created.
                return bhs == null ? 0 : bhs.Count;
            }
        }

        public ICollection GetKeys(string fieldname)
        {
            lock (this)
            {
                IBHS bhs = FindBHS(fieldname);
                // An unknown field returns an empty array rather than null.
                return bhs == null ? new string[] { } : bhs.Keys;
            }
        }

        #region IIndexAccessor 成员

        public void Flush()
        {
            lock (this)
            {
                // Writes the config first so the stored name order matches the directories the
                // storages use, then flushes storages, the data file and the directory.
                if (_isDirty)
                {
                    WriteConfig(_fieldNames);
                    foreach (IBHS bhs in _indexDic.Values)
                    {
                        bhs.Flush();
                    }
                    _spaceMgr.Flush();
                    _directory.Flush();
                    _isDirty = false;
                }
            }
        }

        public void Close()
        {
            lock (this)
            {
                Flush();
                // Flush runs first so pending changes are written before the storages and the
                // space manager are closed. The caches are then emptied.
                foreach (IBHS bhs in _indexDic.Values)
                {
                    bhs.Close();
                }
                _indexDic.Clear();
                _fieldNames.Clear();
                _spaceMgr.Close();
            }
        }

        #endregion

        /// <summary>
        /// 分析每个索引字段存储占用的空间。
        /// </summary>
        public void Analyse()
        {
            lock (this)
            {
                ConsoleHelper.WriteTitle("索引存储信息");
                foreach (string name in FieldNames)
                {
                    // Makes sure the field's storage is loaded into the cache so the lookup on the
                    // next line finds it.
                    FindBHS(name);
                    ConsoleHelper.WriteKeyValue("索引字段", String.Format("{0} {1}", name, _indexDic[name].Count));
                }
                // Prints the data file length in megabytes; for example, 5242880 bytes shows as
                // 5.0.
                ConsoleHelper.WriteKeyValue("数据存储区", _spaceMgr.StreamLength / 1048576.0);
                ConsoleHelper.WriteLine();
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// 获取指定字段的BHS存储对象，不存在时自动添加。
        /// </summary>
        /// <param name="fieldname">字段名。</param>
        private IBHS GetBHS(string fieldname)
        {
            lock (this)
            {
                // Cache hit: the storage was already opened or created in this session.
                if (_indexDic.ContainsKey(fieldname))
                {
                    return _indexDic[fieldname];
                }
                // A known name reopens the directory at its list position; for example, index 1
                // opens "1.bhsidx".
                int index = _fieldNames.IndexOf(fieldname);
                if (index >= 0) //索引存在
                {
                    IDirectory d = _directory.OpenDirectory(String.Format("{0}.{1}", index, DefaultBHSIndexName));
                    IBHS bhs = new BigHashStorage(d, _formatter);
                    _indexDic.Add(fieldname, bhs);
                    return bhs;
                }
                else //索引不存在
                {
                    // A new field takes the next index; for example, with 3 names it gets
                    // "3.bhsidx". It is then appended so that its index matches its position.
                    index = _fieldNames.Count;
                    IDirectory d = _directory.NewDirectory(String.Format("{0}.{1}", index, DefaultBHSIndexName));
                    IBHS bhs = new BigHashStorage(d, DefaultCapacity, _formatter);
                    _fieldNames.Add(fieldname);
                    _indexDic.Add(fieldname, bhs);
                    return bhs;
                }
            }
        }

        /// <summary>
        /// 获取指定字段的索引，不进行自动添加操作。
        /// </summary>
        /// <param name="fieldname">字段名。</param>
        private IBHS FindBHS(string fieldname)
        {
            lock (this)
            {
                if (_indexDic.ContainsKey(fieldname))
                {
                    return _indexDic[fieldname];
                }
                int index = _fieldNames.IndexOf(fieldname);
                if (index >= 0) //索引存在
                {
                    IDirectory d = _directory.OpenDirectory(String.Format("{0}.{1}", index, DefaultBHSIndexName));
                    IBHS bhs = new BigHashStorage(d, _formatter);
                    _indexDic.Add(fieldname, bhs);
                    return bhs;
                }
                // Unlike GetBHS, this returns null instead of creating a storage, so read-only
                // callers leave no trace.
                return null;
            }
        }

        /// <summary>
        /// 从配置文件中读取字段列表。
        /// </summary>
        private List<string> ReadConfig()
        {
            lock (this)
            {
                List<string> fields = new List<string>();
                using (Stream stream = _directory.Open(DefaultConfigFileName))
                {
                    using (StreamReader sr = new StreamReader(stream, Encoding.UTF8))
                    {
                        // Peek returns -1 at end of stream, which ends the loop; each line is one
                        // field name, in index order.
                        while (sr.Peek() > 0)
                        {
                            fields.Add(sr.ReadLine());
                        }
                    }
                }
                return fields;
            }
        }

        /// <summary>
        /// 将字段列表写入配置文件。
        /// </summary>
        /// <param name="fields">字段列表。</param>
        private void WriteConfig(IList<string> fields)
        {
            lock (this)
            {
                // Writes one name per line in list order, the format ReadConfig reads back.
                using (Stream stream = _directory.New(DefaultConfigFileName, true))
                {
                    using (StreamWriter sw = new StreamWriter(stream, Encoding.UTF8))
                    {
                        foreach (string s in fields)
                        {
                            sw.WriteLine(s);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 重载：执行删除指定文档的指定关键词索引内容。
        /// </summary>
        /// <param name="bhs">字段的索引存储对象。</param>
        /// <param name="word">关键词。</param>
        /// <param name="docId">文档编号。</param>
        private void DeleteIndexDoc(IBHS bhs, string word, int docId)
        {
            lock (this)
            {
                // A keyword that is missing leaves the storage unchanged and the dirty flag
                // untouched.
                if (!bhs.ContainsKey(word))
                {
                    return;
                }
                long[] pointers = bhs[word] as long[];
                int length = 0;
                // Each block named by the keyword is decoded, filtered and written back into the
                // same block as a single record.
                foreach (long pointer in pointers)
                {
                    ISpaceBlock block = _spaceMgr.GetBlock(pointer);
                    // Every length-prefixed record of the block (AppendData joins several) is
                    // decoded, and the block is rewritten as one record.
                    byte[] data = block.GetData();
                    byte[] lenbytes = new byte[4];
                    using (MemoryStream ms = new MemoryStream(data))
                    {
                        List<IndexDocInfo> list = new List<IndexDocInfo>();
                        while (ms.Position < data.Length)
                        {
                        ms.Read(lenbytes, 0, 4);
                        int len = BitConverter.ToInt32(lenbytes, 0);
                        byte[] bytes = new byte[len];
                        ms.Read(bytes, 0, bytes.Length);
                        bytes = CompressionHelper.Decompress(bytes);
                        list.AddRange(ObjectConverter.BytesToDocList(bytes, _formatter));
                        }
                        // Only the first entry with this DocId in each block is removed; the loop
                        // stops after the first match.
                        for (int i = 0; i < list.Count; i++)
                        {
                            if (list[i].DocId == docId)
                            {
                                list.RemoveAt(i);
                                break;
                            }
                        }
                        // The remaining list is written back even when it is empty, as a 4-byte
                        // length followed by the compressed bytes from offset 0.
                        data = Zendarel.Helpers.ObjectConverter.DocListToBytes(list, _formatter);
                        data = CompressionHelper.Compress(data);
                        lenbytes = BitConverter.GetBytes(data.Length);
                        block.SetData(lenbytes, 0);
                        block.SetData(data, 4);
                    }
                    // Adds up the blocks' used sizes after rewriting; the keyword is dropped only
                    // when that total is zero.
                    length += block.Header.Size;
                }
                if (length == 0)
                {
                    bhs.Remove(word);
                }
                _isDirty = true;
            }
        }
        #endregion
    }

    #endregion
}
