/*
 * Keeps a sorted list of SequenceDocInfo entries for each field marked Sort, stored in a
 * SQLite-backed file named by the field's position in fields.seq. It also keeps an in-memory map
 * from document id to each entry's position. New or Open must run first. Add, Delete and
 * AppendData change the lists by binary search and flag the map for rebuild. Range and value
 * queries search the lists, document-id lookups use the map, and Flush writes names, lists and map
 * back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Zendarel.Collections;
using Zendarel.Collections.SQLite;
using Zendarel.Documents;
using Zendarel.IO;
using Zendarel.Helpers;
using System.Runtime.Serialization;
using System.IO;


namespace Zendarel.Index.Accessors.SQLite
{
    /// <summary>
    /// Every method, public and private, locks this instance; Monitor locks are reentrant, so the
    /// overloads and helpers that call one another while holding it do not block.
    /// </summary>
    internal class SequenceAccessor : ISequenceAccessor
    {
        #region SequenceAccessor 成员

        #region Private Member Variables
        private IDirectory directory;
        /// <summary>
        /// Field names in order of first use, one per line in fields.seq; a field's index here
        /// names its list file, so the third name maps to 2.seq.
        /// </summary>
        private List<string> fieldNames;
        private const string FIELD_NAMES_FILENAME = "fields.seq";
        /// <summary>
        /// Set by New and by any insert or removal; Flush writes nothing while it is false.
        /// </summary>
        private bool modified = false;
        /// <summary>
        /// True means the reverse map must be rebuilt from the lists before a document-id lookup or
        /// before the map is written.
        /// </summary>
        private bool modifiedRevIndexer = true;
        private const string SEQUENCE_FILENAME = "sequences.rev";
        private const string SEQUENCE_PREFIX = "seq";
        /// <summary>
        /// Written first in sequences.rev; DeserializeRevIndexer ignores a file that starts with
        /// any other value.
        /// </summary>
        private const int REV_INDEXER_MAGIC = 0x52455631;
        private IDictionary<string, IBigList> sequences;
        /// <summary>
        /// For each field, a list indexed by document id minus the owner's MinDocId, holding the
        /// entry's position in the sorted list or -1.
        /// </summary>
        private IDictionary<string, List<int>> sequenceReverse;
        private const int MaxSelectCount = int.MaxValue;
        private const bool IsStore = true;
        private IFormatter formatter;

        /// <summary>
        /// Must be set before any document-id lookup or any Flush with changes, because the reverse
        /// map is sized and indexed from its Seed and MinDocId.
        /// </summary>
        private IIndexAccessor ownerAccessor;

        public IIndexAccessor OwnerIndexAccessor
        {
            get
            {
                return ownerAccessor;
            }
            set
            {
                ownerAccessor = value;
            }
        }

        #endregion

        #region Internal Constructors
        /// <summary>
        /// Leaves the directory, field table and list cache unset, so New or Open has to be called
        /// before any other method.
        /// </summary>
        internal SequenceAccessor(IFormatter formatter)
        {
            this.formatter = formatter;
            sequenceReverse = new Dictionary<string, List<int>>();
        }
        #endregion

        #region Public Member Variables
        public IDirectory Directory
        {
            get { lock (this) { return directory; } }
        }

        public List<string> FieldNames
        {
            get { lock (this) { return fieldNames; } }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Starts an empty index; marking it modified makes the first Flush write fields.seq even
        /// with no fields.
        /// </summary>
        public void New(IDirectory dir) { lock (this) {
            this.directory = dir;
            sequences = new Dictionary<string, IBigList>();
            fieldNames = new List<string>();
            modified = true;
            modifiedRevIndexer = true;
        } }

        /// <summary>
        /// Reads the field table but opens no list until first use. The reverse map is loaded from
        /// sequences.rev when that file is valid; otherwise it stays flagged for rebuild.
        /// </summary>
        public void Open(IDirectory dir)
        { lock (this) {
            this.directory = dir;
            sequences = new Dictionary<string, IBigList>();
            fieldNames = GetFieldNames();
            modifiedRevIndexer = true;
            DeserializeRevIndexer();
        } }

        /// <summary>
        /// Inserts one entry into the named field's list at the position GetItemIndex gives,
        /// keeping the list sorted. A new field name is registered and gets its own file.
        /// </summary>
        public void AppendData(string fieldname, SequenceDocInfo seqInfo) {
            lock (this) {
                IBigList list = CreateOrOpenList(fieldname);
                int index = BinarySearchHelper.GetItemIndex(list, seqInfo);
                list.Insert(index, seqInfo);
                modified = true;
                modifiedRevIndexer = true;
            }
        }

        public void Add(Document doc) { lock (this) {
            foreach (Field field in doc.Fields)
            {
                // Fields without the Sort flag are skipped; each sortable field gets an entry
                // carrying its value, the document id and the boost.
                if ((field.Attribute & FieldAttributes.Sort) == FieldAttributes.Sort)
                {
                    IBigList list = CreateOrOpenList(field.Name);
                    SequenceDocInfo seqInfo = new SequenceDocInfo(field.Value, doc.Id, doc.Boost);
                    int index = BinarySearchHelper.GetItemIndex(list, seqInfo);
                    list.Insert(index, seqInfo);
                    modified = true;
                    modifiedRevIndexer = true;
                }
            }
        } }

        /// <summary>
        /// Removes the entry that matches both value and document id from each sortable field; a
        /// negative search result means no match, and then nothing changes.
        /// </summary>
        public void Delete(Document doc) { lock (this) {
            foreach (Field field in doc.Fields)
            {
                if ((field.Attribute & FieldAttributes.Sort) == FieldAttributes.Sort)
                {
                    // Uses CreateOrOpenList, so deleting from a field not yet seen creates an
                    // empty list and registers the name.
                    IBigList list = CreateOrOpenList(field.Name);
                    int index = BinarySearchHelper.Search(list, new SequenceDocInfo(field.Value, doc.Id));
                    if (index >= 0)
                    {
                        list.RemoveAt(index);
                        modified = true;
                        modifiedRevIndexer = true;
                    }
                }
            }
        } }

        /// <summary>
        /// Returns entries between min and max, ascending or descending, capped at length items; an
        /// unknown field gives an empty list.
        /// </summary>
        public List<SequenceDocInfo> SelectSequence(string fieldname, Object min, Object max, bool asc, int length)
        {
            lock (this)
            {
                IBigList list = OpenList(fieldname);
                if (list != null)
                {
                    SequenceDocInfo minInfo = new SequenceDocInfo(min);
                    SequenceDocInfo maxInfo = new SequenceDocInfo(max);

                    // Takes element 0 of the range found for min and element 1 of the range found
                    // for max as the bounds of the walk.
                    int low = BinarySearchHelper.GetItemIndexRange(list, minInfo)[0];
                    int high = BinarySearchHelper.GetItemIndexRange(list, maxInfo)[1];

                    List<SequenceDocInfo> sdiList = new List<SequenceDocInfo>();

                    // Both loops also stop at the list ends and once length entries are collected,
                    // so with length 2 an ascending walk returns the two entries starting at low.
                    if(high > low)
                    {
                        if (asc)
                        {
                            for (int i = low; i <= high && i < list.Count && sdiList.Count < length; i++)
                            {
                                sdiList.Add(list[i] as SequenceDocInfo);
                            }
                        }
                        else
                        {
                            for (int i = high; i >= low && i >= 0 && sdiList.Count < length; i--)
                            {
                                sdiList.Add(list[i] as SequenceDocInfo);
                            }
                        }
                    }
                    else if (high == low)
                    {
                        // When both bounds land on one index, entries are collected forward from
                        // it only while they compare equal to min. When high is below low, the
                        // result stays empty.
                        while (high < list.Count)
                        {
                            SequenceDocInfo seqInfo = list[high] as SequenceDocInfo;
                            if (seqInfo.CompareTo(minInfo) == 0)
                            {
                                sdiList.Add(seqInfo);
                                high++;
                            }
                            else
                            {
                                break;
                            }
                        }
                    }
                    return sdiList;
                }
                return new List<SequenceDocInfo>();
            }
        }

        /// <summary>
        /// These overloads fill in ascending order and MaxSelectCount, which is int.MaxValue, for
        /// the missing arguments.
        /// </summary>
        public List<SequenceDocInfo> SelectSequence(string fieldname, Object min, Object max, bool asc) {
            lock (this) {
            return SelectSequence(fieldname, min, max, asc, MaxSelectCount);
            }
        }

        public List<SequenceDocInfo> SelectSequence(string fieldname, Object min, Object max, int length) { lock (this) {
            return SelectSequence(fieldname, min, max, true, length);
            } }

        public List<SequenceDocInfo> SelectSequence(string fieldname, Object min, Object max) {
            lock (this) {
            return SelectSequence(fieldname, min, max, true, MaxSelectCount);
            }
        }

        /// <summary>
        /// Finds the comparer's range for value, then keeps only entries whose Value.Equals the
        /// given value. An entry that sorts level with value but is not equal to it is dropped.
        /// </summary>
        public List<SequenceDocInfo> SelectSequence(string fieldname, Object value) {
            lock (this) {
                IBigList list = OpenList(fieldname);
                if (list != null)
                {
                    List<SequenceDocInfo> matches = new List<SequenceDocInfo>();
                    SequenceDocInfo sdi = new SequenceDocInfo(value);
                    int[] indexRange = BinarySearchHelper.GetItemIndexRange(list, sdi);
                    for (int i = indexRange[0]; i <= indexRange[1]; i++)
                    {
                        if ((list[i] as SequenceDocInfo).Value.Equals(value))
                        {
                            matches.Add(list[i] as SequenceDocInfo);
                        }
                    }
                    return matches;
                }
                return new List<SequenceDocInfo>();
            }
        }

        /// <summary>
        /// Rebuilds the map once up front; the result has one element per id in the order given,
        /// with null where an id has no entry.
        /// </summary>
        public List<SequenceDocInfo> SelectSequence(string fieldname, params int[] docIds) { lock (this) {
            CreateOrUpdateSequenceReverseIndexer();
            List<SequenceDocInfo> result = new List<SequenceDocInfo>();
            foreach (int docId in docIds)
            {
                result.Add(SelectSequence(fieldname, docId));
            }
            return result;
            } }

        public SequenceDocInfo SelectSequence(string fieldname, int docId) { lock (this) {
            // Positions shift on every insert or removal, so the map is rebuilt here whenever a
            // change has flagged it.
            CreateOrUpdateSequenceReverseIndexer();
            // The map is indexed by id minus the owner's MinDocId: with MinDocId 100, document 105
            // reads slot 5, where -1 means no entry. An unknown field or id gives null.
            int slot = docId - OwnerIndexAccessor.MinDocId;
            List<int> rev;
            if (!sequenceReverse.TryGetValue(fieldname, out rev) || slot < 0 || slot >= rev.Count || rev[slot] < 0)
                return null;
            return OpenList(fieldname)[rev[slot]] as SequenceDocInfo;
            } }

        /// <summary>
        /// Does nothing unless modified. It writes the field table, flushes each open list,
        /// rebuilds the reverse map if needed and writes it, then flushes the directory.
        /// </summary>
        public void Flush() { lock (this) {
            if (modified)
            {
                SerializeFieldNames(fieldNames);
                foreach (IBigList list in sequences.Values)
                {
                    list.Flush();
                }
                SerializeRevIndexer();
                directory.Flush();
                modified = false;
            }
            } }

        /// <summary>
        /// Flushes first so pending changes reach disk; afterwards the list cache and field table
        /// are empty until New or Open runs again.
        /// </summary>
        public void Close() { lock (this) {
            Flush();
            foreach (IBigList list in sequences.Values)
            {
                list.Close();
            }
            sequences.Clear();
            fieldNames.Clear();
        } }

        /// <summary>
        /// Prints each field name with its entry count; the OpenList call caches the list in
        /// sequences, which the count lookup then reads.
        /// </summary>
        public void Analyse() { lock (this) {
            ConsoleHelper.WriteTitle("Sequence analyse");
            foreach (string fieldname in FieldNames)
            {
                IBigList list = OpenList(fieldname);
                ConsoleHelper.WriteKeyValue("Field", string.Format("{0},{1}", fieldname, sequences[fieldname].Count));
            }
            ConsoleHelper.WriteLine();
        } }

        /// <summary>
        /// Returns the entry at a raw position in the field's sorted list, or null for an unknown
        /// field.
        /// </summary>
        public SequenceDocInfo SelectSequenceByIndex(int index, string fieldname) { lock (this) {
            IBigList list = OpenList(fieldname);
            return list != null ? list[index] as SequenceDocInfo : null;
            } }

        public int GetSequenceCount(string fieldname) { lock (this) {
            IBigList list = OpenList(fieldname);
            return list != null ? list.Count : 0;
            } }

        #endregion

        #region Private Methods
        /// <summary>
        /// Cached lists come first. A known name opens or creates the file at its index. A new name
        /// takes the next index, Count, so with two known fields it gets 2.seq and is appended to
        /// the table.
        /// </summary>
        private IBigList CreateOrOpenList(string fieldname) { lock (this) {
            if (sequences.ContainsKey(fieldname))
            {
                return sequences[fieldname];
            }
            int index = fieldNames.IndexOf(fieldname);
            string filename;
            SQLiteList list;
            if (index >= 0) {
                filename = Path.Combine(directory.Path, string.Format("{0}.{1}", index, SEQUENCE_PREFIX));
                list = SQLiteList.OpenOrCreate(filename, false, IsStore);
                list.Formatter = formatter;
                sequences.Add(fieldname, list);
                return list;
            }
            index = fieldNames.Count;
            filename = Path.Combine(directory.Path, string.Format("{0}.{1}", index, SEQUENCE_PREFIX));
            list = SQLiteList.Create(filename, false, IsStore);
            list.Formatter = formatter;
            fieldNames.Add(fieldname);
            sequences.Add(fieldname, list);
            return list;
            } }

        /// <summary>
        /// Same lookup as CreateOrOpenList, but it only opens fields already in the table; any
        /// other name gives null and adds nothing.
        /// </summary>
        private IBigList OpenList(string fieldname) { lock (this) {
            if (sequences.ContainsKey(fieldname))
            {
                return sequences[fieldname];
            }
            int index = fieldNames.IndexOf(fieldname);
            if (index >= 0)
            {
                string filename = Path.Combine(directory.Path, string.Format("{0}.{1}", index, SEQUENCE_PREFIX));
                SQLiteList list = SQLiteList.Open(filename, true);
                list.Formatter = formatter;
                sequences.Add(fieldname, list);
                return list;
            }
            return null;
            } }

        /// <summary>
        /// Reads one name per line until Peek stops returning a positive value, as at end of
        /// stream; line order fixes each field's file index.
        /// </summary>
        private List<string> GetFieldNames() { lock (this) {
            List<string> result = new List<string>();
            using (Stream stream = directory.Open(FIELD_NAMES_FILENAME))
            {
                using (StreamReader sr = new StreamReader(stream, Encoding.UTF8))
                {
                    while (sr.Peek() > 0)
                    {
                        result.Add(sr.ReadLine());
                    }
                }
            }
            return result;
            } }

        /// <summary>
        /// Rewrites the whole file in table order; that order must match the numbered list files,
        /// or fields would read each other's data.
        /// </summary>
        private void SerializeFieldNames(IList<string> fields) { lock (this) {
            using (Stream stream = directory.New(FIELD_NAMES_FILENAME, true))
            {
                using (StreamWriter sw = new StreamWriter(stream, Encoding.UTF8))
                {
                    foreach (string s in fields)
                    {
                        sw.WriteLine(s);
                    }
                }
            }
            } }

        /// <summary>
        /// Builds a map for every field in the table, opening each list. Document ids in the lists
        /// must run from MinDocId to Seed - 1, or the List indexer throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private void CreateOrUpdateSequenceReverseIndexer() { lock (this) {
            if (modifiedRevIndexer)
            {
                sequenceReverse.Clear();
                foreach (string fieldname in this.fieldNames)
                {
                    IBigList list = OpenList(fieldname);
                    // Slots are prefilled with -1, so a position with no entry reads -1. There is
                    // one slot per id issued, Seed - MinDocId.
                    int slots = OwnerIndexAccessor.Seed - OwnerIndexAccessor.MinDocId;
                    sequenceReverse.Add(fieldname, new List<int>(slots));
                    for (int i = 0; i < slots; i++)
                    {
                        sequenceReverse[fieldname].Add(-1);
                    }
                    for (int i = 0; i < list.Count; i++)
                    {
                        // Records each entry's position at its id's slot: with MinDocId 100,
                        // document 104 at position 3 sets slot 4 to 3. A repeated id keeps the
                        // later position.
                        sequenceReverse[fieldname][(list[i] as SequenceDocInfo).DocId - OwnerIndexAccessor.MinDocId] = i;
                    }
                }
                modifiedRevIndexer = false;
            }
            } }

        /// <summary>
        /// Layout: the magic value, the field count, then for each field its length-prefixed name,
        /// slot count and slots; integers are four-byte little-endian.
        /// </summary>
        private void SerializeRevIndexer() { lock (this) {
            CreateOrUpdateSequenceReverseIndexer();
            using (Stream stream = directory.New(SEQUENCE_FILENAME))
            {
                BinaryWriter writer = new BinaryWriter(stream, Encoding.UTF8);
                writer.Write(REV_INDEXER_MAGIC);
                writer.Write(sequenceReverse.Count);
                foreach (KeyValuePair<string, List<int>> pair in sequenceReverse)
                {
                    writer.Write(pair.Key);
                    writer.Write(pair.Value.Count);
                    foreach (int position in pair.Value)
                    {
                        writer.Write(position);
                    }
                }
                // The writer is never disposed, so this flush pushes its buffered bytes into the
                // stream before the using block closes it.
                writer.Flush();
            }
            } }

        /// <summary>
        /// Loads a map saved by SerializeRevIndexer. A missing file or a wrong magic value leaves
        /// in place the rebuild flag that Open set, so the first lookup rebuilds the map.
        /// </summary>
        private void DeserializeRevIndexer() { lock (this) {
            if (directory.Exists(SEQUENCE_FILENAME))
            {
                using (Stream stream = directory.Open(SEQUENCE_FILENAME))
                {
                    try
                    {
                        BinaryReader reader = new BinaryReader(stream, Encoding.UTF8);
                        if (reader.ReadInt32() == REV_INDEXER_MAGIC)
                        {
                            Dictionary<string, List<int>> result = new Dictionary<string, List<int>>();
                            int fieldCount = reader.ReadInt32();
                            for (int i = 0; i < fieldCount; i++)
                            {
                                string fieldname = reader.ReadString();
                                int count = reader.ReadInt32();
                                List<int> positions = new List<int>();
                                for (int j = 0; j < count; j++)
                                {
                                    positions.Add(reader.ReadInt32());
                                }
                                result[fieldname] = positions;
                            }
                            // The map is replaced only after the whole file is read. A truncated
                            // file raises EndOfStreamException, an IOException, so the map is
                            // left flagged for rebuild.
                            sequenceReverse = result;
                            modifiedRevIndexer = false;
                        }
                    }
                    catch (IOException)
                    {
                    }
                }
            }
        } }
        #endregion

        #endregion
    }
}
