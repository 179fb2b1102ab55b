/*
 * Keeps, for each sortable field, a list of SequenceDocInfo entries in sorted order, stored in a
 * BigList under a subdirectory numbered by the field's position in fieldNames. It answers range,
 * equality, position and per-document lookups. New or Open must run first to set the directory and
 * field names. Add, Delete and AppendData insert or remove entries through binary search and mark
 * both the disk state and the reverse index as stale. The reverse index maps each document id,
 * offset by the owner's MinDocId, to its position in a field's list; it is rebuilt lazily and
 * saved by Flush.
 */
namespace Zendarel.Index.Accessors
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Runtime.CompilerServices;
    using System.Runtime.Serialization;
    using System.Text;
    using Zendarel.Collections;
    using Zendarel.Documents;
    using Zendarel.Helpers;
    using Zendarel.IO;
    using Zendarel.Interfaces;

    /// <summary>
    /// 按字段排序集合的索引访问器。
    /// </summary>
    public class SequenceAccessor : ISequenceAccessor
    {
        /// <summary>
        /// 字段集合的文件名。
        /// </summary>
        private const string FIELDS_FILENAME = "fields.seq";

        /// <summary>
        /// 排序索引字典的文件名。
        /// </summary>
        private const string REVERSE_INDEX_FILENAME = "sequences.rev";

        /// <summary>
        /// 排序索引的目录名。
        /// </summary>
        private const string SEQUENCE_DIRECTORY = "seq";

        /// <summary>
        /// 当length参数缺失时的默认值。
        /// </summary>
        private const int DEFAULT_LENGTH = int.MaxValue;

        /// <summary>
        /// 文档的编号必须在索引中连续。
        /// </summary>
        private const bool IS_DOC_ID_MUST_BE_CONTINUATION = true;

        /// <summary>
        /// 逆索引文件的格式标记。
        /// </summary>
        private const string REVERSE_INDEX_HEADER = "seqrev1";

        /// <summary>
        /// 二进制序列化表达器。
        /// </summary>
        private IFormatter formatter;

        /// <summary>
        /// 从词法名找到排序索引列表的字典。
        /// </summary>
        private IDictionary<string, IBigList> sequences;

        /// <summary>
        /// 为加速而构建的逆索引。
        /// </summary>
        private IDictionary<string, List<int>> reverseIndexes;

        /// <summary>
        /// 保存当前所有已知字段名的列表。
        /// </summary>
        private List<string> fieldNames;

        /// <summary>
        /// 索引的根目录。
        /// </summary>
        private IDirectory directory;

        /// <summary>
        /// 包含了未保存内容的标志。
        /// </summary>
        private bool needFlush;

        /// <summary>
        /// 逆索引是否需要重建。
        /// </summary>
        private bool rebuildReverseIndex;

        /// <summary>
        /// 这个访问器的创建者。
        /// </summary>
        private IIndexAccessor owner;

        /// <summary>
        /// 这个访问器的创建者。
        /// </summary>
        public IIndexAccessor OwnerIndexAccessor
        {
            // The owner supplies MinDocId, so it must be set before anything rebuilds the reverse
            // index: SelectSequence by document id, or Flush and Close while changes are pending.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return this.owner; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { this.owner = value; }
        }

        /// <summary>
        /// 排序索引的根目录。
        /// </summary>
        public IDirectory Directory
        {
            [MethodImpl(MethodImplOptions.Synchronized | MethodImplOptions.NoInlining)]
            get { return this.directory; }
        }

        /// <summary>
        /// 已知的字段名列表。
        /// </summary>
        public List<string> FieldNames
        {
            // This is the same list instance that NewSequenceList appends to and Close clears, and
            // its order defines each field's directory number.
            [MethodImpl(MethodImplOptions.Synchronized | MethodImplOptions.NoInlining)]
            get { return this.fieldNames; }
        }

        /// <summary>
        /// 初始化类<see cref="SequenceAccessor"/>的实例。
        /// </summary>
        /// <param name="formatter">二进制序列化表达器。</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal SequenceAccessor(IFormatter formatter)
        {
            // sequences, fieldNames and directory stay unset here, so New or Open must run before
            // any other member. Starting rebuildReverseIndex as true makes the first id lookup
            // build the index.
            this.needFlush = false;
            this.rebuildReverseIndex = true;
            this.formatter = formatter;
            this.reverseIndexes = new Dictionary<string, List<int>>();
        }

        /// <summary>
        /// 用指定的目录初始化一个新索引以便访问它。
        /// </summary>
        /// <param name="dir">索引的根目录。</param>
        [MethodImpl(MethodImplOptions.Synchronized | MethodImplOptions.NoInlining)]
        public void New(IDirectory dir)
        {
            // Starts with no fields and no lists and sets needFlush, so the next Flush writes
            // fields.seq and a reverse index file even if nothing is added.
            this.directory = dir;
            this.sequences = new Dictionary<string, IBigList>();
            this.fieldNames = new List<string>();
            this.needFlush = true;
            this.rebuildReverseIndex = true;
        }

        /// <summary>
        /// 用指定的目录打开一个已有的索引以便访问它。
        /// </summary>
        /// <param name="dir">索引的根目录。</param>
        [MethodImpl(MethodImplOptions.Synchronized | MethodImplOptions.NoInlining)]
        public void Open(IDirectory dir)
        {
            this.directory = dir;
            this.sequences = new Dictionary<string, IBigList>();
            // The line order of fields.seq gives each field's number, which is later used to open
            // that field's list directory.
            this.fieldNames = this.ReadFields();
            // Marks the reverse index as stale when the file is missing or its header differs;
            // only a matching header marks the loaded index as current.
            this.rebuildReverseIndex = true;
            this.LoadReverseList();
        }

        /// <summary>
        /// 将一个指定字段的信息添加到架构的末端。
        /// </summary>
        /// <param name="fieldname">要添加数据的字段。</param>
        /// <param name="seqInfo">要添加的排序字段信息。</param>
        [MethodImpl(MethodImplOptions.Synchronized | MethodImplOptions.NoInlining)]
        public void AppendData(string fieldname, SequenceDocInfo seqInfo)
        {
            // NewSequenceList registers an unknown field name and gives it a new directory. The
            // entry goes in at the index from GetItemIndex, and the range searches depend on each
            // list staying in order.
            IBigList list = this.NewSequenceList(fieldname);
            int index = BinarySearchHelper.GetItemIndex(list, seqInfo);
            list.Insert(index, seqInfo);
            this.needFlush = true;
            this.rebuildReverseIndex = true;
        }

        /// <summary>
        /// 向索引中添加一个文档。
        /// </summary>
        /// <param name="doc">要添加的文档。</param>
        [MethodImpl(MethodImplOptions.Synchronized | MethodImplOptions.NoInlining)]
        public void Add(Document doc)
        {
            // Only fields carrying the Sort flag are indexed, and other flags may be combined with
            // it. Two Sort fields with the same name in one document add two entries to the same
            // list.
            foreach (Field f in doc.Fields)
            {
                if ((f.Attribute & FieldAttributes.Sort) == FieldAttributes.Sort)
                {
                    IBigList list = this.NewSequenceList(f.Name);
                    // Stores the field value, the document id and the boost. The id is what the
                    // reverse index later keys on.
                    SequenceDocInfo seqInfo = new SequenceDocInfo(f.Value, doc.Id, doc.Boost);
                    int index = BinarySearchHelper.GetItemIndex(list, seqInfo);
                    list.Insert(index, seqInfo);
                    this.needFlush = true;
                    this.rebuildReverseIndex = true;
                }
            }
        }

        /// <summary>
        /// 从索引中删除一个文档。
        /// </summary>
        /// <param name="doc">要删除的文档。</param>
        [MethodImpl(MethodImplOptions.Synchronized | MethodImplOptions.NoInlining)]
        public void Delete(Document doc)
        {
            foreach (Field f in doc.Fields)
            {
                if ((f.Attribute & FieldAttributes.Sort) == FieldAttributes.Sort)
                {
                    // Like Add, this uses NewSequenceList, so deleting a document whose Sort field
                    // was never seen still registers the name and creates an empty list.
                    IBigList list = this.NewSequenceList(f.Name);
                    // The probe carries only value and id, not the boost. A negative index means
                    // nothing matched and nothing changes, and each Sort field removes at most one
                    // entry.
                    int index = BinarySearchHelper.Search(list, new SequenceDocInfo(f.Value, doc.Id));
                    if (index >= 0)
                    {
                        list.RemoveAt(index);
                        this.needFlush = true;
                        this.rebuildReverseIndex = true;
                    }
                }
            }
        }

        /// <summary>
        /// 找到一个闭区间内的排序信息。
        /// </summary>
        /// <param name="fieldname">被搜索的字段。</param>
        /// <param name="min">闭区间的左侧。</param>
        /// <param name="max">闭区间的右侧。</param>
        /// <param name="asc">true为升序排列。</param>
        /// <param name="length">返回多少条记录。</param>
        /// <returns>排序信息列表。</returns>
        [MethodImpl(MethodImplOptions.Synchronized | MethodImplOptions.NoInlining)]
        public List<SequenceDocInfo> SelectSequence(string fieldname, object min, object max, bool asc, int length)
        {
            // An unknown field gives an empty list instead of creating one, because
            // GetSequenceList never registers new fields.
            IBigList sequenceList = this.GetSequenceList(fieldname);
            if (sequenceList != null)
            {
                SequenceDocInfo minSeq = new SequenceDocInfo(min);
                SequenceDocInfo maxSeq = new SequenceDocInfo(max);
                int left = BinarySearchHelper.GetItemIndexRange(sequenceList, minSeq)[0];    //用最小值找到最左边
                int right = BinarySearchHelper.GetItemIndexRange(sequenceList, maxSeq)[1];    //用最大值找到最右边
                List<SequenceDocInfo> results = new List<SequenceDocInfo>();
                // When right exceeds left, the slice is walked in the requested direction and
                // stops at length entries. The Count and zero checks keep the walk inside the
                // list. Example: left 2, right 6, asc false and length 3 return entries 6, 5 and
                // 4.
                if (right > left)
                {
                    if (asc)
                    {
                        for (int i = left; i <= right && i < sequenceList.Count && results.Count < length; i++)
                        {
                            results.Add(sequenceList[i] as SequenceDocInfo);
                        }
                    }
                    else
                    {
                        for (int i = right; i >= left && i >= 0 && results.Count < length; i--)
                        {
                            results.Add(sequenceList[i] as SequenceDocInfo);
                        }
                    }
                }
                else if (right == left) //当所有的数都一样的时候
                {
                    // When both ends meet, entries are collected forward while they compare equal
                    // to minSeq, ignoring asc, length and max. A first entry that differs ends the
                    // loop with an empty result. A right below left skips both branches and also
                    // returns an empty list.
                    while (right < sequenceList.Count)  //将右侧的所有结果加进来。
                    {
                        SequenceDocInfo seq = sequenceList[right] as SequenceDocInfo;
                        if (seq.CompareTo(minSeq) == 0)
                        {
                            results.Add(seq);
                            right++;
                        }
                        else
                        {
                            break;
                        }
                    }
                }
                return results;
            }
            else
            {
                return new List<SequenceDocInfo>();
            }
        }

        /// <summary>
        /// 找到一个闭区间内的排序信息。
        /// </summary>
        /// <param name="fieldname">被搜索的字段。</param>
        /// <param name="min">闭区间的左侧。</param>
        /// <param name="max">闭区间的右侧。</param>
        /// <param name="asc">true为升序排列。</param>
        /// <returns>排序信息列表。</returns>
        [MethodImpl(MethodImplOptions.Synchronized | MethodImplOptions.NoInlining)]
        public List<SequenceDocInfo> SelectSequence(string fieldname, object min, object max, bool asc)
        {
            // DEFAULT_LENGTH is int.MaxValue, so the length test never stops the walk and the
            // whole range is returned.
            return this.SelectSequence(fieldname, min, max, asc, SequenceAccessor.DEFAULT_LENGTH);
        }

        /// <summary>
        /// 找到一个闭区间内的排序信息，按升序排列。
        /// </summary>
        /// <param name="fieldname">被搜索的字段。</param>
        /// <param name="min">闭区间的左侧。</param>
        /// <param name="max">闭区间的右侧。</param>
        /// <param name="length">返回多少条记录。</param>
        /// <returns>排序信息列表。</returns>
        [MethodImpl(MethodImplOptions.Synchronized | MethodImplOptions.NoInlining)]
        public List<SequenceDocInfo> SelectSequence(string fieldname, object min, object max, int length)
        {
            return this.SelectSequence(fieldname, min, max, true, length);
        }

        /// <summary>
        /// 找到一个闭区间内的排序信息。
        /// </summary>
        /// <param name="fieldname">被搜索的字段。</param>
        /// <param name="min">闭区间的左侧。</param>
        /// <param name="max">闭区间的右侧。</param>
        /// <returns>排序信息列表。</returns>
        [MethodImpl(MethodImplOptions.Synchronized | MethodImplOptions.NoInlining)]
        public List<SequenceDocInfo> SelectSequence(string fieldname, object min, object max)
        {
            return this.SelectSequence(fieldname, min, max, true, SequenceAccessor.DEFAULT_LENGTH);
        }

        /// <summary>
        /// 找到一个等值相等的排序信息。
        /// </summary>
        /// <param name="fieldname">被搜索的字段。</param>
        /// <param name="value">要搜索的等值值。</param>
        /// <returns>排序信息列表。</returns>
        [MethodImpl(MethodImplOptions.Synchronized | MethodImplOptions.NoInlining)]
        public List<SequenceDocInfo> SelectSequence(string fieldname, object value)
        {
            // An unknown field gives an empty list without registering it. Both ends of the
            // returned range are inclusive.
            IBigList list = this.GetSequenceList(fieldname);
            if (list != null)
            {
                List<SequenceDocInfo> results = new List<SequenceDocInfo>();

                SequenceDocInfo seq = new SequenceDocInfo(value);
                int[] range = BinarySearchHelper.GetItemIndexRange(list, seq);
                for (int i = range[0]; i <= range[1]; i++)  //查找所有相等的结果。
                {
                    // Object.Equals on boxed values also requires the same type, so a stored int 5
                    // does not equal a long 5 passed as value, even when it falls inside the
                    // range.
                    if ((list[i] as SequenceDocInfo).Value.Equals(value))
                    {
                        results.Add(list[i] as SequenceDocInfo);
                    }
                }
                return results;
            }
            else
            {
                return new List<SequenceDocInfo>();
            }
        }

        /// <summary>
        /// 找到多个文档在某个排序字段上的序列。
        /// </summary>
        /// <param name="fieldname">被搜索的字段。</param>
        /// <param name="docIds">要搜索的文档。</param>
        /// <returns>排序序列。</returns>
        [MethodImpl(MethodImplOptions.Synchronized | MethodImplOptions.NoInlining)]
        public List<SequenceDocInfo> SelectSequence(string fieldname, params int[] docIds)
        {
            // Rebuilding once here means each per-id call below finds the flag cleared and skips
            // the rebuild. Results follow the order of docIds, and a repeated id appears twice.
            this.RecreateReverseIndex();

            List<SequenceDocInfo> results = new List<SequenceDocInfo>();
            foreach (int docId in docIds)
            {
                results.Add(this.SelectSequence(fieldname, docId));
            }
            return results;
        }

        /// <summary>
        /// 找到一个文档在某个排序字段上的序列。
        /// </summary>
        /// <param name="fieldname">被搜索的字段。</param>
        /// <param name="docId">要搜索的文档。</param>
        /// <returns>排序序列。</returns>
        [MethodImpl(MethodImplOptions.Synchronized | MethodImplOptions.NoInlining)]
        public SequenceDocInfo SelectSequence(string fieldname, int docId)
        {
            this.RecreateReverseIndex();
            // Reads the slot at docId - MinDocId, then that position in the field's list. Example:
            // with MinDocId 100 and docId 102, slot 2 holding 5 returns entry 5. A slot of -1
            // marks an id with no entry in this field. sequences is indexed directly, and
            // RecreateReverseIndex opens every field's list only when it actually rebuilds.
            return this.sequences[fieldname][this.reverseIndexes[fieldname][docId - this.OwnerIndexAccessor.MinDocId]] as SequenceDocInfo;
        }

        /// <summary>
        /// 将未保存的内容立即写入磁盘。
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized | MethodImplOptions.NoInlining)]
        public void Flush()
        {
            // Writes in a fixed order: fields.seq, then each open list, then the reverse index,
            // then the directory flush. Lists that were never opened are not rewritten. needFlush
            // is cleared only after every step succeeds, so an exception leaves it set.
            if (this.needFlush)
            {
                // 写入字段集合文件
                this.WriteFields(this.fieldNames);

                // 保存文件。
                foreach (IBigList list in this.sequences.Values)
                {
                    list.Flush();
                }
                // Rebuilds the reverse index first if it is stale, which reads MinDocId from the
                // owner.
                this.SaveReverseList();
                this.directory.Flush();
                this.needFlush = false;
            }
        }

        /// <summary>
        /// 关闭此索引存取器所打开的索引。调用此方法将会是未保存的内容被保存到磁盘。
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized | MethodImplOptions.NoInlining)]
        public void Close()
        {
            // Flushing before the lists close lets pending inserts reach disk. Afterwards
            // sequences and fieldNames are empty, while directory and reverseIndexes keep their
            // values, so the instance holds no fields until New or Open runs again.
            this.Flush();

            foreach (IBigList list in this.sequences.Values)
            {
                list.Close();
            }
            this.sequences.Clear();
            this.fieldNames.Clear();
        }

        /// <summary>
        /// 分析索引的情况。
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized | MethodImplOptions.NoInlining)]
        public void Analyse()
        {
            ConsoleHelper.WriteTitle(ResourceHelper.Lookup(52298));//"按字段排序访问器的分析";
            foreach (string field in this.FieldNames)
            {
                // Opening the list first ensures sequences holds it before Count is read from the
                // dictionary. Every name in FieldNames has a number, so this opens the list and
                // never returns null.
                this.GetSequenceList(field);
                ConsoleHelper.WriteKeyValue(ResourceHelper.Lookup(52334), string.Format(ResourceHelper.Lookup(52364), field, this.sequences[field].Count));//"排序字段分析", "字段{0}在排序字段中的使用数量为{1}。"
            }
            ConsoleHelper.WriteLine();
        }

        /// <summary>
        /// 从排序表里通过一个数字找到排序信息。
        /// </summary>
        /// <param name="index">排序中的数字。</param>
        /// <param name="fieldname">排序的字段名。</param>
        /// <returns>排序信息。</returns>
        [MethodImpl(MethodImplOptions.Synchronized | MethodImplOptions.NoInlining)]
        public SequenceDocInfo SelectSequenceByIndex(int index, string fieldname)
        {
            IBigList sequence = this.GetSequenceList(fieldname);
            if (sequence != null)
            {
                // index is a position in the sorted list, not a document id. An unknown field
                // gives null.
                return sequence[index] as SequenceDocInfo;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// 找到一个字段所拥有的文档数。
        /// </summary>
        /// <param name="fieldname">要搜索的字段。</param>
        /// <returns>文档数。</returns>
        [MethodImpl(MethodImplOptions.Synchronized | MethodImplOptions.NoInlining)]
        public int GetSequenceCount(string fieldname)
        {
            IBigList sequence = this.GetSequenceList(fieldname);
            // Counts entries, not distinct documents. An unknown field gives 0 without being
            // registered.
            return sequence != null ? sequence.Count : 0;
        }

        /// <summary>
        /// 创建或打开一个现有的字段索引。
        /// </summary>
        /// <param name="field">字段名。</param>
        /// <returns>排序表。</returns>
        [MethodImpl(MethodImplOptions.Synchronized | MethodImplOptions.NoInlining)]
        private IBigList NewSequenceList(string field)
        {
            // A cached list is returned first. Otherwise a known name opens its existing numbered
            // directory, and an unknown name is appended to fieldNames with a new directory.
            // Example: with fields price and date, a new field size gets number 2.
            if (this.sequences.ContainsKey(field))
            {
                return this.sequences[field];
            }

            int id = this.fieldNames.IndexOf(field);
            if (id >= 0)
            {
                IDirectory newDir = this.directory.OpenDirectory(string.Format(ResourceHelper.Lookup(52386), id, ResourceHelper.Lookup(52404)));//"{0}{1}"
                IBigList newList = new BigList(newDir, this.formatter);
                this.sequences.Add(field, newList);
                return newList;
            }
            else
            {
                // The number is taken before the Add below, so it equals the name's index in
                // fieldNames once appended.
                id = this.fieldNames.Count;
                IDirectory newDir = this.directory.NewDirectory(string.Format(ResourceHelper.Lookup(52414), id, ResourceHelper.Lookup(52432)));//"{0}{1}"
                IBigList newList = new BigList(newDir, this.formatter);
                this.fieldNames.Add(field);
                this.sequences.Add(field, newList);
                return newList;
            }
        }

        /// <summary>
        /// 打开一个已经存在的字段
        /// </summary>
        /// <param name="field">字段名。</param>
        /// <returns>排序表。</returns>
        [MethodImpl(MethodImplOptions.Synchronized | MethodImplOptions.NoInlining)]
        private IBigList GetSequenceList(string field)
        {
            // Does the same lookup as NewSequenceList but never creates anything. A name missing
            // from fieldNames gives null, which the public callers turn into an empty list, null
            // or 0.
            if (this.sequences.ContainsKey(field))
            {
                return this.sequences[field];
            }

            int id = this.fieldNames.IndexOf(field);
            if (id >= 0)
            {
                IDirectory newDir = this.directory.OpenDirectory(string.Format(ResourceHelper.Lookup(52442), id, ResourceHelper.Lookup(52460)));//"{0}{1}"
                IBigList newList = new BigList(newDir, this.formatter);
                this.sequences.Add(field, newList);
                return newList;
            }
            return null;
        }

        /// <summary>
        /// 读取文件，构建字段名列表。
        /// </summary>
        /// <returns>对应的字段名列表。</returns>
        [MethodImpl(MethodImplOptions.Synchronized | MethodImplOptions.NoInlining)]
        private List<string> ReadFields()
        {
            List<string> fields = new List<string>();
            using (Stream stream = this.directory.Open(FIELDS_FILENAME))
            {
                using (StreamReader sr = new StreamReader(stream, Encoding.UTF8))
                {
                    // Reads one name per line as UTF-8. Peek returns -1 at the end of the stream,
                    // which stops the loop.
                    while (sr.Peek() > 0)
                    {
                        fields.Add(sr.ReadLine());
                    }
                }
            }
            return fields;
        }

        /// <summary>
        /// 接收一个字段数组并将其存储到文件中。
        /// </summary>
        /// <param name="fields">字段数组。</param>
        [MethodImpl(MethodImplOptions.Synchronized | MethodImplOptions.NoInlining)]
        private void WriteFields(IList<string> fields)
        {
            using (Stream stream = this.directory.New(FIELDS_FILENAME, true))
            {
                using (StreamWriter sw = new StreamWriter(stream, Encoding.UTF8))
                {
                    // Rewrites fields.seq in list order, so each name keeps the number that its
                    // list directory was created with.
                    foreach (string f in fields)
                    {
                        sw.WriteLine(f);
                    }
                }
            }
        }

        /// <summary>
        /// 速度修复。重建逆向索引字典。
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized | MethodImplOptions.NoInlining)]
        private void RecreateReverseIndex()
        {
            // Per field, this builds a list whose slot docId - MinDocId holds that document's
            // position in the sorted list. Slots run from MinDocId up to the largest DocId in the
            // field. An id below MinDocId throws
            // ArgumentOutOfRangeException. Example: MinDocId 100 and sorted DocIds 102, 100, 101
            // give slots 1, 2, 0.
            if (this.rebuildReverseIndex)
            {
                this.reverseIndexes.Clear();
                foreach (string field in this.fieldNames)
                {
                    IBigList seqs = this.GetSequenceList(field);
                    this.reverseIndexes.Add(field, new List<int>(seqs.Count));
                    // Starting from Count means the table is never shorter than the list, even
                    // when the largest id offset is smaller.
                    int slots = seqs.Count;
                    for (int i = 0; i < seqs.Count; i++)
                    {
                        slots = Math.Max(slots, (seqs[i] as SequenceDocInfo).DocId - this.OwnerIndexAccessor.MinDocId + 1);
                    }
                    for (int i = 0; i < slots; i++)
                    {
                        // Prefilling with -1 marks every id that has no entry in this field.
                        this.reverseIndexes[field].Add(-1);
                    }
                    for (int i = 0; i < seqs.Count; i++)
                    {
                        this.reverseIndexes[field][(seqs[i] as SequenceDocInfo).DocId - this.OwnerIndexAccessor.MinDocId] = i;
                    }
                }
                // The flag is cleared only after all fields finish, so an exception partway leaves
                // it set and the next call starts again from Clear.
                this.rebuildReverseIndex = false;
            }
        }

        /// <summary>
        /// 将逆向索引写入文件。
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized | MethodImplOptions.NoInlining)]
        private void SaveReverseList()
        {
            this.RecreateReverseIndex();
            using (Stream stream = this.directory.New(REVERSE_INDEX_FILENAME))
            {
                BinaryWriter writer = new BinaryWriter(stream, Encoding.UTF8);
                // Layout: header string, field count, then for each field its name, slot count and
                // each slot as Int32. Strings are length-prefixed UTF-8. Fields are keyed by name,
                // so dictionary order does not matter on reload.
                writer.Write(REVERSE_INDEX_HEADER);
                writer.Write(this.reverseIndexes.Count);
                foreach (KeyValuePair<string, List<int>> pair in this.reverseIndexes)
                {
                    writer.Write(pair.Key);
                    writer.Write(pair.Value.Count);
                    foreach (int position in pair.Value)
                    {
                        writer.Write(position);
                    }
                }
                // Explicit flush is needed because the using block disposes only the stream, not
                // the writer.
                writer.Flush();
            }
        }

        /// <summary>
        /// 将逆向索引从文件读出。
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized | MethodImplOptions.NoInlining)]
        private void LoadReverseList()
        {
            // A missing file or a different header leaves the in-memory index and the rebuild flag
            // unchanged.
            if (this.directory.Exists(REVERSE_INDEX_FILENAME))
            {
                using (Stream stream = this.directory.Open(REVERSE_INDEX_FILENAME))
                {
                    BinaryReader reader = new BinaryReader(stream, Encoding.UTF8);
                    if (reader.ReadString() == REVERSE_INDEX_HEADER)
                    {
                        // The result is built in a separate dictionary and swapped in only after
                        // every field is read. A truncated file therefore throws
                        // EndOfStreamException without replacing the current index.
                        IDictionary<string, List<int>> loaded = new Dictionary<string, List<int>>();
                        int fieldCount = reader.ReadInt32();
                        for (int i = 0; i < fieldCount; i++)
                        {
                            string field = reader.ReadString();
                            int count = reader.ReadInt32();
                            List<int> positions = new List<int>();
                            for (int j = 0; j < count; j++)
                            {
                                positions.Add(reader.ReadInt32());
                            }
                            loaded.Add(field, positions);
                        }
                        this.reverseIndexes = loaded;
                        this.rebuildReverseIndex = false;
                    }
                }
            }
        }
    }
}
