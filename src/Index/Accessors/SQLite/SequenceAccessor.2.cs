/*
 * Keeps, for each field flagged Sort, a value-ordered list of SequenceDocInfo entries, one
 * SQLiteList per field, kept sorted by inserting at binary-search positions. The list path is
 * formatted from the directory path and the field's index in fieldNames, so that order must match
 * between Flush and a later Open. Add, Delete and AppendData change the lists and set isDirty and
 * positionsStale. Flush writes the names, flushes each open list and saves a docId-to-position map
 * built by BuildPositions, which Open tries to load back. Lists are opened lazily on first lookup,
 * and most members lock on the instance, re-entering that lock in nested calls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Text;

namespace Zendarel.Index.Accessors.SQLite
{
	public class SequenceAccessor : ISequenceAccessor
	{
		private const string FieldsFileName = "fields.seq";
		private const string SequencesFileName = "sequences.rev";
		private const string SequenceExtension = "seq";
		private const int MaxLength = int.MaxValue;
		private const bool DefaultAscending = true;
		/// <summary>
		/// Written as the first Int32 of the positions file; LoadPositions ignores a file whose
		/// first value differs.
		/// </summary>
		private const int PositionsFileMarker = 0x53455131;
		/// <summary>
		/// Assigned to every SQLiteList this class opens or creates.
		/// </summary>
		private IFormatter formatter;
		/// <summary>
		/// Open lists by field name; a field in fieldNames but absent here is opened on demand by
		/// GetList or GetOrCreateList.
		/// </summary>
		private IDictionary<string, Zendarel.Collections.SQLite.SQLiteList> lists;
		/// <summary>
		/// Per field, slot (DocId - MinDocId) holds the index of that document's entry in the
		/// field's list, or -1 when the document has none.
		/// </summary>
		private IDictionary<string, List<int>> docPositions;
		/// <summary>
		/// A name's index here selects its list's storage path, so while open names are only
		/// appended.
		/// </summary>
		private List<string> fieldNames;
		private Zendarel.IO.IDirectory directory;

		/// <summary>
		/// Set by every change; Flush writes only while it is true and then clears it.
		/// </summary>
		private bool isDirty;

		/// <summary>
		/// True when docPositions may not match the lists; BuildPositions rebuilds only then, and
		/// LoadPositions clears it after a complete read.
		/// </summary>
		private bool positionsStale;

		/// <summary>
		/// Its MinDocId offsets every docPositions slot, so it must be set before a docId lookup or
		/// a Flush that rebuilds positions over non-empty lists.
		/// </summary>
		private IIndexAccessor ownerIndexAccessor;

		public IIndexAccessor OwnerIndexAccessor {
			get {
				return ownerIndexAccessor;
			}
			set {
				ownerIndexAccessor = value;
			}
		}

		public Zendarel.IO.IDirectory Directory {
			get {
				lock (this) {
					return directory;
				}
			}
		}

		/// <summary>
		/// Returns the live list rather than a copy, so changes made by a caller change the
		/// accessor's field set.
		/// </summary>
		public List<string> FieldNames {
			get {
				lock (this) {
					return fieldNames;
				}
			}
		}

		/// <summary>
		/// Leaves lists and fieldNames null, so New or Open must be called before any other member.
		/// </summary>
		internal SequenceAccessor(IFormatter formatter)
		{
			eoP53YVgQa1lbB0Xy6.eGujxxQN0KjsXHehk2.BxbonfBzpPCFR();
			isDirty = false;
			positionsStale = true;
			this.formatter = formatter;
			docPositions = new Dictionary<string, List<int>>();
		}

		/// <summary>
		/// Starts empty with isDirty true, so the next Flush writes a field file and positions file
		/// even if nothing was added.
		/// </summary>
		public void New(Zendarel.IO.IDirectory dir)
		{
			lock (this) {
				directory = dir;
				lists = new Dictionary<string, Zendarel.Collections.SQLite.SQLiteList>();
				fieldNames = new List<string>();
				isDirty = true;
				positionsStale = true;
			}
		}

		public void Open(Zendarel.IO.IDirectory dir)
		{
			lock (this) {
				directory = dir;
				lists = new Dictionary<string, Zendarel.Collections.SQLite.SQLiteList>();
				fieldNames = ReadFieldNames();
				// Replaces the map only if the saved file reads completely. Otherwise the map is
				// left stale and is rebuilt on the next lookup.
				positionsStale = true;
				LoadPositions();
			}
		}

		/// <summary>
		/// Inserts at the index GetItemIndex returns so the list stays sorted; an unknown field
		/// gets a new list and name.
		/// </summary>
		public void AppendData(string fieldname, SequenceDocInfo seqInfo)
		{
			lock (this) {
				Zendarel.Collections.IBigList bigList = GetOrCreateList(fieldname);
				int itemIndex = Zendarel.Helpers.BinarySearchHelper.GetItemIndex(bigList, seqInfo);
				bigList.Insert(itemIndex, seqInfo);
				isDirty = true;
				positionsStale = true;
			}
		}

		public void Add(Zendarel.Documents.Document doc)
		{
			lock (this) {
				using (IEnumerator<Zendarel.Documents.Field> enumerator = doc.Fields.GetEnumerator()) {
					while (enumerator.MoveNext()) {
						Zendarel.Documents.Field current = enumerator.Current;
						// The mask test accepts fields that carry Sort along with other flags.
						if ((current.Attribute & Zendarel.Documents.FieldAttributes.Sort) == Zendarel.Documents.FieldAttributes.Sort) {
							Zendarel.Collections.IBigList bigList = GetOrCreateList(current.Name);
							SequenceDocInfo seqInfo = new SequenceDocInfo(current.Value, doc.Id, doc.Boost);
							int itemIndex = Zendarel.Helpers.BinarySearchHelper.GetItemIndex(bigList, seqInfo);
							bigList.Insert(itemIndex, seqInfo);
							isDirty = true;
							positionsStale = true;
						}
					}
				}
			}
		}

		/// <summary>
		/// Searches with a value-and-id key so only this document's entry is removed; a negative
		/// result changes nothing. GetOrCreateList means an unknown sort field gets an empty list.
		/// </summary>
		public void Delete(Zendarel.Documents.Document doc)
		{
			lock (this) {
				using (IEnumerator<Zendarel.Documents.Field> enumerator = doc.Fields.GetEnumerator()) {
					while (enumerator.MoveNext()) {
						Zendarel.Documents.Field current = enumerator.Current;
						if ((current.Attribute & Zendarel.Documents.FieldAttributes.Sort) == Zendarel.Documents.FieldAttributes.Sort) {
							Zendarel.Collections.IBigList bigList = GetOrCreateList(current.Name);
							int num = Zendarel.Helpers.BinarySearchHelper.Search(bigList, new SequenceDocInfo(current.Value, doc.Id));
							if (num >= 0) {
								bigList.RemoveAt(num);
								isDirty = true;
								positionsStale = true;
							}
						}
					}
				}
			}
		}

		public List<SequenceDocInfo> SelectSequence(string fieldname, object min, object max, bool asc, int length)
		{
			lock (this) {
				Zendarel.Collections.IBigList bigList = GetList(fieldname);
				if (bigList != null) {
					SequenceDocInfo item = new SequenceDocInfo(min);
					SequenceDocInfo item2 = new SequenceDocInfo(max);
					// The first element of min's range and the second element of max's range give
					// the inclusive bounds num..num2.
					int num = Zendarel.Helpers.BinarySearchHelper.GetItemIndexRange(bigList, item)[0];
					int num2 = Zendarel.Helpers.BinarySearchHelper.GetItemIndexRange(bigList, item2)[1];
					List<SequenceDocInfo> list = new List<SequenceDocInfo>();
					// Example: with num 3, num2 7, asc false and length 2, entries 7 and 6 are
					// returned.
					if (num2 > num) {
						if (asc) {
							// The count check runs before each add, so at most length entries
							// are returned.
							for (int i = num; i <= num2 && i < bigList.Count && list.Count < length; i++) {
								list.Add(bigList[i] as SequenceDocInfo);
							}
						}
						else {
							int num3;
							// Walks down from the upper bound, stopping at num, at zero, or at
							// length entries.
							for (num3 = num2; num3 >= num && num3 >= 0 && list.Count < length; num3--) {
								list.Add(bigList[num3] as SequenceDocInfo);
							}
						}
					}
					else if (num2 == num) {
						// When both bounds meet, collects consecutive entries from there that
						// compare equal to the min key; asc and length are not applied in this
						// case.
						while (num2 < bigList.Count) {
							SequenceDocInfo sequenceDocInfo = bigList[num2] as SequenceDocInfo;
							if (sequenceDocInfo.CompareTo(item) == 0) {
								list.Add(sequenceDocInfo);
								num2++;
								continue;
							}
							break;
						}
					}
					return list;
				}
				return new List<SequenceDocInfo>();
			}
		}

		public List<SequenceDocInfo> SelectSequence(string fieldname, object min, object max, bool asc)
		{
			lock (this) {
				// 2147483647 is int.MaxValue, which lifts the length limit.
				return SelectSequence(fieldname, min, max, asc, 2147483647);
			}
		}

		public List<SequenceDocInfo> SelectSequence(string fieldname, object min, object max, int length)
		{
			lock (this) {
				return SelectSequence(fieldname, min, max, true, length);
			}
		}

		public List<SequenceDocInfo> SelectSequence(string fieldname, object min, object max)
		{
			lock (this) {
				return SelectSequence(fieldname, min, max, true, 2147483647);
			}
		}

		/// <summary>
		/// Scans the range GetItemIndexRange gives for the value and keeps only entries whose Value
		/// is Equals-equal to it.
		/// </summary>
		public List<SequenceDocInfo> SelectSequence(string fieldname, object value)
		{
			lock (this) {
				Zendarel.Collections.IBigList bigList = GetList(fieldname);
				if (bigList != null) {
					List<SequenceDocInfo> list = new List<SequenceDocInfo>();
					SequenceDocInfo item = new SequenceDocInfo(value);
					int[] itemIndexRange = Zendarel.Helpers.BinarySearchHelper.GetItemIndexRange(bigList, item);
					int num = itemIndexRange[0];
					while (num <= itemIndexRange[1]) {
						if ((bigList[num] as SequenceDocInfo).Value.Equals(value)) {
							list.Add(bigList[num] as SequenceDocInfo);
						}
						num++;
					}
					return list;
				}
				return new List<SequenceDocInfo>();
			}
		}

		public List<SequenceDocInfo> SelectSequence(string fieldname, params int[] docIds)
		{
			lock (this) {
				// Building once here makes the BuildPositions call in each single-id lookup a
				// no-op; results follow the order of docIds.
				BuildPositions();
				List<SequenceDocInfo> list = new List<SequenceDocInfo>();
				int[] array = docIds;
				int num = 0;
				while (num < array.Length) {
					int docId = array[num];
					list.Add(SelectSequence(fieldname, docId));
					num++;
				}
				return list;
			}
		}

		public SequenceDocInfo SelectSequence(string fieldname, int docId)
		{
			lock (this) {
				BuildPositions();
				// Example: MinDocId 100 and docId 103 read slot 3, whose value is the entry's
				// index in the field's list.
				return GetList(fieldname)[docPositions[fieldname][docId - OwnerIndexAccessor.MinDocId]] as SequenceDocInfo;
			}
		}

		public void Flush()
		{
			lock (this) {
				// Names go first, then each open list, then the positions map, then the directory
				// flush.
				if (isDirty) {
					WriteFieldNames(fieldNames);
					using (IEnumerator<Zendarel.Collections.SQLite.SQLiteList> enumerator = lists.Values.GetEnumerator()) {
						while (enumerator.MoveNext()) {
							Zendarel.Collections.IBigList current = enumerator.Current;
							current.Flush();
						}
					}
					// SavePositions rebuilds a stale map first, so the saved map matches the lists
					// just flushed.
					SavePositions();
					directory.Flush();
					isDirty = false;
				}
			}
		}

		public void Close()
		{
			lock (this) {
				// Lists never opened need no close; afterwards lists and fieldNames are empty
				// rather than null.
				Flush();
				using (IEnumerator<Zendarel.Collections.SQLite.SQLiteList> enumerator = lists.Values.GetEnumerator()) {
					while (enumerator.MoveNext()) {
						Zendarel.Collections.IBigList current = enumerator.Current;
						current.Close();
					}
				}
				lists.Clear();
				fieldNames.Clear();
			}
		}

		public void Analyse()
		{
			lock (this) {
				Zendarel.Helpers.ConsoleHelper.WriteTitle(eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(18000));
				using (List<string>.Enumerator enumerator = FieldNames.GetEnumerator()) {
					while (enumerator.MoveNext()) {
						string current = enumerator.Current;
						// Opening the list first ensures lists[current] exists on the next line.
						GetList(current);
						Zendarel.Helpers.ConsoleHelper.WriteKeyValue(eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(18036), string.Format(eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(18066), current, lists[current].Count));
					}
				}
				Zendarel.Helpers.ConsoleHelper.WriteLine();
			}
		}

		public SequenceDocInfo SelectSequenceByIndex(int index, string fieldname)
		{
			lock (this) {
				Zendarel.Collections.IBigList bigList = GetList(fieldname);
				// Returns null for an unknown field; the index itself is not range-checked here.
				return (bigList != null) ? (bigList[index] as SequenceDocInfo) : null;
			}
		}

		public int GetSequenceCount(string fieldname)
		{
			lock (this) {
				Zendarel.Collections.IBigList bigList = GetList(fieldname);
				// An unknown field counts as 0.
				return (bigList != null) ? bigList.Count : 0;
			}
		}

		private Zendarel.Collections.SQLite.SQLiteList GetOrCreateList(string fieldname)
		{
			lock (this) {
				// Three cases: already open; known name, opened or created at its index path; new
				// name, created at the next index and appended.
				if (lists.ContainsKey(fieldname)) {
					return lists[fieldname];
				}
				int num = fieldNames.IndexOf(fieldname);
				if (num >= 0) {
					string text = string.Format(eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(18088), directory.Path, num, eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(18114));
					Zendarel.Collections.SQLite.SQLiteList sQLiteList = Zendarel.Collections.SQLite.SQLiteList.OpenOrCreate(text, false, true);
					sQLiteList.Formatter = formatter;
					lists.Add(fieldname, sQLiteList);
					return sQLiteList;
				}
				// The count is taken before the Add, so with fields price and date a new field
				// size gets index 2, which Open later reads back at index 2.
				int num2 = fieldNames.Count;
				string text2 = string.Format(eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(18124), directory.Path, num2, eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(18150));
				Zendarel.Collections.SQLite.SQLiteList sQLiteList2 = Zendarel.Collections.SQLite.SQLiteList.Create(text2, false, true);
				sQLiteList2.Formatter = formatter;
				fieldNames.Add(fieldname);
				lists.Add(fieldname, sQLiteList2);
				return sQLiteList2;
			}
		}

		/// <summary>
		/// Never creates anything: names not in fieldNames give null, and known lists are opened
		/// with Open, not OpenOrCreate.
		/// </summary>
		private Zendarel.Collections.IBigList GetList(string fieldname)
		{
			lock (this) {
				if (lists.ContainsKey(fieldname)) {
					return lists[fieldname];
				}
				int num = fieldNames.IndexOf(fieldname);
				if (num >= 0) {
					string text = string.Format(eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(18160), directory.Path, num, eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(18186));
					Zendarel.Collections.SQLite.SQLiteList sQLiteList = Zendarel.Collections.SQLite.SQLiteList.Open(text, true);
					sQLiteList.Formatter = formatter;
					lists.Add(fieldname, sQLiteList);
					return sQLiteList;
				}
				return null;
			}
		}

		/// <summary>
		/// One UTF-8 name per line; reading stops once Peek returns a non-positive value.
		/// </summary>
		private List<string> ReadFieldNames()
		{
			lock (this) {
				List<string> list = new List<string>();
				using (Stream stream = directory.Open(eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(18196))) {
					using (StreamReader streamReader = new StreamReader(stream, Encoding.UTF8)) {
						while (streamReader.Peek() > 0) {
							list.Add(streamReader.ReadLine());
						}
					}
				}
				return list;
			}
		}

		/// <summary>
		/// One name per line in list order, the order ReadFieldNames restores and the list paths
		/// depend on.
		/// </summary>
		private void WriteFieldNames(IList<string> fields)
		{
			lock (this) {
				using (Stream stream = directory.New(eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(18220), true)) {
					using (StreamWriter streamWriter = new StreamWriter(stream, Encoding.UTF8)) {
						using (IEnumerator<string> enumerator = fields.GetEnumerator()) {
							while (enumerator.MoveNext()) {
								string current = enumerator.Current;
								streamWriter.WriteLine(current);
							}
						}
					}
				}
			}
		}

		private void BuildPositions()
		{
			lock (this) {
				if (positionsStale) {
					docPositions.Clear();
					using (List<string>.Enumerator enumerator = fieldNames.GetEnumerator()) {
						while (enumerator.MoveNext()) {
							string current = enumerator.Current;
							Zendarel.Collections.IBigList bigList = GetList(current);
							// One slot per id from MinDocId up to the highest id in the list.
							int slotCount = 0;
							for (int k = 0; k < bigList.Count; k++) {
								// slotCount ends as the highest DocId minus MinDocId plus one;
								// with MinDocId 10 and docs 10 and 14 it is 5.
								slotCount = Math.Max(slotCount, (bigList[k] as SequenceDocInfo).DocId - OwnerIndexAccessor.MinDocId + 1);
							}
							// The constructor argument only reserves capacity; the -1 loop adds
							// the elements the indexed writes below need.
							docPositions.Add(current, new List<int>(slotCount));
							for (int i = 0; i < slotCount; i++) {
								docPositions[current].Add(-1);
							}
							for (int j = 0; j < bigList.Count; j++) {
								// In the example, slots 0 and 4 get list indices and slots 1 to 3
								// stay -1.
								docPositions[current][(bigList[j] as SequenceDocInfo).DocId - OwnerIndexAccessor.MinDocId] = j;
							}
						}
					}
					positionsStale = false;
				}
			}
		}

		private void SavePositions()
		{
			lock (this) {
				BuildPositions();
				// Layout: marker, field count, then per field its length-prefixed name, slot count
				// and the slot Int32 values.
				using (Stream stream = directory.New(eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(18244))) {
					using (BinaryWriter writer = new BinaryWriter(stream, Encoding.UTF8)) {
						writer.Write(PositionsFileMarker);
						writer.Write(docPositions.Count);
						foreach (KeyValuePair<string, List<int>> pair in docPositions) {
							writer.Write(pair.Key);
							writer.Write(pair.Value.Count);
							foreach (int position in pair.Value) {
								writer.Write(position);
							}
						}
					}
				}
			}
		}

		private void LoadPositions()
		{
			lock (this) {
				if (directory.Exists(eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(18274))) {
					using (Stream stream = directory.Open(eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(18304))) {
						using (BinaryReader reader = new BinaryReader(stream, Encoding.UTF8)) {
							try {
								if (reader.ReadInt32() != PositionsFileMarker) {
									return;
								}
								// Reads into a new dictionary that mirrors the layout
								// SavePositions writes.
								Dictionary<string, List<int>> positions = new Dictionary<string, List<int>>();
								int fieldCount = reader.ReadInt32();
								for (int i = 0; i < fieldCount; i++) {
									string fieldname = reader.ReadString();
									int count = reader.ReadInt32();
									List<int> list = new List<int>(count);
									for (int j = 0; j < count; j++) {
										list.Add(reader.ReadInt32());
									}
									positions[fieldname] = list;
								}
								docPositions = positions;
								positionsStale = false;
							}
							catch (EndOfStreamException) {
							}
						}
					}
				}
			}
		}
	}
}
