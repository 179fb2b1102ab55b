/*
 * Keeps an inverted index per field in memory: each field maps keywords to lists of document
 * postings (IndexDocInfo with positions), and the lists are loaded from and saved to files in an
 * IDirectory. New or Open must be called first, because they create the caches that every other
 * member reads. Write paths (Add, UpdateIndexedDoc, Delete, AppendData) reach a field through
 * GetFieldIndex, which registers unknown fields. Read paths (SelectIndex, GetEnumerator, GetKeys,
 * GetIndexCount) use ReadFieldIndex, which returns null for unknown fields and registers nothing.
 * Mutations set mFieldIndexChanged, and Flush uses that flag to rewrite the field-name file and
 * one file per loaded field, named by the field's position in the name list. Most members lock on
 * the instance, and nested calls re-enter the same monitor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using Zendarel.Analysis;
using Zendarel.Documents;
using Zendarel.Helpers;
using Zendarel.IO;

namespace Zendarel.Index.Accessors.SQLite
{
    /// <summary>
    /// 缓存索引存取器
    /// 支持多字段
    /// </summary>
    internal class BufferedIndexAccessor : IBufferedIndexAccessor
    {
        /// <summary>
        /// 字段文件名，该文件不存储关键词列表
        /// </summary>
        private const string FIELD_FILE_NAME = "fields.bufidx";

        /// <summary>
        /// 索引文件的扩展名
        /// </summary>
        private const string INDEX_FILE_EXT = "bufidx";

        /// <summary>
        /// 字段缓存索引字典
        /// (字段名, (关键词, 文档列表))
        /// </summary>
        private IDictionary<string, IDictionary<string, List<IndexDocInfo>>> mDicIndexes;

        /// <summary>
        /// 字段名列表
        /// </summary>
        private List<string> mLstFieldNames;

        /// <summary>
        /// 格式化器
        /// </summary>
        private IFormatter mFormatter;

        /// <summary>
        /// 索引目录
        /// </summary>
        private IDirectory mDirectory;

        /// <summary>
        /// 文档分析器
        /// </summary>
        private IAnalyzer mAnalyzer;

        /// <summary>
        /// 缓存已修改
        /// </summary>
        private bool mFieldIndexChanged = false;

        /// <summary>
        /// 当前索引记录到的所有词汇键列表
        /// </summary>
        private List<string> mKeys;

        private IIndexAccessor mOwnerIndexAccessor;

        public IIndexAccessor OwnerIndexAccessor { get => mOwnerIndexAccessor; set => mOwnerIndexAccessor = value; }

        /// <summary>
        /// 目录
        /// </summary>
        public IDirectory Directory{get{lock(this)return mDirectory;}}

        /// <summary>
        /// 字段名列表
        /// </summary>
        public List<string> FieldNames { get { lock (this)return mLstFieldNames; } }

        /// <summary>
        /// 全部键列表
        /// </summary>
        public List<string> AllKeys { get { lock (this)return mKeys; } }

        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="formatter"></param>
        internal BufferedIndexAccessor(IAnalyzer analyzer, IFormatter formatter)
        {
            // mDicIndexes and mLstFieldNames stay null until New or Open runs. mKeys is created
            // here so that Add and UpdateIndexedDoc can clear it on their first call.
            mFieldIndexChanged = false;
            mAnalyzer = analyzer;
            mFormatter = formatter;
            mKeys = new List<string>();
        }

        #region IndexAccessor 成员

        /// <summary>
        /// 新建
        /// </summary>
        /// <param name="dir"></param>
        public void New(IDirectory dir)
        {
            lock (this)
            {
                // Starts with no fields and marks the cache changed. A Flush right after New
                // therefore still writes an empty field-name file, but no index files, because
                // mDicIndexes holds no fields yet.
                mDirectory = dir;
                mDicIndexes = new Dictionary<string, IDictionary<string, List<IndexDocInfo>>>();
                mLstFieldNames = new List<string>();
                mFieldIndexChanged = true;
            }
        }

        /// <summary>
        /// 打开
        /// </summary>
        /// <param name="dir"></param>
        public void Open(IDirectory dir)
        {
            lock (this)
            {
                // Only the field-name list is read here. Each field's keyword dictionary is loaded
                // lazily on first access by GetFieldIndex or ReadFieldIndex, from the file
                // numbered by that field's position in the list.
                mDirectory = dir;
                mDicIndexes = new Dictionary<string, IDictionary<string, List<IndexDocInfo>>>();
                mLstFieldNames = ReadFieldNames();
            }
        }

        /// <summary>
        /// 添加文档索引
        /// </summary>
        /// <param name="doc"></param>
        public void Add(Document doc)
        {
            lock (this)
            {
                // Only fields flagged Index are processed. Each keyword's posting list gets at
                // most one IndexDocInfo per run of this document's tokens, because only the list's
                // last entry is compared with doc.Id. Example: analysed text "a b a" for doc 7
                // creates "a" -> [doc7 at token 0], then "b", then finds doc 7 last in "a"'s list
                // and adds token 2 there. mKeys ends up holding only keywords that were new to
                // their field's index.
                IDictionary<string, List<IndexDocInfo>> index;
                ITokenStream tokenStream;
                List<IndexDocInfo> listIndexDocInfo;
                IndexDocInfo idiCurrent;
                mKeys.Clear();

                // Counts every field of the document, indexed or not, because the increment sits
                // outside the Index check. Positions therefore record a field's ordinal in
                // doc.Fields.
                int fieldIndex = 0;
                foreach (Field field in doc.Fields)
                {
                    if ((field.Attribute & FieldAttributes.Index) == FieldAttributes.Index)
                    {
                        // 建立单个字段的索引
                        index = GetFieldIndex(field.Name);
                        if ((field.Attribute & FieldAttributes.Analyse) == FieldAttributes.Analyse)
                        {
                            tokenStream = mAnalyzer.GetTokenStream(field);
                            try
                            {
                                int tokenIndex = 0;
                                while (tokenStream != null && tokenStream.Next())
                                {
                                    if (index.ContainsKey(tokenStream.Current.Keyword))
                                    {
                                        // 已存在该单词
                                        listIndexDocInfo = index[tokenStream.Current.Keyword];
                                        // Only the last posting is compared. If this document's
                                        // posting is not last, for example after another document
                                        // was appended to the list, a second IndexDocInfo for the
                                        // same id is added.
                                        idiCurrent = listIndexDocInfo[listIndexDocInfo.Count - 1];
                                        if (idiCurrent == null || idiCurrent.DocId != doc.Id)
                                        {
                                            idiCurrent = new IndexDocInfo(doc.Id, doc.Boost);
                                            listIndexDocInfo.Add(idiCurrent);
                                        }
                                        // Records the character start and length reported by the
                                        // analyser, plus the token ordinal within this field and
                                        // the field ordinal.
                                        idiCurrent.Positions.Add(new Position(tokenStream.Current.Start, tokenStream.Current.Length, tokenIndex, fieldIndex));
                                    }
                                    else
                                    {
                                        // 建立新单词记录
                                        idiCurrent = new IndexDocInfo(doc.Id, doc.Boost);
                                        idiCurrent.Positions.Add(new Position(tokenStream.Current.Start, tokenStream.Current.Length, tokenIndex, fieldIndex));
                                        listIndexDocInfo = new List<IndexDocInfo>();
                                        listIndexDocInfo.Add(idiCurrent);
                                        index.Add(tokenStream.Current.Keyword, listIndexDocInfo);
                                        // 记载词汇
                                        mKeys.Add(tokenStream.Current.Keyword);
                                    }
                                    // Counts every token the stream yields, so token ordinals
                                    // restart at 0 for each field and match the order of the
                                    // stream.
                                    tokenIndex++;
                                }
                            }
                            finally
                            {
                                if (tokenStream != null) tokenStream.Dispose();
                            }
                        }
                        else
                        {
                            // 不进行分析的字段索引
                            string keyword = field.Value.ToString();
                            if (index.ContainsKey(keyword))
                            {
                                listIndexDocInfo = index[keyword];
                                // An existing but empty list yields null here, which forces a new
                                // posting for this document.
                                idiCurrent = listIndexDocInfo.Count > 0 ? listIndexDocInfo[listIndexDocInfo.Count - 1] : null;
                                if (idiCurrent == null || idiCurrent.DocId != doc.Id)
                                {
                                    idiCurrent = new IndexDocInfo(doc.Id, doc.Boost);
                                    listIndexDocInfo.Add(idiCurrent);
                                }

                                // 这里假设一个段落最多 2.14G
                                idiCurrent.Positions.Add(new Position(0, keyword.Length, fieldIndex));
                            }
                            else
                            {
                                idiCurrent = new IndexDocInfo(doc.Id, doc.Boost);

                                // 这里假设一个段落最多 2.14G
                                idiCurrent.Positions.Add(new Position(0, keyword.Length, fieldIndex));
                                listIndexDocInfo = new List<IndexDocInfo>();
                                listIndexDocInfo.Add(idiCurrent);
                                index.Add(keyword, listIndexDocInfo);
                                // 记载词汇
                                mKeys.Add(keyword);
                            }
                        }
                    }
                    fieldIndex++;
                }
                // Set after the loop even when no field was indexed, so the next Flush rewrites
                // the files anyway.
                mFieldIndexChanged = true;
            }
        }

        /// <summary>
        /// 更新文档索引
        /// </summary>
        /// <param name="doc"></param>
        public void UpdateIndexedDoc(Document doc)
        {
            // Handles only fields flagged both Index and Analyse; fields that are not analysed are
            // skipped. Tokens whose keyword already exists in the field index are ignored
            // entirely, so the document gets postings only for keywords new to that field.
            // Example: the index holds "a" and the tokens are "a c c". "a" is skipped, and "c"
            // gets one posting with token ordinals 1 and 2.
            lock (this)
            {
                IDictionary<string, List<IndexDocInfo>> index;
                ITokenStream tokenStream;

                IDictionary<string, List<IndexDocInfo>> tempIndex;
                List<IndexDocInfo> listIndexDocInfo;
                IndexDocInfo idiCurrent;
                mKeys.Clear();

                int fieldIndex = 0;
                foreach (Field field in doc.Fields)
                {
                    if ((field.Attribute & FieldAttributes.Index) == FieldAttributes.Index)
                    {
                        // 建立单个字段的索引
                        index = GetFieldIndex(field.Name);
                        if ((field.Attribute & FieldAttributes.Analyse) == FieldAttributes.Analyse)
                        {
                            tokenStream = mAnalyzer.GetTokenStream(field);
                            try
                            {
                                int tokenIndex = 0;
                                // New keywords are collected here and merged only after the stream
                                // ends. Adding them straight to index would make the ContainsKey
                                // check below skip every later occurrence of the same keyword in
                                // this field.
                                tempIndex = new Dictionary<string, List<IndexDocInfo>>();
                                while (tokenStream != null && tokenStream.Next())
                                {
                                    if (!index.ContainsKey(tokenStream.Current.Keyword))
                                    {
                                        if (tempIndex.ContainsKey(tokenStream.Current.Keyword))
                                        {
                                            // 已存在该单词
                                            listIndexDocInfo = tempIndex[tokenStream.Current.Keyword];
                                            // tempIndex holds postings only for this document, so
                                            // the last entry always carries doc.Id and repeated
                                            // tokens add positions to it.
                                            idiCurrent = listIndexDocInfo[listIndexDocInfo.Count - 1];
                                            if (idiCurrent == null || idiCurrent.DocId != doc.Id)
                                            {
                                                idiCurrent = new IndexDocInfo(doc.Id, doc.Boost);
                                                listIndexDocInfo.Add(idiCurrent);
                                            }
                                            idiCurrent.Positions.Add(new Position(tokenStream.Current.Start, tokenStream.Current.Length, tokenIndex, fieldIndex));
                                        }
                                        else
                                        {
                                            // 建立新单词记录
                                            idiCurrent = new IndexDocInfo(doc.Id, doc.Boost);
                                            idiCurrent.Positions.Add(new Position(tokenStream.Current.Start, tokenStream.Current.Length, tokenIndex, fieldIndex));
                                            listIndexDocInfo = new List<IndexDocInfo>();
                                            listIndexDocInfo.Add(idiCurrent);
                                            tempIndex.Add(tokenStream.Current.Keyword, listIndexDocInfo);
                                            // 记载词汇
                                            mKeys.Add(tokenStream.Current.Keyword);
                                        }
                                    }
                                    tokenIndex++;
                                }
                                // Every key in tempIndex was checked absent from index, so these
                                // Adds never hit an existing key.
                                foreach (KeyValuePair<string, List<IndexDocInfo>> keyValue in tempIndex)
                                    index.Add(keyValue.Key, keyValue.Value);
                            }
                            finally
                            {
                                if (tokenStream != null) tokenStream.Dispose();
                            }
                        }
                    }
                    fieldIndex++;
                }
                mFieldIndexChanged = true;
            }
        }

        /// <summary>
        /// 删除文档索引
        /// </summary>
        /// <param name="doc"></param>
        public void Delete(Document doc)
        {
            // Finds keywords by re-running the analyser over the document's current field values.
            // Postings are removed only for the keywords that values and analyser produce now, so
            // the document must carry the same values it was added with. A repeated token calls
            // DeleteDoc again, which removes the next posting for this id if the list holds more
            // than one.
            lock (this)
            {
                foreach (Field field in doc.Fields)
                {
                    if ((field.Attribute & FieldAttributes.Index) == FieldAttributes.Index)
                    {
                        // Uses GetFieldIndex, so deleting through a field the index has never seen
                        // registers that field with an empty dictionary.
                        IDictionary<string, List<IndexDocInfo>> index = GetFieldIndex(field.Name);

                        if ((field.Attribute & FieldAttributes.Analyse) == FieldAttributes.Analyse)
                        {
                            ITokenStream tokenStream = mAnalyzer.GetTokenStream(field);
                            try
                            {
                                while (tokenStream != null && tokenStream.Next())
                                {
                                    DeleteDoc(index, tokenStream.Current.Keyword, doc.Id);
                                    mFieldIndexChanged = true;
                                }
                            }
                            finally
                            {
                                if (tokenStream != null) tokenStream.Dispose();
                            }
                        }
                        else
                        {
                            // The same whole-value keyword that Add builds for unanalysed fields.
                            string keyword = field.Value.ToString();
                            DeleteDoc(index, keyword, doc.Id);
                            mFieldIndexChanged = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 删除指定关键词索引索引
        /// </summary>
        /// <param name="fieldname"></param>
        /// <param name="keyword"></param>
        public void Delete(string fieldname, string keyword)
        {
            // Drops the keyword's entire posting list, for every document. An unknown field is
            // registered as a side effect, and the cache is marked changed even when the keyword
            // was absent.
            IDictionary<string, List<IndexDocInfo>> index = GetFieldIndex(fieldname);
            if (index.ContainsKey(keyword))
                index.Remove(keyword);
            mFieldIndexChanged = true;
        }

        /// <summary>
        /// 查找指定字段中关键词的索引位置（出现的文档和位置信息）
        /// </summary>
        /// <param name="fieldname">字段名</param>
        /// <param name="keyword">关键词</param>
        /// <returns></returns>
        public List<IndexDocInfo> SelectIndex(string fieldname, string keyword)
        {
            lock (this)
            {
                // ReadFieldIndex does not register unknown fields, so a query on an unknown field
                // returns null and leaves the field list unchanged.
                IDictionary<string, List<IndexDocInfo>> index = ReadFieldIndex(fieldname);
                if (index != null)
                {
                    // Returns the cached list object itself, so changes a caller makes to it alter
                    // the in-memory index and are written on the next Flush.
                    return index.ContainsKey(keyword) ? index[keyword] : null;
                }
                return null;
            }
        }

        /// <summary>
        /// 查找指定字段中关键词的索引位置（出现的文档和位置信息）
        /// </summary>
        /// <param name="fieldname">字段名</param>
        /// <param name="keyword">关键词</param>
        /// <param name="length">返回的文档结果集长度</param>
        /// <returns></returns>
        public List<IndexDocInfo> SelectIndex(string fieldname, string keyword, int length)
        {
            lock (this)
            {
                IDictionary<string, List<IndexDocInfo>> index = ReadFieldIndex(fieldname);
                if (index != null)
                {
                    // Returns null for an unknown keyword, not an empty list.
                    if (!index.ContainsKey(keyword)) return null;
                    List<IndexDocInfo> indexList = index[keyword];
                    // GetRange builds a new list holding the first length postings. Example: 10
                    // postings and length 3 give a 3-entry copy, and length 0 gives an empty one.
                    // When Count is at most length, the cached list itself is returned.
                    if (indexList.Count > length) return indexList.GetRange(0, length);
                    return indexList;
                }
                return null;
            }
        }

        /// <summary>
        /// 将缓存中的数据写入文件
        /// </summary>
        public void Flush()
        {
            lock (this)
            {
                // Does nothing unless a mutation set the flag. The field-name file is written
                // first, because its order defines the numbers used in the index file names.
                if (mFieldIndexChanged)
                {
                    WriteFieldNamesFile(mLstFieldNames);

                    // Only fields loaded into mDicIndexes are rewritten. Files of fields never
                    // touched since Open stay as they are on disk.
                    foreach (KeyValuePair<string, IDictionary<string, List<IndexDocInfo>>> field in mDicIndexes)
                    {
                        // Example: the third name in mLstFieldNames is written to "2.bufidx".
                        int fieldid = IndexFileIndexOf(field.Key);
                        using (Stream destStream = mDirectory.New(string.Format("{0}.{1}", fieldid, INDEX_FILE_EXT), true))
                        {
                            WriteFieldIndex(field.Value, destStream);
                        }
                    }
                    mDirectory.Flush();
                    // Cleared only after every file and the directory flush succeed. If a write
                    // throws, the flag stays set and the next Flush tries again.
                    mFieldIndexChanged = false;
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
                // Flushing first writes pending changes to disk before the caches are emptied.
                // Afterwards the name list is empty, so New or Open is needed before the instance
                // is used again.
                Flush();
                mDicIndexes.Clear();
                mLstFieldNames.Clear();
            }
        }

        /// <summary>
        /// 对索引进行分析
        /// </summary>
        public void Analyse()
        {
            lock (this)
            {
                ConsoleHelper.WriteTitle("分析字段索引");
                // Each ReadFieldIndex call loads the field into mDicIndexes if it is not cached
                // yet. That is why the mDicIndexes[fieldname] lookup on the next line finds an
                // entry.
                foreach (string fieldname in FieldNames)
                {
                    ReadFieldIndex(fieldname);
                    ConsoleHelper.WriteKeyValue("字段", string.Format("{0} -- {1}个单词", fieldname, mDicIndexes[fieldname].Count));
                }
                ConsoleHelper.WriteLine();
            }
        }

        /// <summary>
        /// 取得枚举器
        /// </summary>
        /// <param name="fieldname">字段名</param>
        /// <returns></returns>
        public IEnumerator<KeyValuePair<string, List<IndexDocInfo>>> GetEnumerator(string fieldname)
        {
            lock (this)
            {
                var indices = ReadFieldIndex(fieldname);
                // The enumerator walks the live cached dictionary after the lock has been
                // released. Changing that field's index during enumeration makes the enumerator
                // throw on its next step, as Dictionary enumerators do.
                return indices == null ? null : indices.GetEnumerator();
            }
        }

        /// <summary>
        /// 取得索引数量
        /// </summary>
        /// <param name="fieldname"></param>
        /// <returns></returns>
        internal int GetIndexCount(string fieldname)
        {
            lock (this)
            {
                var indices = ReadFieldIndex(fieldname);
                return indices == null ? 0 : indices.Count;
            }
        }

        /// <summary>
        /// 取得所有关键词列表
        /// </summary>
        /// <param name="fieldname">字段名</param>
        /// <returns></returns>
        public ICollection<string> GetKeys(string fieldname)
        {
            lock (this)
            {
                var indices = ReadFieldIndex(fieldname);
                // Keys is a live view of the cached dictionary. An unknown field yields an empty
                // array instead.
                return indices == null ? new string[0] : indices.Keys;
            }
        }

        /// <summary>
        /// 添加索引数据
        /// </summary>
        /// <param name="docList">包含对应关键词的文档列表</param>
        /// <param name="keyword">关键词</param>
        /// <param name="fieldname">字段名</param>
        public void AppendData(string fieldname, string keyword, List<IndexDocInfo> docList)
        {
            lock (this)
            {
                // Registers the field if it is unknown. An existing keyword has docList appended
                // at the end, with no merging by document id and no reordering.
                IDictionary<string, List<IndexDocInfo>> fieldindex = GetFieldIndex(fieldname);

                if (fieldindex.ContainsKey(keyword))
                    fieldindex[keyword].AddRange(docList);
                else
                    fieldindex.Add(keyword, docList);

                mFieldIndexChanged = true;
            }
        }

        #endregion

        #region 内部操作函数

        /// <summary>
        /// 返回索引存储文件的文件名
        /// </summary>
        /// <param name="fieldname">字段名</param>
        /// <returns></returns>
        private int IndexFileIndexOf(string fieldname)
        {
            lock (this)
            {
                // The position in the name list is the field's file number, and -1 means the field
                // is not listed. GetFieldIndex only ever appends names, so existing numbers stay
                // the same while the instance is open.
                return mLstFieldNames.IndexOf(fieldname);
            }
        }

        /// <summary>
        /// 将字段的索引写入到文件
        /// </summary>
        /// <param name="index">索引</param>
        /// <param name="stream">目标流</param>
        private void WriteFieldIndex(IDictionary<string, List<IndexDocInfo>> index, Stream stream)
        {
            lock (this)
            {
                // Each entry is written as a 4-byte key length, the UTF-8 key bytes, a 4-byte
                // payload length, and the postings serialized through mFormatter. The lengths come
                // from BitConverter and so use the machine's byte order. Example: key "ab" is
                // written as length 2 followed by bytes 0x61 0x62.
                foreach (var item in index)
                {
                    byte[] strBytes = Encoding.UTF8.GetBytes(item.Key);
                    // Entries whose key encodes to zero bytes are left out of the file, so they do
                    // not survive a Flush and reload.
                    if (strBytes.Length == 0) continue;
                    stream.Write(BitConverter.GetBytes(strBytes.Length), 0, 4);
                    stream.Write(strBytes, 0, strBytes.Length);
                    byte[] bytes = ObjectConverter.DocListToBytes(item.Value, mFormatter);
                    stream.Write(BitConverter.GetBytes(bytes.Length), 0, 4);
                    stream.Write(bytes, 0, bytes.Length);
                }
            }
        }

        /// <summary>
        /// 从流读取索引
        /// </summary>
        /// <param name="stream">文件流</param>
        private IDictionary<string, List<IndexDocInfo>> ReadFieldIndex(Stream stream)
        {
            lock (this)
            {
                try
                {
                    var dic = new Dictionary<string, List<IndexDocInfo>>();
                    byte[] intBuffer = new byte[4];
                    // Read returns 0 at end of stream, which ends the loop. The format has no
                    // header or entry count, so the stream is consumed to its end.
                    while (stream.Read(intBuffer, 0, 4) > 0)
                    {
                        int keyLen = BitConverter.ToInt32(intBuffer, 0);
                        byte[] strBytes = new byte[keyLen];
                        stream.Read(strBytes, 0, strBytes.Length);
                        string keyword = Encoding.UTF8.GetString(strBytes);

                        stream.Read(intBuffer, 0, 4);
                        int bufLen = BitConverter.ToInt32(intBuffer, 0);
                        byte[] bytes = new byte[bufLen];
                        stream.Read(bytes, 0, bytes.Length);
                        List<IndexDocInfo> listDocId = ObjectConverter.BytesToDocList(bytes, mFormatter);

                        // When a keyword appears twice in the stream, the first posting list is
                        // kept and the later one is dropped.
                        if (!dic.ContainsKey(keyword))
                        {
                            dic.Add(keyword, listDocId);
                        }
                    }
                    return dic;
                }
                finally
                {
                    // The stream is closed even on success, so the stream passed in cannot be used
                    // after this call.
                    stream.Close();
                }
            }
        }

        /// <summary>
        /// 读取字段索引
        /// </summary>
        /// <param name="fieldname">字段名</param>
        private IDictionary<string, List<IndexDocInfo>> GetFieldIndex(string fieldname)
        {
            // Used by the write paths. It returns the cached dictionary if there is one, otherwise
            // loads a listed field from its numbered file. An unlisted field is appended to the
            // name list with an empty dictionary, which gives it the next free file number at the
            // next Flush.
            lock (this)
            {
                IDictionary<string, List<IndexDocInfo>> docIndex;
                if (mDicIndexes.ContainsKey(fieldname))
                {
                    docIndex = mDicIndexes[fieldname];
                }
                else
                {
                    int fieldIndex = IndexFileIndexOf(fieldname);
                    if (fieldIndex >= 0)   // 已存在的字段
                    {
                        // The stream is closed by ReadFieldIndex(Stream) once it has been read.
                        Stream srcStream = mDirectory.Open(string.Format("{0}.{1}", fieldIndex, INDEX_FILE_EXT));
                        docIndex = ReadFieldIndex(srcStream);
                        mDicIndexes.Add(fieldname, docIndex);
                    }
                    else // 不存在的字段
                    {
                        fieldIndex = mLstFieldNames.Count;
                        docIndex = new Dictionary<string, List<IndexDocInfo>>();
                        mLstFieldNames.Add(fieldname);
                        mDicIndexes.Add(fieldname, docIndex);
                    }
                }
                return docIndex;
            }
        }

        /// <summary>
        /// 读取字段索引，字段不存在时返回 null
        /// </summary>
        /// <param name="fieldname">字段名</param>
        private IDictionary<string, List<IndexDocInfo>> ReadFieldIndex(string fieldname)
        {
            // Same lookup as GetFieldIndex, but an unlisted field gives null and is not
            // registered, so read-only queries never add fields.
            lock (this)
            {
                IDictionary<string, List<IndexDocInfo>> docIndex;
                if (mDicIndexes.ContainsKey(fieldname))
                {
                    docIndex = mDicIndexes[fieldname];
                }
                else
                {
                    int fieldIndex = IndexFileIndexOf(fieldname);
                    if (fieldIndex >= 0)   // 已存在的字段
                    {
                        Stream srcStream = mDirectory.Open(string.Format("{0}.{1}", fieldIndex, INDEX_FILE_EXT));
                        docIndex = ReadFieldIndex(srcStream);
                        mDicIndexes.Add(fieldname, docIndex);
                    }
                    else // 不存在的字段
                    {
                        docIndex = null;
                    }
                }
                return docIndex;
            }
        }

        /// <summary>
        /// 将字段名列表保存到一个文件中
        /// </summary>
        /// <param name="fields">所有字段名</param>
        private void WriteFieldNamesFile(IList<string> fields)
        {
            lock (this)
            {
                // One field name per UTF-8 line, in list order. Line n names the field stored in
                // file "n.bufidx".
                using (Stream destStream = mDirectory.New(FIELD_FILE_NAME, true))
                using (StreamWriter sw = new StreamWriter(destStream, Encoding.UTF8))
                    foreach (string item in fields)
                        sw.WriteLine(item);
            }
        }

        /// <summary>
        /// 从文件中读取字段名列表
        /// </summary>
        /// <returns></returns>
        private List<string> ReadFieldNames()
        {
            lock (this)
            {
                List<string> lst = new List<string>();
                // StreamReader consumes the UTF-8 byte-order mark that StreamWriter writes with
                // Encoding.UTF8. Peek returns -1 at the end of the stream, which ends the loop.
                using (Stream srcStream = mDirectory.Open(FIELD_FILE_NAME))
                using (StreamReader sr = new StreamReader(srcStream, Encoding.UTF8))
                    while (sr.Peek() > 0)
                        lst.Add(sr.ReadLine());
                return lst;
            }
        }

        /// <summary>
        /// 从索引中删除指定文档
        /// </summary>
        /// <param name="index">索引</param>
        /// <param name="keyword">词汇</param>
        /// <param name="documentId">文档id</param>
        private void DeleteDoc(IDictionary<string, List<IndexDocInfo>> index, string keyword, int documentId)
        {
            // Removes only the first posting with the given document id. The keyword is dropped
            // once its list is empty, so emptied lists do not stay in the index. Example: [doc3,
            // doc7] minus 7 gives [doc3], and then minus 3 removes the keyword. The changed flag
            // is set even when nothing matched.
            lock (this)
            {
                // 找不到关键词列表
                if (!index.ContainsKey(keyword)) return;

                List<IndexDocInfo> list = index[keyword];
                int foundIndex = -1;
                for (int i = 0; i < list.Count; i++)
                {
                    if (list[i].DocId == documentId)
                    {
                        foundIndex = i; break;
                    }
                }
                if (foundIndex != -1)
                {
                    list.RemoveAt(foundIndex);
                    if (list.Count == 0) index.Remove(keyword);
                }
                mFieldIndexChanged = true;
            }
        }
        #endregion
    }
}
