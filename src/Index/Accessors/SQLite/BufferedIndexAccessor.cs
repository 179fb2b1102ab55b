/*
 * Keeps a per-field inverted index in memory, mapping each keyword to a list of document entries
 * with their positions, and persists it through an IDirectory. Call New or Open first: the
 * constructor leaves the field list and the cache map null. Field names are kept in fields.bufidx,
 * one per line, and each field's postings live in a separate file named from the field's position
 * in that list, so that position acts as its id. Caches load lazily on first lookup, edits set a
 * dirty flag, and Flush rewrites the name file and every loaded cache only when that flag is set.
 * Every member locks on the instance; C# locks are re-entrant, so the nested private calls do not
 * block.
 */
using System;
using System.Collections.Generic;
using System.Text;

using System.IO;

using System.Runtime.Serialization;

using Zendarel.Helpers;
using Zendarel.Analysis;
using Zendarel.Documents;
using Zendarel.Exceptions;
using Zendarel.IO;
using System.Collections;

namespace Zendarel.Index.Accessors.SQLite
{
    internal class BufferedIndexAccessor : IBufferedIndexAccessor
    {
        private const string IndexFieldFileName = "fields.bufidx";
	    private const string FileExtension = "bufidx";

        /// <summary>
        /// Maps field name to keyword to document entries. It holds only fields loaded or touched
        /// since New or Open; the rest stay on disk until GetIndexCache or FindIndexCache reads
        /// them.
        /// </summary>
        private IDictionary<string, IDictionary<string, List<IndexDocInfo>>> _indexs;

        /// <summary>
        /// Field names in id order. A name's index here picks its cache file, so names are only
        /// appended, and fields.bufidx keeps that order across a reload.
        /// </summary>
        private List<string> _fields;

        private IFormatter _formatter;

        private IDirectory _directory;

        private IAnalyzer _analyzer;

        /// <summary>
        /// Set by edits and by New, and cleared by Flush after writing; Open leaves it as it was.
        /// </summary>
        private bool _hasChanged = false;

        /// <summary>
        /// Keywords that were new to their field cache during the latest Add or UpdateIndexedDoc;
        /// each of those calls clears it first.
        /// </summary>
        private List<string> _allKeys;

        private IIndexAccessor _indexAccessor;

        public IIndexAccessor OwnerIndexAccessor
        {
            get { return _indexAccessor; }
            set { _indexAccessor = value; }
        }

        public IDirectory Directory
        {
            get
            {
                lock (this)
                {
                    return _directory;
                }
            }
        }

        /// <summary>
        /// Returns the live list rather than a snapshot, so callers see fields appended later.
        /// </summary>
        public List<string> FieldNames
        {
            get
            {
                lock (this)
                {
                    return _fields;
                }
            }
        }

        public List<string> AllKeys
        {
            get
            {
                lock (this)
                {
                    return _allKeys;
                }
            }
        }

        internal BufferedIndexAccessor(IAnalyzer analyzer, IFormatter formatter)
        {
            _hasChanged = false;
            _analyzer = analyzer;
            _formatter = formatter;
            _allKeys = new List<string>();
        }

        /// <summary>
        /// Starts an empty index on dir and marks it changed, so the next Flush writes a fields
        /// file even if nothing is added.
        /// </summary>
        public void New(IDirectory dir)
        {
            lock (this)
            {
                _directory = dir;
                _indexs = new Dictionary<string, IDictionary<string, List<IndexDocInfo>>>();
                _fields = new List<string>();
                _hasChanged = true;
            }
        }

        /// <summary>
        /// Reads only the field names here; each field's postings load on first use through
        /// GetIndexCache or FindIndexCache.
        /// </summary>
        public void Open(IDirectory dir)
        {
            lock (this)
            {
                _directory = dir;
                _indexs = new Dictionary<string, IDictionary<string, List<IndexDocInfo>>>();
                _fields = LoadIndexFields();
            }
        }

