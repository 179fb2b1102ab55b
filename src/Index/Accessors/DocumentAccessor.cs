/*
 * Manages one page of stored documents. A page is a BigList kept in a Documents subdirectory, plus
 * a seed file that holds three lines: the next id to assign, the lowest id and the id bound. New
 * or Open must run first, because they set the directory and the list that every other member
 * uses. Add numbers documents in increasing order, which keeps the list sorted by id. Delete and
 * SelectDoc rely on that order when they binary-search for a document. Flush writes the seed file
 * and the list only after a change, and most members lock on the instance.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml.Serialization;

using Zendarel.IO;
using Zendarel.Collections;
using Zendarel.Documents;
using Zendarel.Exceptions;
using Zendarel.Helpers;

namespace Zendarel.Index.Accessors
{
    internal class DocumentAccessor : IDocumentAccessor, IComparable
    {
        private const string cDocument_FileName = "documents.doclst";
        /// <summary>
        /// The seed file holds three lines in this order: the seed, minDocId and maxDocId. Flush
        /// and Open must keep that same order.
        /// </summary>
        private const string cSeed_FileName = "seed.doclst";

        /// <summary>
        /// The next DocId that Add will hand out; each successful Add increments it.
        /// </summary>
        private int m_Seed;
        private int minDocId;
        /// <summary>
        /// An exclusive upper bound, because Add accepts a document only while the seed is below
        /// it.
        /// </summary>
        private int maxDocId;
        private IBigList m_ListData;
        private IFormatter m_Formatter;
        private IDirectory m_Directory;
        /// <summary>
        /// New, Add, Delete and AppendData set this flag, and Flush clears it; while it is false,
        /// Flush writes nothing.
        /// </summary>
        private bool m_isModified = false;
        private IIndexAccessor m_ownerIndexAccessor;
        public IIndexAccessor OwnerIndexAccessor
        {
            get { return m_ownerIndexAccessor; }
            set { m_ownerIndexAccessor = value; }
        }

        internal DocumentAccessor(IFormatter formatter) { m_Formatter = formatter; }

        #region 属性
        /// <summary>
        /// 获取当前页的保存目录
        /// </summary>
        public IDirectory Directory
        {
            get { lock (this) { return m_Directory; } }
        }

        /// <summary>
        /// 获取记录条数
        /// </summary>
        public int DocCount
        {
            get { lock (this) { return this.m_ListData.Count; } }
        }

        /// <summary>
        /// 获取当前页起始DocId
        /// </summary>
        public int MinDocId
        {
            get { lock (this) { return this.minDocId; } }
        }

        /// <summary>
        /// 获取当前页最大DocId
        /// </summary>
        public int MaxDocId
        {
            get { lock (this) { return this.maxDocId; } }
        }

        public int Seed
        {
            get
            {
                lock (this) { return m_Seed; }
            }
        }
        #endregion

        #region 增删改查

        /// <summary>
        /// 创建索引页
        /// </summary>
        public void New(IDirectory dir)
        {
            // With int.MaxValue as the exclusive bound, the highest id Add can assign is
            // int.MaxValue - 1.
            New(dir, 0, int.MaxValue);
        }

        public void New(IDirectory dir, int minDocId)
        {
            New(dir, minDocId, int.MaxValue);
        }

        /// <summary>
        /// 创建索引页,添加文档(此时BigList处于open状态)
        /// </summary>
        public void New(IDirectory dir, int minDocId, int maxDocId)
        {
            lock (this)
            {
                m_Directory = dir;
                this.m_Seed = minDocId; //如果是新的，则从索引的最大标示号继续编号
                this.minDocId = minDocId;
                this.maxDocId = maxDocId;

                //Documents.doc
                IDirectory listDir = m_Directory.NewDirectory(@"Documents\");
                m_ListData = new BigList(listDir, m_Formatter);
                // Any entries the list already reports are cleared, so a new page always starts
                // empty.
                if (m_ListData.Count > 0)
                {
                    m_ListData.Clear();
                }

                // Marking the page as modified makes the first Flush write the seed file even when
                // no document has been added.
                m_isModified = true;
            }
        }

        /// <summary>
        /// 打开索引页
        /// </summary>
        public void Open(IDirectory dir)
        {
            lock (this)
            {
                m_Directory = dir;

                //Seed.doclst
                using (Stream stream1 = m_Directory.Open(cSeed_FileName))
                {
                    using (StreamReader reader = new StreamReader(stream1, Encoding.UTF8))
                    {
                        // On a string, Convert.ToInt32 returns 0 for a null, so a missing line
                        // reads as 0 instead of throwing.
                        this.m_Seed = Convert.ToInt32(reader.ReadLine());

                        this.minDocId = Convert.ToInt32(reader.ReadLine());

                        this.maxDocId = Convert.ToInt32(reader.ReadLine());
                    }
                }

                //Documents.doc
                IDirectory listDir = m_Directory.OpenDirectory(@"Documents\");
                m_ListData = new BigList(listDir, m_Formatter);
            }
        }

        /// <summary>
        /// 添加文档
        /// </summary>
        public void Add(Document doc)
        {
            lock (this)
            {
                // Example: with minDocId 100 and maxDocId 200, the first Add assigns 100 and moves
                // the seed to 101; after id 199 the seed is 200, and the next Add throws.
                if (m_Seed < maxDocId)
                {
                    // Ids increase with each Add, so new documents land in id order, which the
                    // binary search in Delete and SelectDoc depends on.
                    doc.m_DocId = m_Seed++;

                    m_ListData.Add(doc);
                    m_isModified = true;
                }
                else
                {
                    throw new ArgumentOutOfRangeException("当前BigList记录数已经超过范围");
                }
            }
        }

        /// <summary>
        /// 根据标示号删除文档
        /// </summary>
        public void Delete(int docId)
        {
            // Wraps the id in a Document so that it can serve as the search key for
            // Delete(Document).
            this.Delete(new Document(docId));
        }

        /// <summary>
        /// 通过文档对象删除
        /// </summary>
        public void Delete(Document doc)
        {
            lock (this)
            {
                // The position comes from a binary search over the list, which is ordered by id.
                int index = BinarySearchHelper.Search(m_ListData, doc);

                //内存删除
                m_ListData.RemoveAt(index);
                m_isModified = true;
            }
        }

        /// <summary>
        /// select(docId)
        /// </summary>
        public Document SelectDoc(int docId)
        {
            lock (this)
            {
                try
                {
                    Document doc = new Document();
                    doc.m_DocId = docId;
                    int index = BinarySearchHelper.Search(m_ListData, doc);
                    // A negative index means no match, and the method returns null. Because any
                    // exception is also published and turned into null, a caller cannot tell a
                    // missing document from a failure.
                    return index >= 0 ? m_ListData[index] as Document : null;
                }
                catch (Exception e)
                {
                    ExceptionManager.Publish(e);
                    return null;
                }
            }
        }

        public List<Document> SelectDoc(int[] docIds)
        {
            lock (this)
            {
                List<Document> docList = new List<Document>();
                foreach (int docId in docIds)
                {
                    // The lock is re-entrant, so this nested call on the same thread does not
                    // block. Ids with no match are skipped, so the result can be shorter than
                    // docIds, and it follows docIds' order.
                    Document doc = this.SelectDoc(docId);
                    if (doc != null)
                    {
                        docList.Add(doc);
                    }
                }

                return docList;
            }
        }

        /// <summary>
        /// 获取文档(覆盖IBigList的原始方法)
        /// </summary>
        public Document SelectDoc(int docId, IFormatter formatter)
        {
            lock (this)
            {
                try
                {
                    Document doc = new Document();
                    doc.m_DocId = docId;
                    int index = BinarySearchHelper.Search(m_ListData, doc);
                    // Uses the same lookup, but reads the entry with the given formatter instead
                    // of the one the list holds.
                    return index >= 0 ? m_ListData.Get(index, formatter) as Document : null;
                }
                catch (Exception e)
                {
                    ExceptionManager.Publish(e);
                    return null;
                }
            }
        }
        #endregion

        #region 其它领域方法
        /// <summary>
        /// 保存变更
        /// </summary>
        public void Flush()
        {
            lock (this)
            {
                if (m_isModified)
                {
                    //Seed.doc
                    using (Stream stream1 = m_Directory.New(cSeed_FileName, true))
                    {
                        using (StreamWriter writer = new StreamWriter(stream1, Encoding.UTF8))
                        {
                            //m_Seed
                            writer.WriteLine(m_Seed.ToString());

                            //minDocId
                            writer.WriteLine(this.minDocId.ToString());

                            //maxDocId
                            writer.WriteLine(this.maxDocId.ToString());
                        }
                    }

                    // The list and the directory are flushed after the seed file has been written,
                    // and only then is the flag cleared.
                    m_ListData.Flush();
                    m_Directory.Flush();
                    m_isModified = false;
                }
            }
        }

        /// <summary>
        /// 保存并关闭
        /// </summary>
        public void Close()
        {
            lock (this)
            {
                // Flushing first lets pending changes reach storage before the list is closed.
                this.Flush();
                m_ListData.Close();
            }
        }

        /// <summary>
        /// 输出统计信息
        /// </summary>
        public void Analyse()
        {
            lock (this)
            {
                ConsoleHelper.WriteTitle("文档统计");
                ConsoleHelper.WriteKeyValue("文档数", DocCount);
                ConsoleHelper.WriteKeyValue("Seed值", Seed);
                ConsoleHelper.WriteKeyValue("页码范围", string.Format("[{0}-{1}]", MinDocId, MaxDocId));
                ConsoleHelper.WriteLine();
            }
        }

        public Document this[int index]
        {
            get
            {
                lock (this)
                {
                    // Indexes by position in the list, not by DocId.
                    return m_ListData[index] as Document;
                }
            }
        }

        public void SetSeed(int seed)
        {
            lock (this)
            {
                m_Seed = seed;
            }
        }

        public void AppendData(Document doc)
        {
            lock (this)
            {
                // Accepts only a document whose Id is non-negative. Unlike Add, it keeps the
                // existing id and does not check the range or advance the seed.
                if (doc.Id < 0)
                {
                    throw new ArgumentException("文档还没有从索引里编号");
                }

                this.m_ListData.Add(doc);
                this.m_isModified = true;
            }
        }
        #endregion

        #region IComparable 成员

        public int CompareTo(object obj)
        {
            lock (this)
            {
                // Orders pages by MinDocId, so sorting puts pages in id-range order. If obj is not
                // an IDocumentAccessor, the as cast yields null and the call throws.
                return this.MinDocId.CompareTo((obj as IDocumentAccessor).MinDocId);
            }
        }

        #endregion
    }
}
