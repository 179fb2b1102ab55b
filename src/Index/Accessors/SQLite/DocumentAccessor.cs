/*
 * Keeps documents in an SQLite-backed list file and their id counters (Seed, MinDocId, MaxDocId)
 * in a separate SQLite key/value store, both inside the directory passed to New or Open. One of
 * those two must run before any other member, because they create the helper and the list. Add
 * assigns ids from the stored seed up to the maximum, while AppendData stores documents that
 * already carry ids. Lookups and Delete binary-search the list by document id. Every public member
 * locks on the instance, and changes set a dirty flag that Flush clears after flushing the list
 * and directory.
 */
using System;
using System.Collections.Generic;
using Zendarel.IO;
using Zendarel.Documents;
using System.Runtime.Serialization;
using System.Runtime.CompilerServices;
using Zendarel.Helpers;
using Zendarel.Exceptions;
using Zendarel.Collections;
using Zendarel.Collections.SQLite;

namespace Zendarel.Index.Accessors.SQLite
{
    /// <summary>
    /// SQLite implementation for <code>IDocumentAccessor</code>
    /// </summary>
    internal class DocumentAccessor : IDocumentAccessor, IComparable
    {
        #region Privates

        /// <summary>
        /// File names inside the accessor's directory: the serialized document list, and the
        /// key/value store that holds Seed, MinDocId and MaxDocId.
        /// </summary>
        private const string DIR_DOCS = "documents.doclst";
        private const string DIR_SEED = "seed.doclst";

        private SQLiteHelper m_SQLite_Helper = null;
        private SQLiteList m_SQLiteList = null;
        private IFormatter m_Formatter;
        private IDirectory m_Directory = null;
        /// <summary>
        /// Set by New, Add, Delete and AppendData; Flush writes only while it is true. SetSeed does
        /// not set it, since the seed goes straight to the store.
        /// </summary>
        private bool m_IsDirty = false;

        /// <summary>
        /// Seed is for incrementing DocId.
        /// </summary>
        private int StoredSeed
        {
            // Every get and set is a round trip to the SQLite store as a string; no copy is kept
            // in memory, and the get throws if the stored text is not an integer.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return int.Parse(m_SQLite_Helper.Get("Seed")); }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { m_SQLite_Helper.Set("Seed", value.ToString()); }
        }

