/*
 * Keeps one sorted list of SequenceDocInfo entries for each sortable field, each stored through a
 * BigList in its own subdirectory named by the field's position in the field-name list plus the
 * "seq" suffix. Add and AppendData insert entries, Delete removes them, and the SelectSequence
 * overloads read value ranges, exact values or entries by document id. Id lookups go through a
 * reverse table from document slot to list position, which is rebuilt lazily while revStale is set
 * and written to "sequences.rev" on Flush. New or Open must run first, since they set the
 * directory, the list cache and the field names, and every member locks on the instance.
 */
namespace Zendarel.Index.Accessors
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Runtime.Serialization;
    using System.Text;
    using Zendarel.Collections;
    using Zendarel.Documents;
    using Zendarel.Helpers;
    using Zendarel.IO;

    internal class SequenceAccessor : ISequenceAccessor
    {
        /// <summary>
        /// File holding one field name per UTF-8 line; a name's line position is the index used in
        /// its subdirectory name.
        /// </summary>
        private const string FileDirectory = "fields.seq";
        /// <summary>
        /// Binary file that persists the reverse table built by ReloadSequenceRev.
        /// </summary>
        private const string SequenceRevFileName = "sequences.rev";
        /// <summary>
        /// Suffix placed after the field index to name a field's subdirectory, so field 0 lives in
        /// "0seq".
        /// </summary>
        private const string DirecotryPrefix = "seq";
        /// <summary>
        /// Length passed by the overloads that take no limit, so their loops stop only at the range
        /// end.
        /// </summary>
        private const int MaxLength = Int32.MaxValue;
        private IFormatter formatter;
        /// <summary>
        /// Cache of opened lists keyed by field name, filled on demand by OpenSequence and
        /// XCheckSequence.
        /// </summary>
        private IDictionary<string, IBigList> sequences;
        /// <summary>
        /// Per field, slot (docId minus MinDocId) holds that document's position in the sorted
        /// list, or -1.
        /// </summary>
        private IDictionary<string, List<int>> sequenceRev;
        /// <summary>
        /// A name's position here is its directory index; in this code names are only appended, so
        /// existing positions keep pointing at the same directories.
        /// </summary>
        private List<string> fieldnames;
        private IDirectory directory;
        /// <summary>
        /// Set by every change and cleared by Flush; Flush writes nothing while it is false.
        /// </summary>
        private bool isStale;
        /// <summary>
        /// True when sequenceRev may not match the lists; ReloadSequenceRev rebuilds only while it
        /// is set.
        /// </summary>
        private bool revStale;

        private IIndexAccessor ownerIndexAccessor;
        /// <summary>
        /// Supplies MinDocId and Seed for the reverse table, so it must be set before id lookups or
        /// Flush.
        /// </summary>
        public IIndexAccessor OwnerIndexAccessor
        {
            get
            {
                return this.ownerIndexAccessor;
            }
            set
            {
                this.ownerIndexAccessor = value;
            }
        }

        public IDirectory Directory
        {
            get
            {
                lock (this)
                {
                    return directory;
                }
            }
        }
		
        public List<string> FieldNames
        {
            get
            {
                lock (this)
                {
                    return fieldnames;
                }
            }
        }

        /// <summary>
        /// Starts with revStale true so the first id lookup builds the table; the list cache and
        /// field names stay null until New or Open.
        /// </summary>
        internal SequenceAccessor(IFormatter formatter)
        {
            isStale = false;
            revStale = true;
            this.formatter = formatter;
            this.sequenceRev = new Dictionary<string, List<int>>();
        }

        /// <summary>
        /// Sets isStale so the first Flush writes the field-name and reverse files even when
        /// nothing was added.
        /// </summary>
        public void New(IDirectory dir)
        {
            lock (this)
            {
                this.directory = dir;
                this.sequences = new Dictionary<string, IBigList>();
                this.fieldnames = new List<string>();
                this.isStale = true;
                this.revStale = true;
            }
        }

        /// <summary>
        /// revStale is set before loading the saved table so a missing or unreadable file leaves
        /// the table to be rebuilt on the first id lookup; lists themselves open only when first
        /// used.
        /// </summary>
        public void Open(IDirectory dir)
        {
            lock (this)
            {
                this.directory = dir;
                this.sequences = new Dictionary<string, IBigList>();
                this.fieldnames = this.ReadFieldNames();
                this.revStale = true;
                this.OpenSequenceRev();
            }
        }

        /// <summary>
        /// Inserts a prebuilt entry at the position BinarySearchHelper gives, creating the field's
        /// list if the name is new.
        /// </summary>
        public void AppendData(string fieldname, SequenceDocInfo seqInfo)
        {
            lock (this)
            {
                IBigList list = this.OpenSequence(fieldname);
                int index = BinarySearchHelper.GetItemIndex(list, seqInfo);
                list.Insert(index, seqInfo);
                this.isStale = true;
                this.revStale = true;
            }
        }

        /// <summary>
        /// Only fields whose attribute has the Sort bit get an entry, built from the field value,
        /// document id and boost.
        /// </summary>
        public void Add(Document doc)
        {
            lock (this)
            {
                foreach (Field currentField in doc.Fields)
                {
                    if ((currentField.Attribute & FieldAttributes.Sort)
                        == FieldAttributes.Sort)
                    {
                        IBigList list = this.OpenSequence(currentField.Name);

                        SequenceDocInfo seqInfo = new SequenceDocInfo(currentField.Value, doc.Id, doc.Boost);
                        int index = BinarySearchHelper.GetItemIndex(list, seqInfo);
                        list.Insert(index, seqInfo);
                        this.isStale = true;
                        this.revStale = true;
                    }
                }
            }
        }

        /// <summary>
        /// Looks up the entry by value and id; when the search returns a negative index nothing is
        /// removed and neither flag changes.
        /// </summary>
        public void Delete(Document doc)
        {
            lock (this)
            {
                foreach (Field currentField in doc.Fields)
                {
                    if ((currentField.Attribute & FieldAttributes.Sort)
                        == FieldAttributes.Sort)
                    {
                        // OpenSequence creates the list when the field is new, so deleting a
                        // document can register an empty field.
                        IBigList list = this.OpenSequence(currentField.Name);

                        int index = BinarySearchHelper.Search(list, new SequenceDocInfo(currentField.Value, doc.Id));
                        if (index >= 0)
                        {
                            list.RemoveAt(index);
                            this.isStale = true;
                            this.revStale = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Takes the first element of the index range found for min and the second of the range
        /// found for max, then walks between them. For example, with low 3, height 7 and length 2,
        /// ascending returns positions 3 and 4 and descending returns 7 and 6. An unknown field
        /// gives an empty list.
        /// </summary>
        public List<SequenceDocInfo> SelectSequence(string fieldname, object min, object max, bool asc, int length)
        {
            lock (this)
            {
                IBigList sequenceData = this.XCheckSequence(fieldname);
                if (sequenceData != null)
                {
                    SequenceDocInfo minInfo = new SequenceDocInfo(min);
                    SequenceDocInfo maxInfo = new SequenceDocInfo(max);
                    int low = BinarySearchHelper.GetItemIndexRange(sequenceData, minInfo)[0];
                    int height = BinarySearchHelper.GetItemIndexRange(sequenceData, maxInfo)[1];

                    List<SequenceDocInfo> result = new List<SequenceDocInfo>();
                    if (height > low)
                    {
                        if (asc)
                        {
                            // Besides height and length, the Count check stops the walk at the end
                            // of the list.
                            for (int i = low;
                                i <= height && i < sequenceData.Count && (result.Count < length);
                                ++i)
                            {
                                result.Add(sequenceData[i] as SequenceDocInfo);
                            }
                        }
                        else
                        {
                            for (int i = height;
                                i >= low && i >= 0 &&
                                (result.Count < length); --i)
                            {
                                result.Add(sequenceData[i] as SequenceDocInfo);
                            }
                        }
                    }
                    else
                    {
                        // When both ends meet at one index, entries are collected from there while
                        // they compare equal to min, so a run of equal values is returned whole.
                        if (height == low)
                        {
                            while (
                                height < sequenceData.Count)
                            {
                                SequenceDocInfo tempInfo = sequenceData[height] as SequenceDocInfo;
                                if (tempInfo.CompareTo(minInfo) == 0)
                                {
                                    result.Add(tempInfo);
                                    height++;
                                }
                                else
                                    break;
                            }
                        }
                    }
                    return result;
                }
                else
                {
                    return new List<SequenceDocInfo>();
                }
            }
        }

        /// <summary>
        /// The lock is re-entrant for the same thread, so calling the locked overload inside it
        /// does not block.
        /// </summary>
        public List<SequenceDocInfo> SelectSequence(string fieldname, object min, object max, bool asc)
        {
            lock (this)
            {
                return this.SelectSequence(fieldname, min, max, asc, MaxLength);
            }
        }

        /// <summary>
        /// Ascending order is used when only a length is given.
        /// </summary>
        public List<SequenceDocInfo> SelectSequence(string fieldname, object min, object max, int length)
        {
            lock (this)
            {
                return this.SelectSequence(fieldname, min, max, true, length);
            }
        }

        public List<SequenceDocInfo> SelectSequence(string fieldname, object min, object max)
        {
            lock (this)
            {
                return this.SelectSequence(fieldname, min, max, true, MaxLength);
            }
        }

        /// <summary>
        /// Scans the index range found for the value and keeps only entries whose Value equals it,
        /// so neighbours inside the range that differ are dropped.
        /// </summary>
        public List<SequenceDocInfo> SelectSequence(string fieldname, object value)
        {
            lock (this)
            {
                IBigList sequenceData = this.XCheckSequence(fieldname);
                if (sequenceData != null)
                {
                    List<SequenceDocInfo> result = new List<SequenceDocInfo>();
                    SequenceDocInfo info = new SequenceDocInfo(value);
                    int[] range = BinarySearchHelper.GetItemIndexRange(sequenceData, info);
                    for (int i = range[0]; i <= range[1]; ++i)
                    {
                        if ((sequenceData[i] as SequenceDocInfo).Value.Equals(value))
                            result.Add(sequenceData[i] as SequenceDocInfo);
                    }
                    return result;
                }
                else
                    return new List<SequenceDocInfo>();
            }
        }

        /// <summary>
        /// The table is rebuilt once up front; an id with no entry adds a null element, so the
        /// result lines up with docIds by position.
        /// </summary>
        public List<SequenceDocInfo> SelectSequence(string fieldname, params int[] docIds)
        {
            lock (this)
            {
                this.ReloadSequenceRev();

                List<SequenceDocInfo> result = new List<SequenceDocInfo>();
                foreach (int docId in docIds)
                {
                    result.Add(this.SelectSequence(fieldname, docId));
                }
                return result;
            }
        }

        public SequenceDocInfo SelectSequence(string fieldname, int docId)
        {
            lock (this)
            {
                // Add, AppendData and Delete set revStale, so this brings the table up to date
                // with the lists before it is read.
                this.ReloadSequenceRev();

                // The document number is turned into a slot by subtracting MinDocId. The slot
                // gives the entry's position in the sorted list, or -1 for none. With MinDocId
                // 100, document 103 reads slot 3. An unknown field or id gives null.
                int slot = docId - this.OwnerIndexAccessor.MinDocId;
                List<int> rev;
                if (!sequenceRev.TryGetValue(fieldname, out rev) || slot < 0 || slot >= rev.Count || rev[slot] < 0)
                    return null;
                // The stored position indexes the same list the table was built from.
                return this.XCheckSequence(fieldname)[rev[slot]] as SequenceDocInfo;
            }
        }

        /// <summary>
        /// Lists are flushed before the reverse file is written, and the directory is flushed last.
        /// CreateSequenceRev also clears revStale through ReloadSequenceRev.
        /// </summary>
        public void Flush()
        {
            lock (this)
            {
                if (this.isStale)
                {
                    this.WriteFieldnames(fieldnames);
                    foreach (IBigList sequence in sequences.Values)
                    {
                        sequence.Flush();
                    }
                    this.CreateSequenceRev();
                    this.directory.Flush();
                    this.isStale = false;
                }
            }
        }

        /// <summary>
        /// After Close the cache and field names are empty, so reads return null or empty results
        /// until Open or New runs again.
        /// </summary>
        public void Close()
        {
            lock (this)
            {
                this.Flush();
                foreach (IBigList sequence in sequences.Values)
                {
                    sequence.Close();
                }
                this.sequences.Clear();
                this.fieldnames.Clear();
            }
        }

        /// <summary>
        /// Prints the entry count of each field; XCheckSequence runs first so the list is in the
        /// cache before sequences[field] is read.
        /// </summary>
        public void Analyse()
        {
            lock (this)
            {
                ConsoleHelper.WriteTitle("Sequence");
                foreach (string field in this.FieldNames)
                {
                    this.XCheckSequence(field);
                    ConsoleHelper.WriteKeyValue("Field", string.Format("{0}, åºå?= {1}", field, this.sequences[field].Count));
                }
                ConsoleHelper.WriteLine();
            }
        }

        /// <summary>
        /// Reads the entry at a position in sorted order, not by document id; an unknown field
        /// gives null.
        /// </summary>
        public SequenceDocInfo SelectSequenceByIndex(int index, string fieldname)
        {
            lock (this)
            {
                IBigList sequeceData = this.XCheckSequence(fieldname);

                return sequeceData != null ? sequeceData[index] as SequenceDocInfo : null;
            }
        }

        /// <summary>
        /// An unknown field counts as 0 rather than creating a list.
        /// </summary>
        public int GetSequenceCount(string fieldname)
        {
            lock (this)
            {
                IBigList list = this.XCheckSequence(fieldname);

                return list != null ? list.Count : 0;
            }
        }

        /// <summary>
        /// Returns the cached list, opens the existing directory of a known name, or creates a new
        /// one. For a new name the index is the current count, so with names "price" and "date" a
        /// new field uses "2seq", and the name is appended only after the directory exists.
        /// </summary>
        private IBigList OpenSequence(string fieldname)
        {
            lock (this)
            {
                if (this.sequences.ContainsKey(fieldname))
                {
                    return this.sequences[fieldname];
                }

                int index = fieldnames.IndexOf(fieldname);
                if (index >= 0)
                {
                    IDirectory dir = this.directory.OpenDirectory(String.Format("{0}{1}", index, DirecotryPrefix));

                    IBigList seqs = new BigList(dir, this.formatter);
                    this.sequences.Add(fieldname, seqs);
                    return seqs;
                }

                index = fieldnames.Count;
                IDirectory directory = this.directory.NewDirectory(String.Format("{0}{1}", index, DirecotryPrefix));

                IBigList newSeqs = new BigList(directory, this.formatter);
                this.fieldnames.Add(fieldname);
                this.sequences.Add(fieldname, newSeqs);
                return newSeqs;
            }
        }

        /// <summary>
        /// Same lookup as OpenSequence but returns null for an unknown name, so readers never
        /// create fields.
        /// </summary>
        private IBigList XCheckSequence(string fieldname)
        {
            lock (this)
            {
                if (this.sequences.ContainsKey(fieldname))
                {
                    return this.sequences[fieldname];
                }

                int index = fieldnames.IndexOf(fieldname);
                if (index >= 0)
                {
                    IDirectory dir = this.directory.OpenDirectory(String.Format("{0}{1}", index, DirecotryPrefix));
                    IBigList seqs = new BigList(dir, this.formatter);
                    this.sequences.Add(fieldname, seqs);
                    return seqs;
                }

                return null;
            }
        }

        /// <summary>
        /// Reads one name per line while Peek returns a positive value, keeping file order so each
        /// position matches a directory index.
        /// </summary>
        private List<string> ReadFieldNames()
        {
            lock (this)
            {
                List<string> fields = new List<string>();
                using (Stream stream = this.directory.Open(FileDirectory))
                {
                    using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
                    {
                        while (reader.Peek() > 0)
                        {
                            fields.Add(reader.ReadLine());
                        }
                    }
                }
                return fields;
            }
        }

        /// <summary>
        /// Writes each name on its own line in list order, replacing the previous file contents.
        /// </summary>
        private void WriteFieldnames(IList<string> fields)
        {
            lock (this)
            {
                using (Stream stream = this.directory.New(FileDirectory, true))
                {
                    using (StreamWriter writer = new StreamWriter(stream, Encoding.UTF8))
                    {
                        foreach (string fd in fields)
                        {
                            writer.WriteLine(fd);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the whole table from the lists, which can touch every entry of every field, so
        /// it runs only while revStale is set.
        /// </summary>
        private void ReloadSequenceRev()
        {
            lock (this)
            {
                if (this.revStale)
                {
                    sequenceRev.Clear();
                    foreach (string fieldname in this.fieldnames)
                    {
                        IBigList sequenceData = this.XCheckSequence(fieldname);
                        // Each field gets one slot per id issued (Seed minus MinDocId), filled with -1
                        // first, which stays for an id without an entry. For example, document
                        // numbers 100 to 102 with MinDocId 100 fill slots 0 to 2.
                        int slots = this.OwnerIndexAccessor.Seed - this.OwnerIndexAccessor.MinDocId;
                        sequenceRev.Add(fieldname, new List<int>(slots));
                        for (int i = 0; i < slots; ++i)
                        {
                            sequenceRev[fieldname].Add(-1);
                        }
                        // Writes each list position into its document's slot; an entry at position
                        // 4 with DocId 107 and MinDocId 100 sets slot 7 to 4. If an id occurs
                        // twice, the later position wins.
                        for (int i = 0; i < sequenceData.Count; ++i)
                        {
                            sequenceRev[fieldname][(sequenceData[i] as SequenceDocInfo).DocId - this.OwnerIndexAccessor.MinDocId] = i;
                        }
                    }

                    this.revStale = false;
                }
            }
        }

        /// <summary>
        /// Format: the field count, then per field its name as a BinaryWriter length-prefixed
        /// string, the slot count and each slot as a 32-bit integer.
        /// </summary>
        private void CreateSequenceRev()
        {
            lock (this)
            {
                this.ReloadSequenceRev();

                using (Stream stream = this.directory.New(SequenceRevFileName))
                {
                    using (BinaryWriter writer = new BinaryWriter(stream, Encoding.UTF8))
                    {
                        writer.Write(sequenceRev.Count);
                        foreach (KeyValuePair<string, List<int>> pair in sequenceRev)
                        {
                            writer.Write(pair.Key);
                            writer.Write(pair.Value.Count);
                            foreach (int position in pair.Value)
                            {
                                writer.Write(position);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads the format CreateSequenceRev writes, into a new dictionary that replaces the
        /// current one only after the whole file is read. A failed read keeps the old table and
        /// leaves revStale true.
        /// </summary>
        private void OpenSequenceRev()
        {
            lock (this)
            {
                if (this.directory.Exists(SequenceRevFileName))
                {
                    try
                    {
                        using (Stream stream = this.directory.Open(SequenceRevFileName))
                        {
                            using (BinaryReader reader = new BinaryReader(stream, Encoding.UTF8))
                            {
                                int count = reader.ReadInt32();
                                // A count above the stream's byte length cannot be real, so it is
                                // treated as bad data instead of driving a huge loop.
                                if (count < 0 || count > stream.Length)
                                {
                                    throw new InvalidDataException();
                                }
                                Dictionary<string, List<int>> rev = new Dictionary<string, List<int>>();
                                for (int i = 0; i < count; ++i)
                                {
                                    string name = reader.ReadString();
                                    int length = reader.ReadInt32();
                                    // The same bound guards the slot count before it sizes the
                                    // list.
                                    if (length < 0 || length > stream.Length)
                                    {
                                        throw new InvalidDataException();
                                    }
                                    List<int> positions = new List<int>(length);
                                    for (int j = 0; j < length; ++j)
                                    {
                                        positions.Add(reader.ReadInt32());
                                    }
                                    rev[name] = positions;
                                }
                                this.sequenceRev = rev;
                                this.revStale = false;
                            }
                        }
                    }
                    catch (IOException)
                    {
                        this.revStale = true;
                    }
                    catch (InvalidDataException)
                    {
                        this.revStale = true;
                    }
                }
            }
        }
    }
}