        /// <summary>
        /// Indexes every field flagged Index. Each analysed token is recorded with its offset,
        /// length, token ordinal and the field's ordinal among all of the document's fields.
        /// Example: if the second field is an analysed "a b a", keyword a gets one entry with two
        /// positions, token ordinals 0 and 2, both with field ordinal 1.
        /// </summary>
        public void Add(Document doc)
        {
            lock (this)
            {
                _allKeys.Clear();
                // Counts every field, indexed or not, so the field ordinal stored in positions
                // matches the field's place in doc.Fields.
                int fieldindex = 0;
                foreach (Field field in doc.Fields)
                {
                    if ((field.Attribute & FieldAttributes.Index) == FieldAttributes.Index)
                    {
                        var currentCache = GetIndexCache(field.Name);

                        if ((field.Attribute & FieldAttributes.Analyse) == FieldAttributes.Analyse)
                        {
                            using (ITokenStream ts = _analyzer.GetTokenStream(field))
                            {
                                int positionIndex = 0;
                                while (ts != null && ts.Next())
                                {
                                    if (currentCache.ContainsKey(ts.Current.Keyword))
                                    {
										List<IndexDocInfo> idiList = currentCache[ts.Current.Keyword];

                                        // Doc lists grow in the order documents are added. So if
                                        // this document already produced the keyword, its entry is
                                        // the last one, and a further occurrence appends a
                                        // position instead of a second entry. An empty list,
                                        // which AppendData can store, gets a fresh entry.
                                        IndexDocInfo idi = idiList.Count > 0 ? idiList[idiList.Count - 1] : null;

                                        if (idi == null || idi.DocId != doc.Id)
                                        {
                                            idi = new IndexDocInfo(doc.Id, doc.Boost);
                                            idiList.Add(idi);
                                        }
                                        idi.Positions.Add(new Position(ts.Current.Start, ts.Current.Length, positionIndex, fieldindex));
                                    }
                                    else
                                    {
                                        // First sighting of the keyword in this field: start its
                                        // list with this document and report the keyword through
                                        // AllKeys.
                                        IndexDocInfo idi = new IndexDocInfo(doc.Id, doc.Boost);
                                        idi.Positions.Add(new Position(ts.Current.Start, ts.Current.Length, positionIndex, fieldindex));

										currentCache.Add(ts.Current.Keyword, new List<IndexDocInfo>() { idi });

                                        _allKeys.Add(ts.Current.Keyword);
                                    }
                                    positionIndex++;
                                }
                            }
                        }
                        else
                        {                            
                            // Non-analysed fields index their whole value as a single keyword at
                            // offset 0, so two documents match only on equal values.
                            string keyword = field.Value.ToString();
                            if (currentCache.ContainsKey(keyword))
                            {
                                var idiList = currentCache[keyword];

                                // Same last-entry rule as for analysed tokens, so repeats of this
                                // value in same-named fields add positions to one entry.
                                IndexDocInfo idi = idiList.Count > 0 ? idiList[idiList.Count - 1] : null;

                                if (idi == null || idi.DocId != doc.Id)
                                {
                                    idi = new IndexDocInfo(doc.Id, doc.Boost);
                                    idiList.Add(idi);
                                }
                                idi.Positions.Add(new Position(0, keyword.Length, fieldindex));
                            }
                            else 
                            {
                                IndexDocInfo idi = new IndexDocInfo(doc.Id, doc.Boost);
                                idi.Positions.Add(new Position(0, keyword.Length, fieldindex));

								currentCache.Add(keyword, new List<IndexDocInfo>() { idi });

								_allKeys.Add(keyword);
                            }
                        }

                    }
                    fieldindex++;
                }
                _hasChanged = true;                
            }
        }

        /// <summary>
        /// Adds only keywords that the document's analysed fields produce and that the field cache
        /// lacks. Keywords already present get no entry for this document, and fields without
        /// Analyse are skipped.
        /// </summary>
        public void UpdateIndexedDoc(Document doc)
        {
            lock (this)
            {
                _allKeys.Clear();
                int fieldindex = 0;
                foreach (Field field in doc.Fields)
                {
                    if ((field.Attribute & FieldAttributes.Index) == FieldAttributes.Index)
                    {
						var currentCache = GetIndexCache(field.Name);
                        if ((field.Attribute & FieldAttributes.Analyse) == FieldAttributes.Analyse)
                        {

                            using (ITokenStream ts = _analyzer.GetTokenStream(field))
                            {
                                int positionIndex = 0;

								// New keywords gather here instead of going straight into
								// currentCache. Otherwise a keyword's second occurrence would be
								// found in currentCache and skipped, losing its position. Example:
								// tokens x y x, with x and y new, give x two positions with
								// ordinals 0 and 2.
								var newCache = new Dictionary<string, List<IndexDocInfo>>();

                                while (ts != null && ts.Next())
                                {
                                    if (!currentCache.ContainsKey(ts.Current.Keyword))
                                    {
                                        if (newCache.ContainsKey(ts.Current.Keyword))
                                        {
											var idiList = newCache[ts.Current.Keyword];

											// Lists in newCache are created with one entry and
											// only grow, so the last entry always exists.
											IndexDocInfo idi = idiList[idiList.Count - 1];

                                            if (idi == null || idi.DocId != doc.Id)
                                            {
                                                idi = new IndexDocInfo(doc.Id, doc.Boost);
                                                idiList.Add(idi);
                                            }
                                            idi.Positions.Add(new Position(ts.Current.Start, ts.Current.Length, positionIndex, fieldindex));
                                        }
                                        else
                                        {
                                            IndexDocInfo idi = new IndexDocInfo(doc.Id, doc.Boost);
											newCache.Add(ts.Current.Keyword, new List<IndexDocInfo>() { idi });
                                            idi.Positions.Add(new Position(ts.Current.Start, ts.Current.Length, positionIndex, fieldindex));
                                            _allKeys.Add(ts.Current.Keyword);
                                        }

                                    }
                                    positionIndex++;
                                }

								// These keys were absent from currentCache when checked, and
								// nothing has added to it since, so Add cannot meet a duplicate.
								foreach(var kvp in newCache)
                                {
                                    currentCache.Add(kvp.Key, kvp.Value);
                                }
                            }
                        }

                    }
                    fieldindex++;
                }
                _hasChanged = true;
            }
        }