        /// <summary>
        /// Written only by New, and read back through the locked MinDocId property.
        /// </summary>
        public int m_MinDocId
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return int.Parse(m_SQLite_Helper.Get("MinDocId")); }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { m_SQLite_Helper.Set("MinDocId", value.ToString()); }
        }

        /// <summary>
        /// Exclusive upper bound for ids handed out by Add, which proceeds only while StoredSeed is
        /// below this value.
        /// </summary>
        public int m_MaxDocId
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return int.Parse(m_SQLite_Helper.Get("MaxDocId")); }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { m_SQLite_Helper.Set("MaxDocId", value.ToString()); }
        }
        #endregion

        #region Properties
        /// <summary>
        /// Retrieving the owner Index Accessor
        /// </summary>
        public IIndexAccessor OwnerIndexAccessor { get; set; }

        /// <summary>
        /// Retrieving the directory holding the database files.
        /// </summary>
        public IDirectory Directory
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // All members lock on the same instance. Monitor locks are re-entrant, so Close
                // calling Flush and the array SelectDoc calling the single-id SelectDoc do not
                // deadlock on the same thread.
                lock (this)
                {
                    return m_Directory;
                }
            }
        }

        /// <summary>
        /// Retrieving the database file count form m_SQLiteList.
        /// </summary>
        public int DocCount
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get 
            {
                lock (this)
                {
                    // Counts list entries, which include appended documents and exclude deleted
                    // ones.
                    return m_SQLiteList.Count;
                } 
            }
        }

        /// <summary>
        /// Retrieving the minimum document id.
        /// </summary>
        public int MinDocId
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                lock (this)
                {
                    return m_MinDocId;
                }
            }
        }

        /// <summary>
        /// Retrieving the maximum document id.
        /// </summary>
        public int MaxDocId
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                lock (this)
                {
                    return m_MaxDocId;
                }
            }
        }

        /// <summary>
        /// Retrieving the current seed.
        /// </summary>
        public int Seed
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                lock (this)
                {
                    // This is the id the next Add will assign.
                    return StoredSeed;
                }
            }
        }
        #endregion

        #region constructor
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal DocumentAccessor(IFormatter formatter)
        {
            // The helper and the list stay null until New or Open runs; any other member called
            // first dereferences null.
            m_SQLite_Helper = null;
            m_IsDirty = false;
            m_Formatter = formatter;
        }
        #endregion

        #region New, Open

        /// <summary>
        /// Create a new database in specified directory.
        /// </summary>
        /// <param name="dir">Target directory</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void New(IDirectory dir)
        {
            // The default range lets ids run from 0 up to int.MaxValue - 1.
            New(dir, 0, int.MaxValue);
        }

        /// <summary>
        /// Create a new database in specified directory.
        /// </summary>
        /// <param name="dir">Target directory</param>
        /// <param name="minDocId">Minimum of document id</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void New(IDirectory dir, int minDocId)
        {
            New(dir, minDocId, int.MaxValue);
        }

        /// <summary>
        /// Create a new database in specified directory.
        /// </summary>
        /// <param name="dir">Target directory</param>
        /// <param name="minDocId">Minimum of document id</param>
        /// <param name="maxDocId">Maximum of document id</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void New(IDirectory dir, int minDocId, int maxDocId)
        {
            lock (this)
            {
                m_Directory = dir;
                m_SQLite_Helper = new SQLiteHelper(
                    string.Format("Data Source={0};",
                    System.IO.Path.Combine(m_Directory.Path, DIR_SEED)));

                // The first Add receives minDocId. For example, New(dir, 100, 200) lets Add assign
                // 100 through 199.
                StoredSeed = minDocId;

                m_MinDocId = minDocId; // Minimum document ID will be stored and return
                m_MaxDocId = maxDocId; // Maximun document ID

                string path = System.IO.Path.Combine(
                    m_Directory.Path, DIR_DOCS);

                m_SQLiteList = SQLiteList.Create(path);

                m_SQLiteList.Formatter = m_Formatter;
                // If the list file already holds rows they are removed, so New always starts with
                // an empty list, while the store's three keys are overwritten with the new range.
                if (m_SQLiteList.Count > 0)
                {
                    m_SQLiteList.Clear();
                }

                // Marks the new state so the first Flush persists it.
                m_IsDirty = true;
            }
        }

        /// <summary>
        /// Open database file in specified directory.
        /// </summary>
        /// <param name="dir">Specified directory</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Open(IDirectory dir)
        {
            lock (this)
            {
                m_Directory = dir;

                // Open only attaches to the existing store and list; Seed, MinDocId and MaxDocId
                // are read from what is already saved, and nothing is written here.
                m_SQLite_Helper = new SQLiteHelper(
                    string.Format("Data Source={0};",
                    System.IO.Path.Combine(m_Directory.Path, DIR_SEED)));

                string path = System.IO.Path.Combine(
                    m_Directory.Path, DIR_DOCS);

                m_SQLiteList = SQLiteList.Open(path, true);
                m_SQLiteList.Formatter = m_Formatter;
            }
        }
        #endregion

        #region Add,Delete
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Add(Document doc)
        {
            lock (this)
            {
                // With a maximum of 200 and a seed of 199, the document gets 199 and the seed
                // becomes 200; the next Add then throws.
                if (StoredSeed < m_MaxDocId)
                {
                    // The postfix increment reads the stored seed, gives the old value to the
                    // document, then writes value + 1 back to the store, all before the document
                    // is added to the list.
                    doc.m_DocId = StoredSeed++;
                    m_SQLiteList.Add(doc);
                    m_IsDirty = true;
                }
                else
                {
                    throw new ArgumentOutOfRangeException(
                        "Maximum documents number in a collection is limited.");
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Delete(int docId)
        {
            // A document built from just the id is enough for the search, which compares by id.
            Delete(new Document(docId));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Delete(Document doc)
        {
            lock (this)
            {
                // A negative position means the id is absent, in which case nothing is removed and
                // no error is raised.
                int pos = BinarySearchHelper.Search(m_SQLiteList, doc);

                if (pos >= 0)
                {
                    m_SQLiteList.RemoveAt(pos);
                    m_IsDirty = true;
                }
            }
        }

        #endregion

        #region Select

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Document SelectDoc(int docId)
        {
            lock (this)
            {
                try
                {
                    // Probe document carrying only the id the binary search compares on.
                    Document doc = new Document();
                    doc.m_DocId = docId;
                    int pos = BinarySearchHelper.Search(m_SQLiteList, doc);

                    // Returns null when the id is absent, and also when the stored item is not a
                    // Document.
                    return (pos >= 0) ? m_SQLiteList[pos] as Document : null;
                }
                catch (Exception ERR)
                {
                    // Errors from the search or from reading the entry are published to the log,
                    // the exception event and the console, then swallowed, so callers get null
                    // just as for a missing id.
                    ExceptionManager.Publish(ERR, ExceptionPublishWays.WriteToLog | ExceptionPublishWays.FireExceptionThrown | ExceptionPublishWays.WriteToConsole);
                    return null;
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public List<Document> SelectDoc(int[] docIds)
        {
            lock (this)
            {
                // Ids that are not found are skipped, so the result can be shorter than docIds; it
                // keeps the input order, and repeated ids give repeated entries.
                List<Document> docs = new List<Document>();

                foreach (int docId in docIds)
                {
                    Document doc = SelectDoc(docId);
                    if (doc != null)
                    {
                        docs.Add(doc);
                    }
                }

                return docs;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Document SelectDoc(int docId, IFormatter formatter)
        {
            lock (this)
            {
                try
                {
                    Document doc = new Document();
                    doc.m_DocId = docId;
                    int pos = BinarySearchHelper.Search(m_SQLiteList, doc);

                    // Reads the entry with the caller's formatter instead of the one assigned to
                    // the list in New or Open.
                    return (pos >= 0) ? m_SQLiteList.Get(pos, formatter) as Document : null;
                }
                catch (Exception ERR)
                {
                    ExceptionManager.Publish(ERR, ExceptionPublishWays.WriteToLog | ExceptionPublishWays.FireExceptionThrown | ExceptionPublishWays.WriteToConsole);
                    return null;
                }
            }
        }
        #endregion

        #region Flush, Close
        /// <summary>
        /// Flushing all stored file reference.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Flush()
        {
            lock (this)
            {
                if (m_IsDirty)
                {
                    // The list is flushed before the directory, and only when something changed
                    // since the last Flush.
                    m_SQLiteList.Flush();
                    m_Directory.Flush();
                    m_IsDirty = false;
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Close()
        {
            lock (this)
            {
                // Persists pending changes before the list is closed.
                Flush();
                m_SQLiteList.Close();
            }
        }
        #endregion

        #region Analyse
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Analyse()
        {
            lock (this)
            {
                ConsoleHelper.WriteTitle("Document Accessor");
                ConsoleHelper.WriteKeyValue("Documents", DocCount);
                ConsoleHelper.WriteKeyValue("Seed", Seed);
                ConsoleHelper.WriteKeyValue("DocRange", string.Format("{0} - {1}",MinDocId, MaxDocId));
                ConsoleHelper.WriteLine();
            }
        }
        #endregion 

        #region Indexer
        public Document this[int index]
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                lock (this)
                {
                    // The index is a position in the list, not a document id.
                    return m_SQLiteList[index] as Document;
                }
            }
        }
        #endregion

        #region SetSeed
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetSeed(int seed)
        {
            lock (this)
            {
                // Written to the store immediately, with no range check against MinDocId or
                // MaxDocId; the next Add starts from this value.
                StoredSeed = seed;
            }
        }
        #endregion

        #region AppendData

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AppendData(Document doc)
        {
            // Important : append data will have DocId assigned, CANNOT use Add method

            lock (this)
            {
                // Only negative ids are rejected; the id is not compared with MinDocId, MaxDocId
                // or Seed.
                if (doc.Id < 0)
                {
                    throw new ArgumentException("Documnet must has a DocId.");
                }

                m_SQLiteList.Add(doc); // Seed will not be incremented
                m_IsDirty = true;
            }
        }
        #endregion

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int CompareTo(object obj)
        {
            lock (this)
            {
                // Orders accessors by their minimum id, so one created with New(dir, 1000) sorts
                // after one created with New(dir, 0). An obj that is not an IDocumentAccessor
                // makes the cast null and the call throws NullReferenceException.
                return this.MinDocId.CompareTo((obj as IDocumentAccessor).MinDocId);
            }
        }
    }

}
