/*
 * Keeps a set of Document objects in a SQLiteList file inside a directory. The ID counters (seed,
 * minimum and maximum) are kept separately as string key/value entries in a SQLite database
 * reached through SQLiteHelper. New or Open must run first, because they create both the helper
 * and the list. Add hands out the next seed as the document's ID. Delete and the SelectDoc
 * overloads locate documents by binary search on a target that carries only the ID. Public members
 * lock on this instance, and m_DirtyFlag records list changes so that Flush writes only when
 * needed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;

using Zendarel.Documents;
using Zendarel.Exceptions;

using Zendarel.Collections;
using Zendarel.Collections.SQLite;
using Zendarel.Helpers;
using Zendarel.IO;

namespace Zendarel.Index.Accessors.SQLite {
    /// <summary>
    /// SQLite文档集访问器
    /// </summary>
    internal class DocumentAccessor : IDocumentAccessor, IComparable {

        /// <summary>
        /// 文档集数据文件的主名
        /// </summary>
        private const string mc_DocumentsDocListName = "documents.doclst";

        /// <summary>
        /// 辅助标识的文档ID的文件名
        /// </summary>
        private const string mc_SeedDocListName = "seed.doclst";

        /// <summary>
        /// SQLite辅助类
        /// </summary>
        private SQLiteHelper m_Helper = null;

        /// <summary>
        /// SQLite数据集
        /// </summary>
        private SQLiteList  m_Documents = null;

        /// <summary>
        /// 格式化特性
        /// </summary>
        private IFormatter m_Formatter = null;

        /// <summary>
        /// 所属的目录
        /// </summary>
        private IDirectory m_Directory = null;

        /// <summary>
        /// 记录是否刷新过
        /// </summary>
        private bool m_DirtyFlag = false;
        
        /// <summary>
        /// 下一个可分配的文档ID
        /// </summary>
        private int m_Seed {
            // Each read parses the stored string again and each write stores it at once. Every use
            // is a database round trip, and changes here do not depend on Flush.
            get { return int.Parse(m_Helper.Get(mc_SeedDocListName)); }
            set { m_Helper.Set(mc_SeedDocListName, value.ToString()); }
        }

        /// <summary>
        /// 获取或者设置最小文档ID
        /// </summary>
        public int m_MinDocId { 
            // Stored under the plain key "MinDocId" in the same key/value table as the seed.
            get { return int.Parse(m_Helper.Get("MinDocId"));  } 
            set { m_Helper.Set("MinDocId", value.ToString()); } 
        }

        /// <summary>
        /// 获取或者设置最大文档ID
        /// </summary>
        public int m_MaxDocId {
            // Stored under the key "MaxDocId". Add treats it as exclusive.
            get { return int.Parse(m_Helper.Get("MaxDocId")); }
            set { m_Helper.Set("MaxDocId", value.ToString()); } 
        }

        /// <summary>
        /// 索引访问器
        /// </summary>
        private IIndexAccessor m_OwnerIndexAccessor = null;

        /// <summary>
        /// 获取或者设置索引访问器
        /// </summary>
        public IIndexAccessor OwnerIndexAccessor {
            get { return m_OwnerIndexAccessor; }
            set { m_OwnerIndexAccessor = value; }
        }

        /// <summary>
        /// 文档集所属目录
        /// </summary>
        public IDirectory Directory {
            // Nested calls from other locked members still work, because C# lock is reentrant for
            // the same thread.
            get { lock (this) { return m_Directory; } }
        }

        /// <summary>
        /// 获取索引中的文档数目
        /// </summary>
        public int DocCount {
            get { lock (this) { return m_Documents.Count; } }
        }

        /// <summary>
        /// 文档集最小文档ID
        /// </summary>
        public int MinDocId {
            get { lock (this) { return m_MinDocId; } }
        }

        /// <summary>
        /// 文档集最大文档ID
        /// </summary>
        public int MaxDocId {
            get { lock (this) { return m_MaxDocId; } }
        }

        /// <summary>
        /// 文档种子号
        /// </summary>
        public int Seed {
            get { lock (this) { return m_Seed; } }
        }

        /// <summary>
        /// 文档集构造函数
        /// </summary>
        internal DocumentAccessor(IFormatter formatter) {
            m_Formatter = formatter;
        }

        /// <summary>
        /// 创建新的文档集数据
        /// </summary>
        /// <param name="dir">数据文件目录</param>
        public void New(IDirectory dir) {
            // Defaults to the ID range 0 to int.MaxValue.
            New(dir, 0, int.MaxValue);
        }

        /// <summary>
        /// 创建新的文档集数据
        /// </summary>
        /// <param name="dir">数据文件目录</param>
        /// <param name="minDocId">文档ID起始值</param>
        public void New(IDirectory dir, int minDocId) {
            New(dir, minDocId, int.MaxValue);
        }

        /// <summary>
        /// 创建新的文档集数据
        /// </summary>
        /// <param name="dir">数据文件目录</param>
        /// <param name="minDocId">文档ID起始值</param>
        /// <param name="maxDocId">文档ID最大值</param>
        public void New(IDirectory dir, int minDocId, int maxDocId) {
            lock(this) {
                m_Directory = dir;

                // The ID counters live in this database file, which is separate from the documents
                // list file built below.
                string sqliteFile = string.Format(@"Data Source={0}/{1}", m_Directory.Path, EnvironmentConfig.SQLiteDB);
                m_Helper = new SQLiteHelper(sqliteFile);

                // 设置文档ID
                m_Seed = minDocId;               
                // The seed starts at minDocId, so the first Add assigns minDocId as the ID.
                m_MinDocId = minDocId;
                m_MaxDocId = maxDocId;

                string filename = string.Format(@"{0}/{1}", m_Directory.Path, mc_DocumentsDocListName);
                m_Documents = SQLiteList.Create(filename);
                m_Documents.Formatter = m_Formatter;

                // If the list file already holds rows, they are removed so a new set always starts
                // empty.
                if (m_Documents.Count > 0) {
                    m_Documents.Clear();
                }

                // Marked dirty so the next Flush writes the new, empty list.
                m_DirtyFlag = true;
            }
        }

        /// <summary>
        /// 打开已经存在的文档集数据文件
        /// </summary>
        /// <param name="dir">数据文件目录</param>
        public void Open(IDirectory dir) {            
            lock(this) {
                m_Directory = dir;
                string sqliteFile = string.Format(@"Data Source={0}/{1}", m_Directory.Path, EnvironmentConfig.SQLiteDB);
                m_Helper = new SQLiteHelper(sqliteFile);
                string filename = string.Format(@"{0}/{1}", m_Directory.Path, mc_DocumentsDocListName);

                // Open does not reset the seed or the ID range. They are read from the existing
                // database when used.
                m_Documents = SQLiteList.Open(filename, true);
                m_Documents.Formatter = m_Formatter;
            }
        }
        
        /// <summary>
        /// 添加新的文档到文档集数据
        /// </summary>
        /// <param name="doc">新的文档</param>
        public void Add(Document doc) {
            lock(this) {
                
                // Example with min 0 and max 3: IDs 0, 1 and 2 are given out, and once the seed
                // reaches 3 this throws.
                if (m_Seed >= m_MaxDocId) {
                    throw new ArgumentOutOfRangeException("文档集已满无法新增文档！");
                }
                // The post-increment reads the stored seed, writes seed+1 back, and assigns the
                // old value. For example, a stored seed of 5 gives the document ID 5 and stores 6.
                doc.m_DocId = m_Seed++;
                m_Documents.Add(doc);
                m_DirtyFlag = true;
            }
        }

        /// <summary>
        /// 从文档集数据中删除文档
        /// </summary>
        /// <param name="docId">文档ID</param>
        public void Delete(int docId) {
            // A Document built from the ID alone acts as the search key.
            Delete(new Document(docId));
        }

        /// <summary>
        /// 从文档集数据中删除文档
        /// </summary>
        /// <param name="doc">待删除的文档</param>
        public void Delete(Document doc) {
            lock(this) {
                // The binary search depends on the list staying ordered by document ID, the order
                // Add produces with its increasing seed.
                int index = BinarySearchHelper.Search(m_Documents as IList, doc);
                m_Documents.RemoveAt(index);

                m_DirtyFlag = true;
            }
        }

        /// <summary>
        /// 选择文档
        /// </summary>
        /// <param name="docId">文档编号</param>
        /// <returns>选中的文档或者null</returns>
        public Document SelectDoc(int docId) {
            lock(this) {
                try {
                    Document target = new Document();
                    target.m_DocId = docId;

                    int index = BinarySearchHelper.Search(m_Documents as IList, target);

                    // A negative index means no match. Exceptions are published and also give
                    // null, so callers cannot tell a failure from a missing ID.
                    return index >= 0 ? m_Documents [index] as Document : null;
                } catch (Exception ex) {
                    ExceptionManager.Publish(ex, ExceptionPublishWays.Exception);
                    return null;
                }
            }
        }

        /// <summary>
        /// 选择文档
        /// </summary>
        /// <param name="docIds">文档ID数组</param>
        /// <returns>文档的列表</returns>
        public List<Document> SelectDoc(int[] docIds) {
            lock(this) {
                List<Document> ret = new List<Document>();

                // IDs that are not found are skipped, so the result can be shorter than docIds.
                // Found documents keep the input order.
                foreach(int id in docIds ) {
                    Document doc = SelectDoc(id);
                    if (doc != null) {
                        ret.Add(doc);
                    }
                }

                return ret;
            }
        }

        /// <summary>
        /// 用自定义序列化方式提取文档
        /// </summary>
        /// <param name="formatter">设置序列化方式</param>
        /// <returns>如果存在返回Document，否则返回null</returns>
        public Document SelectDoc(int docId, IFormatter formatter) {
            lock(this) {

                try {
                    Document target = new Document();
                    target.m_DocId = docId;

                    int index = BinarySearchHelper.Search(m_Documents as IList, target);
                    // The document at the found index is read with the given formatter instead of
                    // the list's own m_Formatter.
                    return index >= 0 ? m_Documents.Get(index, formatter) as Document : null;

                } catch (Exception ex) {
                    ExceptionManager.Publish(ex, ExceptionPublishWays.Exception);
                    return null;
                }
            }
        }

        /// <summary>
        /// 刷新数据到磁盘
        /// </summary>
        public void Flush() {
            lock(this) {
                // Only list changes set the flag. When it is set, both the list and the directory
                // are flushed.
                if (m_DirtyFlag) {
                    m_Documents.Flush();
                    m_Directory.Flush();

                    m_DirtyFlag = false;
                }
            }
        }

        /// <summary>
        /// 关闭文档集数据文件
        /// </summary>
        public void Close() {
            lock(this) {
                // Pending list changes are flushed before the list is closed.
                Flush();
                m_Documents.Close();
            }
        }

        /// <summary>
        /// 对文档集情况进行分析
        /// </summary>
        public void Analyse() {
            lock(this) {
                // Each value comes through the public properties, which lock again and read the
                // counters from the database.
                Zendarel.Helpers.ConsoleHelper.WriteTitle("** DocumentAccessor Status **");
                Zendarel.Helpers.ConsoleHelper.WriteKeyValue("DocCount", DocCount);
                Zendarel.Helpers.ConsoleHelper.WriteKeyValue("Seed", Seed);
                Zendarel.Helpers.ConsoleHelper.WriteKeyValue("DocIDRange", string.Format("[{0}, {1}]", MinDocId, MaxDocId));
                Zendarel.Helpers.ConsoleHelper.WriteLine();
            }
        }

        /// <summary>
        /// 随即读取随机位置的文档
        /// 
        /// 注意：这个属性是用于随机测试的，正常的代码中不要调用
        /// </summary>
        /// <param name="index">位置切率</param>
        /// <returns>文档</returns>
        public Document this[int index] {
            get {
                lock(this) {
                    // The index is a position in the list, not a document ID.
                    return m_Documents [index] as Document;
                }
            }
        }

        /// <summary>
        /// 设置文档ID的种子
        /// </summary>
        /// <param name="seed">新的种子</param>
        public void SetSeed(int seed) {
            lock(this) {
                // The new seed is written directly, with no check against the minimum or maximum
                // ID.
                m_Seed = seed;
            }
        }

        /// <summary>
        /// 对现有数据末尾追加新的数据，文档ID已知的情况下
        /// </summary>
        /// <param name="doc">新文档</param>
        public void AppendData(Document doc) {
            lock(this) {
                // The document keeps its own ID, and the seed is left unchanged. Lookups by binary
                // search depend on appended IDs keeping the list in ID order.
                if (doc.Id < 0) {
                    throw new ArgumentException("调用此方法必须ID已知的！");
                } else {
                    m_Documents.Add(doc);
                    m_DirtyFlag = true;
                }
            }
        }

        /// <summary>
        /// 比较两个存取器的范围
        /// </summary>
        /// <param name="obj">待比较对象</param>
        /// <returns>返回比较结果</returns>
        public int CompareTo(object obj) {
            lock(this) {

                // Accessors are ordered by their minimum ID; for example, a range starting at 0
                // sorts before one starting at 1000. If obj is not an IDocumentAccessor, the
                // as-cast gives null and this throws NullReferenceException.
                return this.MinDocId.CompareTo((obj as IDocumentAccessor).MinDocId);
            }
        }
    }
}