        /// <summary>
        /// Re-analyses the document the way Add did and drops this document's entry from each
        /// keyword produced; keywords left with no entries are removed. A repeated token calls
        /// DeleteOneKeyword again, which then finds no entry for the document and removes nothing.
        /// </summary>
        public void Delete(Document doc)
        {
            lock (this)
            {
                foreach (Field field in doc.Fields)
                {
                    if ((field.Attribute & FieldAttributes.Index) == FieldAttributes.Index)
                    {
                        var currentCache = GetIndexCache(field.Name);
                        if ((field.Attribute & FieldAttributes.Analyse) == FieldAttributes.Analyse)
                        {
                            using (ITokenStream ts = _analyzer.GetTokenStream(field))
                            {
                                while (ts != null && ts.Next())
                                {
                                    DeleteOneKeyword(currentCache, ts.Current.Keyword, doc.Id);
                                    _hasChanged = true;
                                }
                            }
                        }
                        else
                        {
                            string keyword = field.Value.ToString();
                            DeleteOneKeyword(currentCache, keyword, doc.Id);                            
                            _hasChanged = true;
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Removes the keyword together with all its documents. GetIndexCache registers an unknown
        /// fieldname as a new field, and the index is marked changed even when the keyword was
        /// absent.
        /// </summary>
        public void Delete(string fieldname, string keyword)
        {
            lock (this)
            {
                var currentCache = GetIndexCache(fieldname);
                if (currentCache.ContainsKey(keyword))
                {
                    currentCache.Remove(keyword);
                }
                _hasChanged = true;
            }
        }

        /// <summary>
        /// Returns the stored list itself, in the order documents were added, or null when the
        /// field or keyword is unknown. Unlike the write paths, this never registers a field.
        /// </summary>
        public List<IndexDocInfo> SelectIndex(string fieldname, string keyword)
        {
            lock (this)
            {
                var cache = FindIndexCache(fieldname);
                if (cache != null)
                {
                    return cache.ContainsKey(keyword) ? cache[keyword] : null;
                }
                return null;
            }
        }

        /// <summary>
        /// Caps the result at length entries. With 10 entries and length 3 it returns a new list of
        /// the first three; otherwise it returns the stored list itself. A negative length makes
        /// GetRange throw.
        /// </summary>
        public List<IndexDocInfo> SelectIndex(string fieldname, string keyword, int length)
        {
            lock (this)
            {
                var currentCache = FindIndexCache(fieldname);
                if (currentCache != null)
                {
                    if (!currentCache.ContainsKey(keyword))
                    {
                        return null;
                    }
                    var docList = currentCache[keyword];
                    if (docList.Count > length)
                    {
                        return docList.GetRange(0, length);
                    }
                    return docList;
                }
                return null;
            }
        }

        /// <summary>
        /// Does nothing unless something changed. Only caches in memory are written, so fields
        /// never loaded keep their existing files. Each file is named from the field's position in
        /// _fields, which is why the name list is saved first.
        /// </summary>
        public void Flush()
        {
            lock (this)
            {
                if (_hasChanged)
                {
                    SaveIndexFiles(_fields);
                    foreach (var kvp in _indexs)
                    {
                        var fieldid = IndexOfFieldName(kvp.Key);
                        using (Stream stream = _directory.New(BufferedConstant.GetFileName(fieldid, FileExtension), true))
                        {
                            SaveIndexs(kvp.Value, stream);
                        }
                    }
                    _directory.Flush();
                    _hasChanged = false;
                }                
            }
        }

        /// <summary>
        /// Flushes pending changes before emptying the caches and the field list, so unsaved edits
        /// reach the directory first.
        /// </summary>
        public void Close()
        {
            lock (this)
            {
                Flush();
                _indexs.Clear();
                _fields.Clear();
            }
        }

        /// <summary>
        /// Prints each known field with its keyword count. FindIndexCache loads the field first, so
        /// the _indexs lookup that follows finds it.
        /// </summary>
        public void Analyse()
        {
            lock (this)
            {
                ConsoleHelper.WriteTitle("BufferedIndexAccessor Analyse");
                foreach (string fieldname in FieldNames)
                {
                    var cache = FindIndexCache(fieldname);
                    ConsoleHelper.WriteKeyValue("Field cache", String.Format("{0}:{1}", fieldname, _indexs[fieldname].Count));
                }
                ConsoleHelper.WriteLine();
            }
        }

        /// <summary>
        /// Enumerates the live cache, or returns null for an unknown field; the lock covers only
        /// fetching the enumerator, not the enumeration.
        /// </summary>
        public IEnumerator<KeyValuePair<string, List<IndexDocInfo>>> GetEnumerator(string fieldname)
        {
            lock (this)
            {
                var cache = FindIndexCache(fieldname);
                return cache == null ? null : cache.GetEnumerator();
            }
        }

        /// <summary>
        /// Number of distinct keywords in the field, or 0 when the field is unknown.
        /// </summary>
        internal int GetIndexCount(string fieldname)
        {
            lock (this)
            {
                var indexCache = FindIndexCache(fieldname);
                return indexCache == null ? 0 : indexCache.Count;
            }
        }

        /// <summary>
        /// Returns the cache's live key collection, or an empty array for an unknown field.
        /// </summary>
        public ICollection<string> GetKeys(string fieldname)
        {
            lock (this)
            {
                var indexCache = FindIndexCache(fieldname);
                return indexCache == null ? new string[0] : indexCache.Keys;
            }
        }

        /// <summary>
        /// For an existing keyword, the entries are appended after its current ones, with no
        /// merging of entries for the same document. For a new keyword, docList itself is stored,
        /// so later changes to the caller's list show in the index. GetIndexCache registers an
        /// unknown field.
        /// </summary>
        public void AppendData(string fieldname, string keyword, List<IndexDocInfo> docList)
        {
            lock (this)
            {                
                var currentCache = GetIndexCache(fieldname);
                if (currentCache.ContainsKey(keyword))
                {
                    currentCache[keyword].AddRange(docList);
                    
                }
                else
                {
                    currentCache.Add(keyword, docList);
                }
                _hasChanged = true;
            }
        }        

        #region Private methods
        /// <summary>
        /// Position in _fields, used as the field's file id; -1 when the name is unknown.
        /// </summary>
        private int IndexOfFieldName(string fieldname)
        {
            lock (this)
            {
                return _fields.IndexOf(fieldname);
            }
        }

        /// <summary>
        /// Writes each keyword as a record: the 4-byte keyword length from BitConverter, the UTF-8
        /// keyword bytes, the 4-byte length of the serialised document list, then those bytes.
        /// Example: keyword "ab" with a 20-byte list takes 4+2+4+20 = 30 bytes. Keywords that
        /// encode to no bytes are left out.
        /// </summary>
        private void SaveIndexs(IDictionary<string, List<IndexDocInfo>> index, Stream stream)
        {
            lock (this)
            {
                foreach (var kvp in index)
                {
                    var keywordBytes = Encoding.UTF8.GetBytes(kvp.Key);
					bool iskeywordbytesempty = keywordBytes.Length == 0;

                    if (!iskeywordbytesempty)
                    {
                        stream.Write(BitConverter.GetBytes(keywordBytes.Length), 0, 4);
                        stream.Write(keywordBytes, 0, keywordBytes.Length);

                        var docListBytes = ObjectConverter.DocListToBytes(kvp.Value, _formatter);
                        stream.Write(BitConverter.GetBytes(docListBytes.Length), 0, 4);
                        stream.Write(docListBytes, 0, docListBytes.Length);
                    }
                }
            }
        }

        /// <summary>
        /// Reads the records SaveIndexs wrote until a read returns no bytes. A keyword met twice
        /// keeps its first list. The stream is closed on return or on failure, so callers hand it
        /// over and must not reuse it.
        /// </summary>
        private IDictionary<string, List<IndexDocInfo>> LoadIndex(Stream stream)
        {
            lock (this)
            {
                try
                {
                    var index = new Dictionary<string, List<IndexDocInfo>>();
                    var lenbuf = new byte[4];

                    while (stream.Read(lenbuf, 0, 4) > 0)
                    {
                        var keywordBytesLen = BitConverter.ToInt32(lenbuf, 0);
                        var keywordBytes = new byte[keywordBytesLen];
                        stream.Read(keywordBytes, 0, keywordBytes.Length);
                        var keyword = Encoding.UTF8.GetString(keywordBytes);

                        stream.Read(lenbuf, 0, 4);
                        var docSetBytesLen = BitConverter.ToInt32(lenbuf, 0);
                        var docSetBytes = new byte[docSetBytesLen];
                        stream.Read(docSetBytes, 0, docSetBytes.Length);
                        var idiList = ObjectConverter.BytesToDocList(docSetBytes, _formatter);

                        if (!index.ContainsKey(keyword))
                        {
                            index.Add(keyword, idiList);
                        }
                    }
                    return index;
                }
                finally
                {
                    stream.Close();
                }
            }
        }

        /// <summary>
        /// Returns the field's cache, loading it from its file if the name is known. Otherwise it
        /// appends the name to _fields and starts an empty cache. Every write path therefore
        /// registers new fields, and a new name's list position becomes its file id.
        /// </summary>
        private IDictionary<string, List<IndexDocInfo>> GetIndexCache(string fieldname)
        {
            lock (this)
            {
                if (_indexs.ContainsKey(fieldname))
                {
                    return _indexs[fieldname];
                }
                var fieldid = IndexOfFieldName(fieldname);
                if (fieldid >= 0)
                {
                    Stream stream = _directory.Open(BufferedConstant.GetFileName(fieldid, FileExtension));
                    var index = LoadIndex(stream);
                    _indexs.Add(fieldname, index);
                    return index;
                } 
                var dict = new Dictionary<string, List<IndexDocInfo>>();
                _fields.Add(fieldname);
                _indexs.Add(fieldname, dict);
                return dict;
            }
        }

        /// <summary>
        /// Same lookup and lazy load as GetIndexCache, but it returns null for an unknown field
        /// instead of registering it; the read paths use this.
        /// </summary>
        private IDictionary<string, List<IndexDocInfo>> FindIndexCache(string fieldname)
        {
            lock (this)
            {
                if (_indexs.ContainsKey(fieldname))
                {
                    return _indexs[fieldname];
                }
                var fieldid = IndexOfFieldName(fieldname);
                if (fieldid >= 0)
                {
                  Stream stream = _directory.Open(BufferedConstant.GetFileName(fieldid, FileExtension));
                  var cache = LoadIndex(stream);
                  _indexs[fieldname] = cache;
                  return cache;
                }
                return null;
            }
        }

        /// <summary>
        /// Reads one field name per line, and the list order gives each name's file id. Peek
        /// returns -1 at the end of the stream, which ends the loop.
        /// </summary>
        private List<string> LoadIndexFields()
        {
            lock (this)
            {
                var fields = new List<string>();
                using (Stream stream = _directory.Open(IndexFieldFileName))
                {
                    using (var sr = new StreamReader(stream, Encoding.UTF8))
                    {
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
        /// Writes the names in list order, so ids derived from position survive a reload.
        /// </summary>
        private void SaveIndexFiles(IList<string> fields)
        {
            lock (this)
            {
                using (Stream stream = _directory.New(IndexFieldFileName, true))
                {
                    using (var sw = new StreamWriter(stream, Encoding.UTF8))
                    {
                        foreach (string f in fields)
                        {
                            sw.WriteLine(f);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes the first entry for docId, and removes the keyword too once its list is empty.
        /// The index is marked changed whenever the keyword exists, even if docId had no entry.
        /// </summary>
        private void DeleteOneKeyword(IDictionary<string, List<IndexDocInfo>> index, string keyword, int docId)
        {
            lock (this)
            {
                if (index.ContainsKey(keyword))
                {
                    var docList = index[keyword];
                    var i = -1;
                    for (var j = 0; j < docList.Count; j++)
                    {
                        if (docList[j].DocId == docId)
                        {
                            i = j;
                            break;
                        }
                    }
                    if (i != -1)
                    {
                        docList.RemoveAt(i);
                        if (docList.Count == 0)
                        {
                            index.Remove(keyword);
                        }
                    }
                    _hasChanged = true;
                }
            }
        }


        #endregion
    }
}
