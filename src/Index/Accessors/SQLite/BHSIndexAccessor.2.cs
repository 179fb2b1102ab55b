/*
 * Stores an inverted index on disk. For each indexed field, a SQLiteDict maps keywords to arrays
 * of positions in a space-managed stream. Each position holds a block of length-prefixed,
 * compressed, serialized IndexDocInfo lists. New or Open binds the directory, loads the field-name
 * list and builds the space manager; per-field dictionaries are then opened on first use, by
 * GetFieldAccessor (which creates them) for writes and by ForceOpenFieldAccessor (which returns
 * null for unknown fields) for reads. Add and AppendData allocate blocks and append their
 * positions to a keyword's array, SelectIndex and DeleteDocument walk the records back out, and
 * Flush persists everything only while IsFieldIndexChanged is set.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Collections;

using Zendarel.IO;
using Zendarel.Analysis;
using Zendarel.Collections;
using Zendarel.Documents;
using Zendarel.Collections.SQLite;
using Zendarel.Helpers;
using Zendarel.SpaceManagement;
using Zendarel.Exceptions;


namespace Zendarel.Index.Accessors.SQLite
{
    /// <summary>
    /// B+ Tree索引访问器
    /// </summary>
    class BHSIndexAccessor : IBHSIndexAccessor
    {
        // 索引扩展说明文件扩展名
        private const string IndexExtensionFileName = "ext.bhsidx";
        // 索引字段名文件名称
        private const string FieldsFileName = "fields.bhsidx";
        // 索引文件扩展名
        private const string BHSIndexExtension = "bhsidx";
        // 索引查询结果的最小数量，可以修改以优化系统
        private const int MinQueryResultSize = 2;

        // 索引关键词的树集合
        private IDictionary<string, SQLiteDict> fieldIndexTable;
        // 索引字段名列表
        private List<string> fields;
        // 各索引B+树的序列化工具
        private System.Runtime.Serialization.IFormatter format;
        // 索引目录
        private IDirectory directory;
        // 分析器
        private IAnalyzer analyzer;
        // 空间管理器，用于管理本辅助结构所占用的磁盘空间
        private ISpaceManager spaceManager;

        // 记录索引字段已经发生变化，此时在关闭时做Fields的文件备份。
        private bool IsFieldIndexChanged = false;

        // 索引所有者的索引访问器
        private IIndexAccessor ownerIndexAccessor;        
        public IIndexAccessor OwnerIndexAccessor
        {
            // Plain get and set, without the instance lock that the other properties take.
            get { return ownerIndexAccessor; }
            set { ownerIndexAccessor = value; }
        }

        /// <summary>
        /// 索引目录
        /// </summary>
        public IDirectory Directory
        {
            get { lock (this) { return directory; } }
        }

        /// <summary>
        /// 获取所有字段名称
        /// </summary>
        public List<string> FieldNames
        {
            // Returns the live list, not a copy, so callers see names that GetFieldAccessor adds
            // later; a name's position in it is the number of that field's dictionary file.
            get { lock (this) { return fields; } }
        }

        // 全部索引关键词
        List<string> allKeys;
        /// <summary>
        /// 获取全部关键词
        /// </summary>
        public List<string> AllKeys
        {
            // Holds at most one keyword, because Add clears it on every call and adds the keyword
            // only when it was new to its field.
            get { lock (this) { return allKeys; } }
        }

        /// <summary>
        /// 引索访问器构造函数
        /// </summary>
        /// <param name="analyzer">分析器</param>
        /// <param name="formatter">序列化工具</param>
        internal BHSIndexAccessor(IAnalyzer analyzer,
            System.Runtime.Serialization.IFormatter formatter)
        {
            // fields, fieldIndexTable, directory and spaceManager stay null until New or Open
            // runs, so one of those must be called before any other member.
            IsFieldIndexChanged = false;
            this.format = formatter;
            this.analyzer = analyzer;
            this.allKeys = new List<string>();
        }

        /// <summary>
        /// 新建索引
        /// </summary>
        /// <param name="dir">索引目录</param>
        public void New(IDirectory dir)
        {
            lock (this)
            {
                directory = dir;
                fields = new List<string>();
                fieldIndexTable = new Dictionary<string, SQLiteDict>();

                // The stream the directory returns backs the BitTag space manager, which holds
                // every keyword's posting blocks.
                Stream s = directory.New(ExceptionId.Unknown);
                spaceManager = new BitTag(s);

                // Marking the index changed makes the first Flush write the still empty field-name
                // file, which Open later reads back.
                IsFieldIndexChanged = true;
            }
        }

        /// <summary>
        /// 打开已有索引
        /// </summary>
        /// <param name="dir">索引目录</param>
        public void Open(IDirectory dir)
        {
            lock (this)
            {
                directory = dir;
                // Field names are read first because their list positions name the per-field
                // dictionary files; the dictionaries themselves are opened later, on first use.
                fields = ReadFieldNames();
                fieldIndexTable = new Dictionary<string, SQLiteDict>();

                Stream s = directory.Open(ExceptionId.Unknown);
                spaceManager = new BitTag(s);
            }
        }

        /// <summary>
        /// 为文档建索引
        /// </summary>
        /// <param name="fieldname">文档字段名称</param>
        /// <param name="keyword">关键词</param>
        /// <param name="docList">文档列表</param>
        public void Add(string fieldname, string keyword, List<IndexDocInfo> docList)
        {
            lock (this)
            {
                allKeys.Clear();

                // GetFieldAccessor creates the field's dictionary and registers the field name if
                // the field is not known yet.
                IBHS bhs = GetFieldAccessor(fieldname);
                if (bhs.ContainsKey(keyword))
                {
                    long[] ary = bhs[keyword] as long[];
                    // The block written holds one record: a 4-byte length, then that many bytes of
                    // compressed serialized list. Example: a list compressing to 120 bytes takes a
                    // 124-byte block, with the length at offset 0 and the data at offset 4.
                    byte[] data = ObjectConverter.DocListToBytes(docList, format);
                    data = CompressionHelper.Compress(data);
                    byte[] len = BitConverter.GetBytes(data.Length);

                    ISpaceBlock block = spaceManager.Allocate(4 + data.Length);
                    block.SetData(len, 0);
                    block.SetData(data, 4);

                    // Each Add call gets its own block, and its position goes at the end of the
                    // keyword's array, so SelectIndex reads older blocks first.
                    List<long> longList = new List<long>(ary);
                    longList.Add(block.Position);
                    bhs[keyword] = longList.ToArray();
                }
                else 
                {
                    byte[] data = ObjectConverter.DocListToBytes(docList, format);
                    data = CompressionHelper.Compress(data);
                    byte[] len = BitConverter.GetBytes(data.Length);

                    ISpaceBlock block = spaceManager.Allocate(4 + data.Length);
                    block.SetData(len, 0);
                    block.SetData(data, 4);

                    long[] ary = { block.Position };
                    bhs.Add(keyword, ary);

                    // Reached only for a keyword new to this field, so AllKeys stays empty after
                    // adding to an existing keyword.
                    allKeys.Add(keyword);
                }

                IsFieldIndexChanged = true;
            }
        }

        /// <summary>
        /// 为文档建索引
        /// </summary>
        /// <param name="fieldname">文档字段名称</param>
        /// <param name="keyword">关键词</param>
        /// <param name="blocks">文档块列表</param>
        public void AppendData(string fieldname, string keyword, List<ISpaceBlock> blocks)
        {
            lock (this)
            {
            IsFieldIndexChanged = true;

            // Header.Size is the used length of each source block, so only bytes already written
            // are counted and later copied.
            int totalLength = 0;
            foreach (ISpaceBlock block in blocks)
            {
                totalLength += block.Header.Size;
            }

            IBHS bhs = GetFieldAccessor(fieldname);
            // One destination block takes all sources. Because each source already holds
            // length-prefixed records, their concatenation keeps the format that SelectIndex and
            // DeleteDocument parse.
            ISpaceBlock saveBlock = spaceManager.Allocate(totalLength);

            // The destination position is registered before any data is copied, and the keyword's
            // array grows the same way as in Add.
            if (bhs.ContainsKey(keyword))
            {
                long[] ary = bhs[keyword] as long[];
                List<long> longList = new List<long>(ary);
                longList.Add(saveBlock.Position);
                bhs[keyword] = longList.ToArray();
            }
            else
            {
                long[] ary = { saveBlock.Position };
                bhs.Add(keyword, ary);
            }

            // 将所有文档块的数据写入空间块
            foreach (ISpaceBlock block in blocks)
            {
                int index = 0;
                while (index < block.Header.Size)
                {
                    // Chunks of up to 32 KB are read; each is written at the destination's current
                    // size, so it lands right after the bytes already copied.
                    byte[] data = block.GetData(index, 32 * 1024);
                    saveBlock.SetData(data, saveBlock.Header.Size);
                    index += data.Length;
                }
            }

            // Only in debug builds, this checks that the copied bytes exactly fill the capacity
            // allocated from totalLength.
            System.Diagnostics.Debug.Assert(saveBlock.Header.Size == saveBlock.Header.Capacity, "索引块未写满！", 
                string.Format("size:{0},capacity:{1}", saveBlock.Header.Size, saveBlock.Header.Capacity));
            }
        }

        /// <summary>
        /// 删除关键词的所有索引
        /// </summary>
        /// <param name="fieldname">索引字段名称</param>
        /// <param name="keyword">关键词</param>
        public void Delete(string fieldname, string keyword)
        {
            lock (this)
            {
                // GetFieldAccessor creates the field if it is unknown. Only the keyword's
                // dictionary entry is removed; no space-manager call is made here for the blocks
                // its positions point to.
                IBHS bhs = GetFieldAccessor(fieldname);
                if (bhs.ContainsKey(keyword))
                {
                    bhs.Remove(keyword);
                    IsFieldIndexChanged = true;
                }
            }
        }

        /// <summary>
        /// 删除文档
        /// </summary>
        /// <param name="doc">文档</param>
        public void Delete(Document doc)
        {
            lock (this)
            {
                foreach (Field field in doc.Fields)
                {
                    // Only fields flagged Index were indexed. An analysed field is split into
                    // token keywords by the analyzer, and each token is removed separately; a
                    // non-analysed field uses its whole value text as its single keyword.
                    if ((field.Attribute & FieldAttributes.Index) == FieldAttributes.Index)
                    {
                        // GetFieldAccessor creates a dictionary for a field that has none yet.
                        IBHS bhs = GetFieldAccessor(field.Name);

                        if ((field.Attribute & FieldAttributes.Analyse) == FieldAttributes.Analyse)
                        {
                            using (ITokenStream ts = analyzer.GetTokenStream(field))
                            {
                                while (ts.Next())
                                {
                                    DeleteDocument(bhs, ts.Current.Keyword, doc.Id);
                                    IsFieldIndexChanged = true;
                                }
                            }
                        }
                        else
                        {
                            string key = field.Value.ToString();
                            DeleteDocument(bhs, key, doc.Id);
                            IsFieldIndexChanged = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 选择文档索引
        /// </summary>
        /// <param name="fieldname">索引字段名</param>
        /// <param name="keyword">关键字</param>
        /// <returns>创建文档索引列表</returns>
        public List<IndexDocInfo> SelectIndex(string fieldname, string keyword)
        {
            // Int32.MaxValue as the limit means every record of every listed block is read.
            return SelectIndex(fieldname, keyword, Int32.MaxValue);
        }

        /// <summary>
        /// 从指定的索引字段中选择指定关键词的文档
        /// </summary>
        /// <param name="fieldname">字段名</param>
        /// <param name="keyword">关键词</param>
        /// <param name="length">所需结果数</param>
        /// <returns>查询到的文档列表</returns>
        public List<IndexDocInfo> SelectIndex(string fieldname, string keyword, int length)
        {
            lock (this)
            {
                // ForceOpenFieldAccessor never creates a field, so an unknown field yields null,
                // while an unknown keyword yields an empty list.
                IBHS bhs = ForceOpenFieldAccessor(fieldname);
                if (bhs != null)
                {
                    List<IndexDocInfo> result = new List<IndexDocInfo>();
                    if (bhs.ContainsKey(keyword))
                    {
                        long[] ary = bhs[keyword] as long[];
                        if (ary != null)
                        {
                            // The candidate count printed is the number of block positions stored
                            // for the keyword.
                            Console.Write("正在执行索引查询：域名称：{0}，关键字：{1}，所需数量：{2}，候选索引数：{3}...",
                                fieldname, keyword, length, ary.Length);
                        }

                        int sum = 0;
                        foreach (long pos in ary)
                        {
                            // sum counts every block position visited, including ones whose read
                            // fails.
                            sum++;
                            try
                            {
                                ISpaceBlock block = spaceManager.GetBlock(pos);

                                int index = 0;
                                // Records are read in turn, each a 4-byte length followed by that
                                // many compressed bytes. Example: a 30-byte block holding records
                                // of 10 and 12 bytes is read at offsets 0 and 14, and index ends
                                // at 30.
                                while (index < block.Header.Size)
                                {
                                    // 获取文档块长度
                                    byte[] data = block.GetData(index, 4);
                                    index += 4;
                                    // 获取并解压文档
                                    data = block.GetData(index, BitConverter.ToInt32(data, 0));
                                    index += data.Length;

                                    data = CompressionHelper.Decompress(data);
                                    result.AddRange(ObjectConverter.BytesToDocList(data, format));

                                    // 查询结果是否已经达到所需数量
                                    if (result.Count >= length)
                                    {
                                        break;
                                    }
                                }

                                // 查询结果是否已经达到所需数量
                                if (result.Count >= length)
                                {
                                    // The inner break leaves only the record loop; this check also
                                    // stops the walk over the remaining blocks.
                                    break;
                                }
                            }
                            catch (Exception e)
                            {
                                // A failure while reading or decoding one block is published, and
                                // the loop moves on to the next position, so the result then lacks
                                // that block's documents.
                                ExceptionManager.Publish(e, ExceptionPublishWays.Default);
                            }
                        }
                        
                        Console.WriteLine("获取了{0}次索引分块的数据。", sum);
                    }

                    // A whole record's list is added at once, so the count can overshoot, and the
                    // excess is cut from the end. Example: length 5 with 8 documents gathered
                    // removes 3, keeping the first 5.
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
        /// 选择与指定字段、关键字对应的索引数据块
        /// </summary>
        /// <param name="fieldname">索引字段名称</param>
        /// <param name="keyword">关键词</param>
        /// <returns>索引数据块列表</returns>
        public List<ISpaceBlock> SelectIndexBlocks(string fieldname, string keyword)
        {
            lock (this)
            {
                // Returns null for an unknown field or keyword; otherwise one block per stored
                // position, in the keyword array's order, in the form AppendData accepts as input.
                IBHS bhs = ForceOpenFieldAccessor(fieldname);

                if (bhs != null && bhs.ContainsKey(keyword))
                {
                    long[] ary = bhs[keyword] as long[];
                    List<ISpaceBlock> list = new List<ISpaceBlock>();

                    foreach (long pos in ary)
                    {
                        list.Add(spaceManager.GetBlock(pos));
                    }

                    return list;
                }

                return null;
            }
        }
        
        /// <summary>
        /// 获取所有关键词枚举器
        /// </summary>
        /// <returns>关键词枚举器</returns>
        internal IDictionaryEnumerator GetEnumerator(string fieldname)
        {
            lock (this)
            {
                IBHS bhs = ForceOpenFieldAccessor(fieldname);
                // The enumerator is returned after the lock is released, so enumerating it is not
                // covered by this instance's lock; the result is null for an unknown field.
                return bhs == null ? null : bhs.GetEnumerator();
            }
        }

        /// <summary>
        /// 获取查询条件数
        /// </summary>
        /// <returns>条件数</returns>
        internal int GetIndexCount(string fieldname)
        {
            lock (this)
            {
                IBHS bhs = ForceOpenFieldAccessor(fieldname);
                // Counts the keywords in the field, or 0 when the field is unknown.
                return bhs == null ? 0 : bhs.Count;
            }
        }

        /// <summary>
        /// 获得所有的键
        /// </summary>
        public System.Collections.ICollection GetKeys(string fieldname)
        {
            lock (this)
            {
                IBHS bhs = ForceOpenFieldAccessor(fieldname);
                // An unknown field gives an empty array rather than null.
                return bhs == null ? new string[0] : bhs.Keys;
            }
        }

        /// <summary>
        /// 刷新缓存数据
        /// </summary>
        public void Flush()
        {
            lock (this)
            {
                // Nothing is written while no change is flagged. The field-name file goes first,
                // then each opened dictionary, the space manager and the directory.
                if (IsFieldIndexChanged)
                {
                    WriteFieldNames(fields);

                    foreach (IBHS value in fieldIndexTable.Values)
                    {
                        value.Flush();
                    }

                    spaceManager.Flush();
                    directory.Flush();

                    IsFieldIndexChanged = false;
                }
            }
        }

        /// <summary>
        /// 关闭
        /// </summary>
        public void Close()
        {
            lock (this)
            {
                // Flush takes the same lock again; C# locks are re-entrant, so the nested lock
                // does not block.
                Flush();

                foreach (IBHS value in fieldIndexTable.Values)
                {
                    value.Close();
                }

                // Once cleared, fields is empty, so New or Open must run again before further use;
                // the directory itself is not closed here.
                fieldIndexTable.Clear();
                fields.Clear();

                spaceManager.Close();
            }
	    }

        /// <summary>
        /// 分析索引
        /// </summary>
        public void Analyse()
        {
            lock (this)
            {
                ConsoleHelper.WriteTitle("索引分析");

                // Dictionaries are opened on first use, so ForceOpenFieldAccessor runs first to
                // make sure fieldIndexTable has an entry for each listed name.
                foreach (string key in FieldNames)
                {
                    ForceOpenFieldAccessor(key);
                    ConsoleHelper.WriteKeyValue(
                        "字段名(关键词数)", 
                        string.Format("{0}({1})", key, fieldIndexTable[key].Count)
                        );
                }

                // Example: a 3,145,728-byte stream is shown as 3 MB.
                ConsoleHelper.WriteKeyValue("索引文件有效数据大小(MB)", spaceManager.StreamLength / 1048576.0);
                ConsoleHelper.WriteLine();
            }
        }

        /// <summary>
        /// 获取字段的索引访问器，字段不存在时新建
        /// </summary>
        /// <param name="fieldname">索引字段名称</param>
        /// <returns>字段索引访问器</returns>
        private IBHS GetFieldAccessor(string fieldname)
        {
            lock (this)
            {
                // A dictionary already opened is reused, so each field's file is opened at most
                // once until Close.
                if (fieldIndexTable.ContainsKey(fieldname))
                {
                    return fieldIndexTable[fieldname];
                }

                // A field's position in fields is its file number, so a known field at position 1
                // uses {path}/1.bhsidx.
                int index = fields.IndexOf(fieldname);
                // 索引字段已经存在
                if (index >= 0)
                {
                    string indexPath = string.Format("{0}/{1}.{2}", directory.Path, index, BHSIndexExtension);
                    SQLiteDict sqlDict = SQLiteDict.OpenOrCreate(indexPath, false, true);
                    sqlDict.Formatter = format;
                    fieldIndexTable.Add(fieldname, sqlDict);

                    return sqlDict;
                }

                // 索引字段不存在
                index = fields.Count;
                string indexUrl = string.Format("{0}/{1}.{2}", directory.Path, index, BHSIndexExtension);
                SQLiteDict sqlDict2 = SQLiteDict.Create(indexUrl, false, true);
                sqlDict2.Formatter = format;
                fields.Add(fieldname);
                fieldIndexTable.Add(fieldname, sqlDict2);

                return sqlDict2;
            }
        }

        private IBHS ForceOpenFieldAccessor(string fieldname)
        {
            lock (this)
            {
                if (fieldIndexTable.ContainsKey(fieldname))
                {
                    return fieldIndexTable[fieldname];
                }

                // Unlike GetFieldAccessor, an unknown field returns null and no file is created,
                // and a known field's dictionary is opened with Open rather than OpenOrCreate.
                int index = fields.IndexOf(fieldname);
                // 索引字段已经存在
                if (index >= 0)
                {
                    string indexPath = string.Format("{0}/{1}.{2}", directory.Path, index, BHSIndexExtension);
                    SQLiteDict sqlDict = SQLiteDict.Open(indexPath, true);
                    sqlDict.Formatter = format;
                    fieldIndexTable.Add(fieldname, sqlDict);

                    return sqlDict;
                }

                return null;
            }
        }

        /// <summary>
        /// 读取索引字段
        /// </summary>
        /// <returns>索引字段名列表</returns>
        private List<string> ReadFieldNames()
        {
            lock (this)
            {
                List<string> fs = new List<string>();
                // The file holds one field name per line, in list order; Peek returns -1 at the
                // end of the stream, which ends the loop.
                using (Stream s = directory.Open(FieldsFileName))
                using (StreamReader reader = new StreamReader(s, System.Text.Encoding.UTF8))
                {
                    while (reader.Peek() > 0)
                    {
                        fs.Add(reader.ReadLine());
                    }
                }
                return fs;
            }
        }

        /// <summary>
        /// 记录索引字段
        /// </summary>
        /// <param name="fields">索引字段名列表</param>
        private void WriteFieldNames(IList<string> fields)
        {
            lock (this)
            {
                // The file is rewritten from the whole list each time, keeping line order equal to
                // the dictionary file numbers.
                using (Stream s = directory.New(FieldsFileName, true))
                using (StreamWriter writer = new StreamWriter(s, System.Text.Encoding.UTF8))
                {
                    foreach (string field in fields)
                    {
                        writer.WriteLine(field);
                    }
                }
            }
        }

        /// <summary>
        /// 删除索引文档
        /// </summary>
        /// <param name="bhs">字段索引访问器</param>
        /// <param name="keyword">关键词</param>
        /// <param name="docId">文档编号</param>
        private void DeleteDocument(IBHS bhs, string keyword, int docId)
        {
            lock (this)
            {
                if (!bhs.ContainsKey(keyword))
                {
                    return;
                }

                // Each position in the keyword's array is a block that is parsed, filtered and
                // rewritten on its own.
                long[] ary = bhs[keyword] as long[];
                int len = 0;
                foreach (long pos in ary)
                {
                    ISpaceBlock block = spaceManager.GetBlock(pos);
                    byte[] data = block.GetData();
                    
                    byte[] b1 = new byte[4];
                    // All records of each block are read and rewritten in place as one record; the
                    // block's size ends with it. At most the first entry with the matching id is
                    // removed from each block.
                    using (MemoryStream ms = new MemoryStream(data))
                    {
                        List<IndexDocInfo> docList = new List<IndexDocInfo>();
                        // Parsing stops at the block's used size, not at the length of the array
                        // GetData returned.
                        while (ms.Position < block.Header.Size)
                        {
                            ms.Read(b1, 0, 4);
                            int length = BitConverter.ToInt32(b1, 0);

                            byte[] buffer = new byte[length];
                            ms.Read(buffer, 0, buffer.Length);
                            buffer = CompressionHelper.Decompress(buffer);

                            docList.AddRange(ObjectConverter.BytesToDocList(buffer, format));
                        }

                        for (int i = 0; i < docList.Count; i++)
                        {
                            if (docList[i].DocId == docId)
                            {
                                docList.RemoveAt(i);
                                break;
                            }
                        }

                        data = ObjectConverter.DocListToBytes(docList, format);
                        data = CompressionHelper.Compress(data);
                        b1 = BitConverter.GetBytes(data.Length);

                        block.SetData(b1, 0);
                        block.SetData(data, 4);
                    }
                    len += block.Header.Size;
                }

                if (len == 0)
                {
                    // 如果索引数据长度为0，则删除关键词
                    bhs.Remove(keyword);
                }

                // The change flag is set whenever the keyword exists, even when no entry matched
                // docId.
                IsFieldIndexChanged = true;
            }
        }
    }
}
