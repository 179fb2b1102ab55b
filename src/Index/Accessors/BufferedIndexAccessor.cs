/*
 * Keeps an inverted index in memory for each field, mapping each keyword to the list of documents
 * and positions where it occurs, and persists it to a directory. Field names are stored one per
 * line in a names file, and each field's postings go in a file named after that field's position
 * in the name list. A field's postings are read from disk only on first use and then cached in the
 * buffer. Add, Delete and AppendData change the buffer and set the modified flag, and nothing
 * reaches disk until Flush or Close. Every member takes the same lock, and the lock is reentrant,
 * so members can call each other while holding it.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Text;
using Zendarel.Analysis;
using Zendarel.Documents;
using Zendarel.Helpers;
using Zendarel.IO;
using System.IO;

namespace Zendarel.Index.Accessors
{
  internal class BufferedIndexAccessor : IBufferedIndexAccessor
  {
    private const string _fieldIndexFileName = "fields.bufidx";
    private const string _section = "bufidx";
    /// <summary>
    /// Field name to keyword to postings; holds only the fields loaded or created since New or
    /// Open.
    /// </summary>
    private IDictionary<string, IDictionary<string, List<IndexDocInfo>>> _indexBuffer;
    /// <summary>
    /// The order matters: a field's position in this list is the number in its data file name, so
    /// entries must never be reordered or removed between saves.
    /// </summary>
    private List<string> _fieldNames;
    private IFormatter _formatter;
    private IDirectory _indexDir;
    private IAnalyzer _analyzer;
    /// <summary>
    /// Lets Flush skip all disk writes when nothing has changed since the last save.
    /// </summary>
    private bool _indexModified;
    /// <summary>
    /// Cleared at the start of Add and UpdateIndexedDoc, then filled with the keywords that call
    /// newly created, so it reflects only the most recent call.
    /// </summary>
    private List<string> _allKeys;
    private IIndexAccessor _ownerIndexAccessor;

    public IIndexAccessor OwnerIndexAccessor
    {
      [MethodImpl(MethodImplOptions.NoInlining)] get
      {
        return this._ownerIndexAccessor;
      }
      [MethodImpl(MethodImplOptions.NoInlining)] set
      {
        this._ownerIndexAccessor = value;
      }
    }

    public IDirectory Directory
    {
      [MethodImpl(MethodImplOptions.NoInlining)] get
      {
        lock (this)
          return this._indexDir;
      }
    }

    public List<string> FieldNames
    {
      [MethodImpl(MethodImplOptions.NoInlining)] get
      {
        lock (this)
          return this._fieldNames;
      }
    }

    public List<string> AllKeys
    {
      [MethodImpl(MethodImplOptions.NoInlining)] get
      {
        lock (this)
          return this._allKeys;
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal BufferedIndexAccessor(IAnalyzer analyzer, IFormatter formatter)
    {
      this._indexModified = false;
      this._analyzer = analyzer;
      this._formatter = formatter;
      this._allKeys = new List<string>();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void New(IDirectory dir)
    {
      lock (this)
      {
        this._indexDir = dir;
        this._indexBuffer = new Dictionary<string, IDictionary<string, List<IndexDocInfo>>>();
        this._fieldNames = new List<string>();
        this._indexModified = true;
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Open(IDirectory dir)
    {
      lock (this)
      {
        this._indexDir = dir;
        this._indexBuffer = new Dictionary<string, IDictionary<string, List<IndexDocInfo>>>();
        this._fieldNames = this.LoadFieldNames();
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Add(Document doc)
    {
      lock (this)
      {
        this._allKeys.Clear();
        // Counts every field of the document, indexed or not, so each Position records the field's
        // ordinal. For example, with fields [Id (not indexed), Title], the Title positions get 1.
        int docIndex = 0;
        foreach (Field field in doc.Fields)
        {
          if ((field.Attribute & FieldAttributes.Index) == FieldAttributes.Index)
          {
            // LoadIndex creates and registers the field when it is new, so adding a document can
            // grow the field list.
            IDictionary<string, List<IndexDocInfo>> fieldIndex = this.LoadIndex(field.Name);
            if ((field.Attribute & FieldAttributes.Analyse) == FieldAttributes.Analyse)
            {
              ITokenStream tokenStream = this._analyzer.GetTokenStream(field);
              try
              {
                if (tokenStream == null)
                  continue;
                // Token ordinal within this field, counted for every token, so the positions of
                // repeated keywords keep their place in the token sequence.
                int index = 0;
                while (tokenStream.Next())
                {
                  if (fieldIndex.ContainsKey(tokenStream.Current.Keyword))
                  {
                    List<IndexDocInfo> list = fieldIndex[tokenStream.Current.Keyword];
                    // Entries for one document are appended together during a single Add. If the
                    // last entry already has this DocId, the keyword occurred earlier in the same
                    // document, so its positions go on that entry. For example, "red car red"
                    // gives "red" one entry with token indexes 0 and 2. An empty list, which
                    // AppendData can store, gets a fresh entry for this document.
                    IndexDocInfo indexDocInfo = list.Count > 0 ? list[list.Count - 1] : null;
                    if (indexDocInfo == null || indexDocInfo.DocId != doc.Id)
                    {
                      indexDocInfo = new IndexDocInfo(doc.Id, doc.Boost);
                      list.Add(indexDocInfo);
                    }
                    indexDocInfo.Positions.Add(new Position(tokenStream.Current.Start, tokenStream.Current.Length, index, docIndex));
                  }
                  else
                  {
                    IndexDocInfo indexDocInfo = new IndexDocInfo(doc.Id, doc.Boost);
                    indexDocInfo.Positions.Add(new Position(tokenStream.Current.Start, tokenStream.Current.Length, index, docIndex));
                    List<IndexDocInfo> list = new List<IndexDocInfo>();
                    list.Add(indexDocInfo);
                    fieldIndex.Add(tokenStream.Current.Keyword, list);
                    // Only keywords first seen in this call are recorded, not keywords already in
                    // the index.
                    this._allKeys.Add(tokenStream.Current.Keyword);
                  }
                  ++index;
                }
              }
              finally
              {
                if (tokenStream != null)
                  tokenStream.Dispose();
              }
            }
            else
            {
              // A field that is not analysed is indexed as one keyword, its whole value, with a
              // single position covering the full text from offset 0.
              string key = field.Value.ToString();
              if (fieldIndex.ContainsKey(key))
              {
                List<IndexDocInfo> list = fieldIndex[key];
                // Same grouping as the analysed branch: a repeated value in another field of the
                // same document adds a position to that document's existing entry.
                IndexDocInfo indexDocInfo = list.Count > 0 ? list[list.Count - 1] : null;
                if (indexDocInfo == null || indexDocInfo.DocId != doc.Id)
                {
                  indexDocInfo = new IndexDocInfo(doc.Id, doc.Boost);
                  list.Add(indexDocInfo);
                }
                indexDocInfo.Positions.Add(new Position(0, key.Length, docIndex));
              }
              else
              {
                IndexDocInfo indexDocInfo = new IndexDocInfo(doc.Id, doc.Boost);
                indexDocInfo.Positions.Add(new Position(0, key.Length, docIndex));
                List<IndexDocInfo> list = new List<IndexDocInfo>();
                list.Add(indexDocInfo);
                fieldIndex.Add(key, list);
                this._allKeys.Add(key);
              }
            }
          }
          ++docIndex;
        }
        this._indexModified = true;
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateIndexedDoc(Document doc)
    {
      lock (this)
      {
        this._allKeys.Clear();
        int docIndex = 0;
        foreach (Field field in doc.Fields)
        {
          if ((field.Attribute & FieldAttributes.Index) == FieldAttributes.Index)
          {
            IDictionary<string, List<IndexDocInfo>> fieldIndex = this.LoadIndex(field.Name);
            if ((field.Attribute & FieldAttributes.Analyse) == FieldAttributes.Analyse)
            {
              ITokenStream tokenStream = this._analyzer.GetTokenStream(field);
              try
              {
                int index = 0;
                // New keywords are collected here first and merged after the token loop. Tokens
                // therefore check the index as it stood before this field, and repeats of a new
                // keyword are grouped in this staging map.
                IDictionary<string, List<IndexDocInfo>> newEntries = new Dictionary<string, List<IndexDocInfo>>();
                while (tokenStream != null && tokenStream.Next())
                {
                  if (!fieldIndex.ContainsKey(tokenStream.Current.Keyword))
                  {
                    if (newEntries.ContainsKey(tokenStream.Current.Keyword))
                    {
                      List<IndexDocInfo> list = newEntries[tokenStream.Current.Keyword];
                      IndexDocInfo indexDocInfo = list[list.Count - 1];
                      if (indexDocInfo == null || indexDocInfo.DocId != doc.Id)
                      {
                        indexDocInfo = new IndexDocInfo(doc.Id, doc.Boost);
                        list.Add(indexDocInfo);
                      }
                      indexDocInfo.Positions.Add(new Position(tokenStream.Current.Start, tokenStream.Current.Length, index, docIndex));
                    }
                    else
                    {
                      IndexDocInfo indexDocInfo = new IndexDocInfo(doc.Id, doc.Boost);
                      indexDocInfo.Positions.Add(new Position(tokenStream.Current.Start, tokenStream.Current.Length, index, docIndex));
                      List<IndexDocInfo> list = new List<IndexDocInfo>();
                      list.Add(indexDocInfo);
                      newEntries.Add(tokenStream.Current.Keyword, list);
                      this._allKeys.Add(tokenStream.Current.Keyword);
                    }
                  }
                  ++index;
                }
                // Adding to fieldIndex cannot clash, because only keywords that were absent from
                // fieldIndex went into newEntries.
                foreach (KeyValuePair<string, List<IndexDocInfo>> keyValuePair in (IEnumerable<KeyValuePair<string, List<IndexDocInfo>>>) newEntries)
                  fieldIndex.Add(keyValuePair.Key, keyValuePair.Value);
              }
              finally
              {
                if (tokenStream != null)
                  tokenStream.Dispose();
              }
            }
          }
          ++docIndex;
        }
        this._indexModified = true;
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Delete(Document doc)
    {
      lock (this)
      {
        foreach (Field field in doc.Fields)
        {
          if ((field.Attribute & FieldAttributes.Index) == FieldAttributes.Index)
          {
            IDictionary<string, List<IndexDocInfo>> index = this.LoadIndex(field.Name);
            if ((field.Attribute & FieldAttributes.Analyse) == FieldAttributes.Analyse)
            {
              ITokenStream tokenStream = this._analyzer.GetTokenStream(field);
              try
              {
                while (tokenStream != null && tokenStream.Next())
                {
                  this.DeleteDoc(index, tokenStream.Current.Keyword, doc.Id);
                  this._indexModified = true;
                }
              }
              finally
              {
                if (tokenStream != null)
                  tokenStream.Dispose();
              }
            }
            else
            {
              string keyword = field.Value.ToString();
              this.DeleteDoc(index, keyword, doc.Id);
              this._indexModified = true;
            }
          }
        }
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Delete(string fieldname, string keyword)
    {
      lock (this)
      {
        IDictionary<string, List<IndexDocInfo>> dictionary = this.LoadIndex(fieldname);
        if (dictionary.ContainsKey(keyword))
          dictionary.Remove(keyword);
        this._indexModified = true;
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public List<IndexDocInfo> SelectIndex(string fieldname, string keyword)
    {
      lock (this)
      {
        IDictionary<string, List<IndexDocInfo>> dictionary = this.GetIndex(fieldname);
        if (dictionary != null)
          return dictionary.ContainsKey(keyword) ? dictionary[keyword] : null;
        return null;
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public List<IndexDocInfo> SelectIndex(string fieldname, string keyword, int length)
    {
      lock (this)
      {
        IDictionary<string, List<IndexDocInfo>> dictionary = this.GetIndex(fieldname);
        if (dictionary != null)
        {
          if (!dictionary.ContainsKey(keyword))
            return null;
          List<IndexDocInfo> source = dictionary[keyword];
          // Caps the result at the first length entries, in list order. A longer list yields a new
          // list from GetRange, and a shorter one is the stored list itself. For example, with 5
          // entries and length 3 the caller gets a copy of entries 0 to 2.
          return source.Count > length ? source.GetRange(0, length) : source;
        }
        return null;
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Flush()
    {
      lock (this)
      {
        if (!this._indexModified)
          return;
        this.SaveFieldNames(this._fieldNames);
        foreach (KeyValuePair<string, IDictionary<string, List<IndexDocInfo>>> keyValuePair in (IEnumerable<KeyValuePair<string, IDictionary<string, List<IndexDocInfo>>>>) this._indexBuffer)
        {
          // The file number comes from the field's position in _fieldNames, so "body" at position
          // 1 is written to "1.bufidx".
          int fieldPart = this.GetFieldPart(keyValuePair.Key);
          Stream stream = this._indexDir.New(string.Format("{0}.{1}", fieldPart, "bufidx"), true);
          try
          {
            this.WriteToStream(keyValuePair.Value, stream);
          }
          finally
          {
            if (stream != null)
              stream.Dispose();
          }
        }
        // Flushes the directory only after every field stream has been disposed, so everything
        // written so far is included.
        this._indexDir.Flush();
        this._indexModified = false;
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Close()
    {
      lock (this)
      {
        // Flush runs inside this lock and takes it again, which works because Monitor locks are
        // reentrant. Afterward the field list is empty, so Open or New must run before further
        // use.
        this.Flush();
        this._indexBuffer.Clear();
        this._fieldNames.Clear();
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Analyse()
    {
      lock (this)
      {
        ConsoleHelper.WriteTitle("IndexAnalyse");
        foreach (string fieldName in this.FieldNames)
        {
          // Loads the field into _indexBuffer so the lookup on the next line finds it.
          this.GetIndex(fieldName);
          ConsoleHelper.WriteKeyValue("This field keyword count", string.Format("{0}:{1}", fieldName, this._indexBuffer[fieldName].Count));
        }
        ConsoleHelper.WriteLine();
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public IEnumerator<KeyValuePair<string, List<IndexDocInfo>>> GetEnumerator(string fieldname)
    {
      lock (this)
      {
        IDictionary<string, List<IndexDocInfo>> dictionary = this.GetIndex(fieldname);
        // Enumerates the live dictionary, so the caller must not change this field's index until
        // enumeration is finished.
        return dictionary != null ? dictionary.GetEnumerator() : null;
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal int GetIndexCount(string fieldname)
    {
      lock (this)
      {
        IDictionary<string, List<IndexDocInfo>> dictionary = this.GetIndex(fieldname);
        return dictionary != null ? dictionary.Count : 0;
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public ICollection<string> GetKeys(string fieldname)
    {
      lock (this)
      {
        IDictionary<string, List<IndexDocInfo>> dictionary = this.GetIndex(fieldname);
        // Returns the live key collection for a known field, or an empty array so callers can
        // iterate without a null check.
        return dictionary != null ? dictionary.Keys : new string[0];
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void AppendData(string fieldname, string keyword, List<IndexDocInfo> docList)
    {
      lock (this)
      {
        IDictionary<string, List<IndexDocInfo>> dictionary = this.LoadIndex(fieldname);
        if (dictionary.ContainsKey(keyword))
          dictionary[keyword].AddRange(docList);
        else
          dictionary.Add(keyword, docList);
        this._indexModified = true;
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private int GetFieldPart(string field)
    {
      lock (this)
        return this._fieldNames.IndexOf(field);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void WriteToStream(IDictionary<string, List<IndexDocInfo>> index, Stream s)
    {
      lock (this)
      {
        foreach (KeyValuePair<string, List<IndexDocInfo>> keyValuePair in (IEnumerable<KeyValuePair<string, List<IndexDocInfo>>>) index)
        {
          byte[] bytes = Encoding.UTF8.GetBytes(keyValuePair.Key);
          // Keys that encode to zero bytes are not written, so they do not survive a Flush and
          // reload.
          if (bytes.Length != 0)
          {
            s.Write(BitConverter.GetBytes(bytes.Length), 0, 4);
            s.Write(bytes, 0, bytes.Length);
            byte[] buffer = ObjectConverter.DocListToBytes(keyValuePair.Value, this._formatter);
            s.Write(BitConverter.GetBytes(buffer.Length), 0, 4);
            s.Write(buffer, 0, buffer.Length);
          }
        }
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private IDictionary<string, List<IndexDocInfo>> ReadFromStream(Stream s)
    {
      lock (this)
      {
        try
        {
          IDictionary<string, List<IndexDocInfo>> dictionary = new Dictionary<string, List<IndexDocInfo>>();
          byte[] lengthBuffer = new byte[4];
          while (s.Read(lengthBuffer, 0, 4) > 0)
          {
            int keyLength = BitConverter.ToInt32(lengthBuffer, 0);
            byte[] keyBuffer = new byte[keyLength];
            s.Read(keyBuffer, 0, keyBuffer.Length);
            string key = Encoding.UTF8.GetString(keyBuffer);
            s.Read(lengthBuffer, 0, 4);
            int dataLength = BitConverter.ToInt32(lengthBuffer, 0);
            byte[] dataBuffer = new byte[dataLength];
            s.Read(dataBuffer, 0, dataBuffer.Length);
            List<IndexDocInfo> value = ObjectConverter.BytesToDocList(dataBuffer, this._formatter);
            // When a key appears more than once, the first record wins.
            if (!dictionary.ContainsKey(key))
              dictionary.Add(key, value);
          }
          return dictionary;
        }
        finally
        {
          // Closes the stream on success and on failure, so callers hand over ownership of it.
          s.Close();
        }
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private IDictionary<string, List<IndexDocInfo>> LoadIndex(string fieldname)
    {
      lock (this)
      {
        if (this._indexBuffer.ContainsKey(fieldname))
          return this._indexBuffer[fieldname];
        int fieldPart = this.GetFieldPart(fieldname);
        if (fieldPart >= 0)
        {
          Stream s = this._indexDir.Open(string.Format("{0}.{1}", fieldPart, "bufidx"));
          IDictionary<string, List<IndexDocInfo>> fromStream = this.ReadFromStream(s);
          this._indexBuffer.Add(fieldname, fromStream);
          return fromStream;
        }
        IDictionary<string, List<IndexDocInfo>> dictionary = new Dictionary<string, List<IndexDocInfo>>();
        this._fieldNames.Add(fieldname);
        this._indexBuffer.Add(fieldname, dictionary);
        return dictionary;
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private IDictionary<string, List<IndexDocInfo>> GetIndex(string fieldname)
    {
      lock (this)
      {
        if (this._indexBuffer.ContainsKey(fieldname))
          return this._indexBuffer[fieldname];
        int fieldPart = this.GetFieldPart(fieldname);
        if (fieldPart < 0)
          return null;
        Stream s = this._indexDir.Open(string.Format("{0}.{1}", fieldPart, "bufidx"));
        IDictionary<string, List<IndexDocInfo>> fromStream = this.ReadFromStream(s);
        this._indexBuffer.Add(fieldname, fromStream);
        return fromStream;
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private List<string> LoadFieldNames()
    {
      lock (this)
      {
        List<string> list = new List<string>();
        Stream stream = this._indexDir.Open("fields.bufidx");
        try
        {
          StreamReader streamReader = new StreamReader(stream, Encoding.UTF8);
          try
          {
            // Reads one field name per line until Peek reports no more characters. The line order
            // sets each field's file number.
            while (streamReader.Peek() > 0)
              list.Add(streamReader.ReadLine());
          }
          finally
          {
            if (streamReader != null)
              streamReader.Dispose();
          }
        }
        finally
        {
          if (stream != null)
            stream.Dispose();
        }
        return list;
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void SaveFieldNames(IList<string> fields)
    {
      lock (this)
      {
        // Replaces the names file completely. Line order must match _fieldNames so file numbers
        // stay consistent with the data files written next.
        Stream stream = this._indexDir.New("fields.bufidx", true);
        try
        {
          StreamWriter streamWriter = new StreamWriter(stream, Encoding.UTF8);
          try
          {
            foreach (string field in fields)
              streamWriter.WriteLine(field);
          }
          finally
          {
            if (streamWriter != null)
              streamWriter.Dispose();
          }
        }
        finally
        {
          if (stream != null)
            stream.Dispose();
        }
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void DeleteDoc(IDictionary<string, List<IndexDocInfo>> index, string keyword, int docId)
    {
      lock (this)
      {
        if (!index.ContainsKey(keyword))
          return;
        List<IndexDocInfo> list = index[keyword];
        int foundIndex = -1;
        for (int i = 0; i < list.Count; ++i)
        {
          if (list[i].DocId == docId)
          {
            foundIndex = i;
            break;
          }
        }
        if (foundIndex != -1)
        {
          list.RemoveAt(foundIndex);
          if (list.Count == 0)
            index.Remove(keyword);
        }
        // Sets the modified flag even when nothing was found, so the next Flush rewrites the files
        // anyway.
        this._indexModified = true;
      }
    }
  }
}
