using System;
using System.Linq;
using System.Collections.Specialized;

using Zendarel.Documents;
using Zendarel.Index;
using Zendarel.Search.Caches;
using Zendarel.Helpers;

namespace Zendarel.Search
{
    /// <summary>
    /// 支持对搜索缓存的文档搜索器。
    /// </summary>
    public class CacheSearcher : IndexSearcher
    {
        /// <summary>
        /// 对于查询的缓存。
        /// </summary>
        public ICacher<string, Hits> QueryCacher { get; set; }
        /// <summary>
        /// 对于文档的缓存。
        /// </summary>
        public ICacher<int, Document> DocCacher { get; set; }
        /// <summary>
        /// 对于域的缓存。
        /// </summary>
        public ICacher<string, Field> FieldCacher { get; set; }
        /// <summary>
        /// 构造函数。
        /// </summary>
        /// <param name="indexer">索引存储器。</param>
        public CacheSearcher(IQueriable indexer)
            : base(indexer)
        {
            return;
        }
        /// <summary>
        /// 从当前索引储存器搜索使用指定条件符合的文档的集合。
        /// </summary>
        /// <param name="query">查询。</param>
        /// <param name="scorer">使用的得分计算器。</param>
        /// <param name="filter">使用的过滤器。</param>
        /// <param name="sorter">使用的排序器。</param>
        /// <param name="resultCount">搜索文档的结果数。</param>
        /// <returns>搜索的结果集合。</returns>
        public override Hits Search(Query query, IHitsScorer scorer, IHitsFilter filter, IHitsSorter sorter, int resultCount)
        {
            // All three cachers must be assigned before any search or select, since none is
            // checked for null. The lock makes each get-then-add one step, so two threads never
            // both query the index for one key.
            lock (this)
            {
                // The key joins the string forms of all five arguments, each with its settings
                // (a query's with its NOT flag and boost), then hashes them to a fixed-length MD5 string.
                string key = string.Format("{0}|{1}|{2}|{3}|{4}", query, scorer, filter, sorter, resultCount);
                key = Md5Helper.GetMd5String(key);

                Hits hits = this.QueryCacher.Get(key);
                if (hits == null)
                {
                    hits = base.Search(query, scorer, filter, sorter, resultCount);

                    this.QueryCacher.Add(key, hits);
                }

                // A copy is returned so that the cached hits are never changed by a caller (an AND
                // or OR merge writes into its operands' hits).
                return new Hits(hits.HitDocs.ConvertAll(hit => new HitDoc(hit))) { OriginalCount = hits.OriginalCount, SearchTime = hits.SearchTime };
            }
        }
        /// <summary>
        /// 从当前索引储存器选择指定文档编号的文档。
        /// </summary>
        /// <param name="docId">文档编号。</param>
        /// <param name="fieldnames">要选择的域。</param>
        /// <returns>对应的文档。</returns>
        public override Document SelectDoc(int docId, params string[] fieldnames)
        {
            //对域集合去重
            HybridDictionary d = new HybridDictionary();
            // The dictionary serves only as a set of names to keep, so duplicate names change
            // nothing.
            foreach (string fieldname in fieldnames)
            {
                if (!d.Contains(fieldname))
                {
                    d.Add(fieldname, null);
                }
            }

            lock (this)
            {
                Document doc;
                lock (this)
                {
                    doc = this.DocCacher.Get(docId);
                    if (doc == null)
                    {
                        // The whole document is stored under docId, so later calls of any select
                        // overload for this id find all its fields.
                        doc = base.SelectDoc(docId);

                        this.DocCacher.Add(docId, doc);
                    }
                }
                if (doc == null)
                {
                    return null;
                }

                // A new document with the same Id and Boost is returned so the cached one is never
                // handed out. Unrequested fields stay in it with null values, in the cached field order.
                Document document = new Document(doc.Id) { Boost = doc.Boost };
                foreach (Field field in doc.Fields)
                {
                    if (d.Contains(field.Name))
                    {
                        document.Fields.Add(field);
                    }
                    else
                    {
                        document.Fields.Add(new Field(field.Name, null));
                    }
                }

                return document;
            }
        }
        /// <summary>
        /// 从当前索引储存器选择指定文档编号的文档。文档含有储存的所有域。
        /// </summary>
        /// <param name="docId">文档编号。</param>
        /// <returns>对应的文档。</returns>
        public override Document SelectDoc(int docId)
        {
            lock (this)
            {
                Document doc = this.DocCacher.Get(docId);
                if (doc == null)
                {
                    doc = base.SelectDoc(docId);

                    this.DocCacher.Add(docId, doc);
                }

                return doc;
            }
        }
        /// <summary>
        /// 从当前索引储存器选择指定文档编号的文档的指定域。
        /// </summary>
        /// <param name="docId">文档编号。</param>
        /// <param name="fieldname">域名。</param>
        /// <returns>对应的文档。</returns>
        public override Field SelectField(int docId, string fieldname)
        {
            lock (this)
            {
                // For example, docId 5 and field "title" give "{5, title}" before hashing.
                string key = string.Format("{{{0}, {1}}}", docId, fieldname);
                key = Md5Helper.GetMd5String(key);

                // A cached whole document answers directly, so the field cache is used only when
                // the document is not cached.
                Document doc = this.DocCacher.Get(docId);
                if (doc != null)
                {
                    return doc.GetField(fieldname);
                }

                Field field = this.FieldCacher.Get(key);
                if (field == null)
                {
                    field = base.SelectField(docId, fieldname);

                    this.FieldCacher.Add(key, field);
                }

                return field;
            }
        }

        /// <summary>
        /// 释放由IndexSearcher类的当前实例占用的所有资源。
        /// </summary>
        public override void Dispose()
        {
            lock (this)
            {
                // The caches are disposed before the base searcher, under the same lock as every
                // lookup.
                this.QueryCacher.Dispose();
                this.DocCacher.Dispose();
                this.FieldCacher.Dispose();

                base.Dispose();
            }
        }
    }
}
