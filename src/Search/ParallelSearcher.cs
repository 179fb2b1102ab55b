/*
 * Searches several indexes at once by running one SearcherThread per inner searcher and merging
 * their hits into a single Hits result. Every Search overload funnels into the five-argument Query
 * overload. That overload starts all threads, waits for them and wraps each hit in a
 * MultiSearchHitDoc carrying the position of its searcher, then sorts, filters and truncates the
 * merged set. SelectDoc later uses that position to send a hit back to the searcher that produced
 * it, so the list must keep the order it has after the constructor's sort. Members that need a
 * single document-id range, or that open an index, throw NotSupportedException.
 */
using System;
using System.Collections.Generic;

using Zendarel.Analysis;
using Zendarel.Documents;
using Zendarel.Search.Parsers;
using Zendarel.Documents.Formatters;
using Antlr.Runtime;
using Zendarel.IO;

namespace Zendarel.Search
{
    /// <summary>
    /// 并行多索引搜索器类
    /// 此类实现了并行多索引搜索功能
    /// </summary>
    public class ParallelSearcher : MarshalByRefObject, ISearcher, IComparable, IDisposable
    {
        /// <summary>
        /// Inner searchers, ordered once at construction by their own CompareTo; the index of each
        /// entry is the IndexId stored in its hits.
        /// </summary>
        private List<ISearcher> searchers;

        /// <summary>
        /// 创建并行多索引搜索器类的实例
        /// </summary>
        /// <param name="searchers">要搜索的各个索引所对应的搜索器</param>
        public ParallelSearcher(List<ISearcher> searchers)
        {
            this.searchers = searchers;
            // The caller's list is kept by reference and sorted in place, so the caller also sees
            // the new order. List.Sort needs every element to be comparable.
            this.searchers.Sort();
        }

        /// <summary>
        /// 创建并行多索引搜索器类的实例
        /// </summary>
        /// <param name="searchers">要搜索的各个索引所对应的搜索器</param>
        public ParallelSearcher(ISearcher[] searchers)
        {
            // The array is copied into a new list, so sorting here leaves the caller's array in
            // its original order.
            this.searchers = new List<ISearcher>(searchers);
            this.searchers.Sort();
        }

        #region ISearcher 成员

        /// <summary>
        /// 获取搜索器所搜索的最小编号
        /// </summary>
        public int MinDocId
        {
            get { throw new NotSupportedException(); }
        }

        /// <summary>
        /// 获取搜索器所搜索的最大编号
        /// </summary>
        public int MaxDocId
        {
            get { throw new NotSupportedException(); }
        }

        /// <summary>
        /// 获取搜索器所搜索的文档数目
        /// </summary>
        public int DocCount
        {
            get
            {
                // Computed on every read by asking each inner searcher; an empty list yields 0.
                int count = 0;
                foreach (ISearcher searcher in searchers)
                {
                    count += searcher.DocCount;
                }
                return count;
            }
        }

        /// <summary>
        /// 获取此搜索器被打开的时间
        /// </summary>
        public DateTime OpenTime
        {
            get { throw new NotSupportedException(); }
        }

        /// <summary>
        /// 打开指定路径的索引
        /// </summary>
        public void Open(string indexPath)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// 打开指定虚通路的索引
        /// </summary>
        /// <param name="dir">索引所在的目录</param>
        public void Open(IDirectory dir)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// 对命中文档集进行打分
        /// </summary>
        /// <param name="scorer">命中文档打分器</param>
        /// <param name="filter">命中文档筛选器</param>
        public Hits Search(Query query, IHitsScorer scorer, IHitsFilter filter)
        {
            // A resultCount of -1 means no limit; see the truncation step in the main overload.
            return Search(query, scorer, filter, -1);
        }

        /// <summary>
        /// 对命中文档集进行打分
        /// </summary>
        /// <param name="scorer">命中文档打分器</param>
        /// <param name="filter">命中文档筛选器</param>
        public Hits Search(Query query, IHitsScorer scorer, IHitsFilter filter,
            int resultCount)
        {
            // Without an explicit sorter, the Query-based overloads rank hits with ScoreSorter.
            return Search(query, scorer, filter, new ScoreSorter(), resultCount);
        }

        public Hits Search(Query query, IHitsScorer scorer, IHitsFilter filter,
            IHitsSorter sorter)
        {
            return Search(query, scorer, filter, sorter, -1);
        }

        /// <summary>
        /// 对命中文档进行搜索
        /// </summary>
        public Hits Search(Query query, IHitsScorer scorer, IHitsFilter filter,
            IHitsSorter sorter, int resultCount)
        {
            DateTime startTime = DateTime.Now;

            // One thread per inner searcher: thread i works on searchers[i], and i is reused below
            // as the hit's IndexId.
            SearcherThread[] threads = new SearcherThread[searchers.Count];
            for (int i = 0; i < threads.Length; i++)
            {
                // The last two arguments are null, so the filter and sorter are not handed to the
                // threads; they are applied once to the merged set below.
                threads[i] = new SearcherThread(searchers[i], query, scorer, null, null);
                threads[i].Start();
            }
            for (int i = 0; i < threads.Length; i++)
            {
                try
                {
                    // Exceptions from Join are ignored, and a thread's own failure is read from
                    // its Error property instead. The first thread in list order with an Error
                    // rethrows it, and the threads after it are then not joined.
                    threads[i].Join();
                }
                catch
                {
                }
                if (threads[i].Error != null)
                {
                    throw threads[i].Error;
                }
            }

            Hits result = new Hits();
            // Merging keeps list order: all hits of searcher 0, then those of searcher 1, and so
            // on. OriginalCount becomes the sum of every thread's count.
            for (int i = 0; i < threads.Length; i++)
            {
                if (threads[i].Result != null)
                {
                    result.OriginalCount += threads[i].Result.OriginalCount;

                    foreach (HitDoc hitdoc in threads[i].Result.HitDocs)
                    {
                        result.HitDocs.Add(new MultiSearchHitDoc(i, hitdoc));
                    }
                }
            }

            // Order matters: sorting comes before filtering, and truncation runs last, so the
            // count limit applies to what the filter kept.
            if (sorter != null)
            {
                sorter.Sort(result);
            }

            if (filter != null)
            {
                filter.Filter(result);
            }

            // Example: 250 merged hits with resultCount 100 remove 150 entries starting at index
            // 100, keeping the first 100. A negative resultCount keeps all hits, and 0 empties the
            // list.
            if (resultCount >= 0 && result.Count > resultCount)
            {
                result.HitDocs.RemoveRange(resultCount, result.Count - resultCount);
            }

            // The measured time covers thread start, merging, sorting, filtering and truncation.
            result.SearchTime = DateTime.Now - startTime;

            return result;
        }

        /// <summary>
        /// 通过查询字符串对命中文档集进行搜索 
        /// </summary>
        public Hits Search(string queryString)
        {
            // The cast picks the string-and-analyzer overload. Following the chain, this search
            // runs with null scorer, filter and sorter and a limit of int.MaxValue, so hits stay
            // in merge order.
            return Search(queryString, (IAnalyzer)null);
        }

        /// <summary>
        /// 通过查询字符串对命中文档集进行搜索
        /// </summary>
        public Hits Search(string queryString, IAnalyzer analyzer)
        {
            return Search(queryString, analyzer, null);
        }

        /// <summary>
        /// 通过查询字符串对命中文档集进行搜索
        /// </summary>
        /// <param name="scorer">命中文档打分器</param>
        /// <param name="filter">命中文档筛选器</param>
        public Hits Search(string queryString, IAnalyzer analyzer,
            IHitsScorer scorer, IHitsFilter filter)
        {
            // This null resolves to the sorter overload. Unlike the Query-based overloads, string
            // searches that pass no sorter leave the merged hits unsorted.
            return Search(queryString, analyzer, scorer, filter, null);
        }

        /// <summary>
        /// 通过查询字符串对命中文档集进行搜索
        /// </summary>
        /// <param name="scorer">命中文档打分器</param>
        /// <param name="filter">命中文档筛选器</param>
        /// <param name="resultCount">返回结果数目</param>
        public Hits Search(string queryString, IAnalyzer analyzer,
            IHitsScorer scorer, IHitsFilter filter, int resultCount)
        {
            // A null sorter again: hits are cut to resultCount in merge order, not by score.
            return Search(queryString, analyzer, scorer, filter, null, resultCount);
        }

        /// <summary>
        /// 通过查询字符串对命中文档集进行搜索
        /// </summary>
        /// <param name="scorer">命中文档打分器</param>
        /// <param name="filter">命中文档筛选器</param>
        /// <param name="sorter">命中文档排序器</param>
        public Hits Search(string queryString, IAnalyzer analyzer,
            IHitsScorer scorer, IHitsFilter filter, IHitsSorter sorter)
        {
            // int.MaxValue as the count keeps every hit, since the merged list cannot be longer.
            return Search(queryString, analyzer, scorer, filter, sorter, int.MaxValue);
        }

        /// <summary>
        /// 通过查询字符串对命中文档集进行搜索
        /// </summary>
        /// <param name="queryString">查询字符串</param>
        /// <param name="analyzer">查询分析器</param>
        /// <param name="scorer">命中文档打分器</param>
        /// <param name="filter">命中文档筛选器</param>
        /// <param name="sorter">命中文档排序器</param>
        /// <param name="resultCount">返回结果数目</param>
        public Hits Search(string queryString, IAnalyzer analyzer,
            IHitsScorer scorer, IHitsFilter filter, IHitsSorter sorter, int resultCount)
        {
            // The query text goes through the generated lexer and parser, and the resulting Query
            // object drives the main search overload.
            ICharStream input = new ANTLRStringStream(queryString);
            QueryLexer lexer = new QueryLexer(input);
            CommonTokenStream token = new CommonTokenStream(lexer);
            QueryParser parser = new QueryParser(token);
            // The sample document comes from the first inner searcher, so the list must hold at
            // least one searcher; an empty list throws ArgumentOutOfRangeException here.
            parser.SampleDoc = this.SelectDoc();
            parser.Analyzer = analyzer;
            QueryParser.query_return query = parser.query();

            return Search(query.value, scorer, filter, sorter, resultCount);
        }

        /// <summary>
        /// 通过查询字符串对命中文档集进行搜索
        /// </summary>
        public Hits Search(string queryString, IAnalyzer analyzer, int resultCount)
        {
            // This null resolves to the scorer parameter, and the chain then continues with a null
            // filter and a null sorter.
            return Search(queryString, analyzer, null, resultCount);
        }

        /// <summary>
        /// 通过查询字符串对命中文档集进行搜索
        /// </summary>
        public Hits Search(string queryString, IAnalyzer analyzer,
            IHitsScorer scorer)
        {
            return Search(queryString, analyzer, scorer, null);
        }

        /// <summary>
        /// 通过查询字符串对命中文档集进行搜索
        /// </summary>
        public Hits Search(string queryString, IAnalyzer analyzer,
            IHitsScorer scorer, int resultCount)
        {
            return Search(queryString, analyzer, scorer, null, resultCount);
        }

        /// <summary>
        /// 任意获取一份被搜索的文档，此方法用于为查询解析器提供缺省的查询项
        /// 在查询解析器无法指定查询项或查询字段时，使用此方法获取的文档
        /// 作为查询参考类，获取缺省的查询项
        /// </summary>
        public Document SelectDoc()
        {
            // Uses the first searcher in sorted order.
            return searchers[0].SelectDoc();
        }

        #endregion

        #region ISearcher 成员

        /// <summary>
        /// 通过查询获取命中文档集合
        /// </summary>
        /// <param name="query">查询条件</param>
        public Hits Search(Query query)
        {
            return Search(query, -1);
        }

        /// <summary>
        /// 通过查询获取指定数量的命中文档集合
        /// </summary>
        /// <param name="query">查询条件</param>
        /// <param name="resultCount">期望返回命中文档集合的结果数量</param>
        public Hits Search(Query query, int resultCount)
        {
            // This entry point supplies DefaultScorer and ScoreSorter with no filter.
            return Search(query, new DefaultScorer(), null, new ScoreSorter(), resultCount);
        }

        /// <summary>
        /// 通过查询获取命中文档集合
        /// </summary>
        /// <param name="query">查询条件</param>
        /// <param name="scorer">命中文档打分器</param>
        public Hits Search(Query query, IHitsScorer scorer)
        {
            return Search(query, scorer, -1);
        }

        /// <summary>
        /// 通过查询命获取命中文档集合
        /// </summary>
        /// <param name="query">查询条件</param>
        /// <param name="scorer">命中文档打分器</param>
        /// <param name="resultCount">期望返回命中文档集合的结果数量</param>
        public Hits Search(Query query, IHitsScorer scorer, int resultCount)
        {
            return Search(query, scorer, null, new ScoreSorter(), resultCount);
        }

        /// <summary>
        /// 通过命中文档获取被查询的文档
        /// </summary>
        /// <param name="doc">命中文档</param>
        public Document SelectDoc(HitDoc doc)
        {
            // Only hits built by this class carry the IndexId used for routing. Any other HitDoc
            // type raises ArgumentException, while an IndexId outside the list returns null. The
            // MultiSearchHitDoc itself is passed to the inner searcher.
            if (doc is MultiSearchHitDoc)
            {
                MultiSearchHitDoc multiDoc = doc as MultiSearchHitDoc;
                if (multiDoc.IndexId >= 0 && multiDoc.IndexId < searchers.Count)
                {
                    return searchers[multiDoc.IndexId].SelectDoc(doc);
                }
            }
            else
            {
                throw new ArgumentException(Resources.InvalidHitDoc);
            }

            return null;
        }

        /// <summary>
        /// 通过命中文档获取被查询的文档的指定字段
        /// </summary>
        /// <param name="doc">命中文档</param>
        /// <param name="fieldnames">指定字段名称集合</param>
        public Document SelectDoc(HitDoc doc, string[] fieldnames)
        {
            // Same routing as the single-hit overload, with the field list forwarded to the inner
            // searcher.
            if (doc is MultiSearchHitDoc)
            {
                MultiSearchHitDoc multiDoc = doc as MultiSearchHitDoc;
                if (multiDoc.IndexId >= 0 && multiDoc.IndexId < searchers.Count)
                {
                    return searchers[multiDoc.IndexId].SelectDoc(doc, fieldnames);
                }
            }
            else
            {
                throw new ArgumentException(Resources.InvalidHitDoc);
            }

            return null;
        }

        /// <summary>
        /// 通过命中文档集批量获取被查询的文档
        /// </summary>
        /// <param name="docs">命中文档集</param>
        public List<Document> SelectDoc(HitDoc[] docs)
        {
            List<Document> docsResult = new List<Document>();

            // Results stay aligned with the input: an entry whose IndexId is out of range adds
            // null, and a hit that is not a MultiSearchHitDoc stops the loop with
            // ArgumentException.
            foreach (HitDoc doc in docs)
            {
                docsResult.Add(SelectDoc(doc));
            }

            return docsResult;
        }

        /// <summary>
        /// 通过命中文档集批量获取被查询的文档的指定字段
        /// </summary>
        /// <param name="docs">命中文档集</param>
        /// <param name="fieldnames">指定字段名称集合</param>
        public List<Document> SelectDoc(HitDoc[] docs, string[] fieldnames)
        {
            List<Document> docsResult = new List<Document>();

            foreach (HitDoc doc in docs)
            {
                docsResult.Add(SelectDoc(doc, fieldnames));
            }

            return docsResult;
        }

        /// <summary>
        /// 获取被查询的文档
        /// </summary>
        /// <remarks>
        /// 此方法此版本不支持，未来版本的索引格式可以支持此方法。
        /// </remarks>
        /// <param name="docId">文档标识</param>
        public Document SelectDoc(int docId)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// 获取被查询的文档的指定字段
        /// </summary>
        /// <remarks>
        /// 此方法此版本不支持，未来版本的索引格式可以支持此方法。
        /// </remarks>
        /// <param name="docId">文档标识</param>
        /// <param name="fieldnames">指定字段名称集合</param>
        public Document SelectDoc(int docId, string[] fieldnames)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// 批量获取被查询的文档
        /// </summary>
        /// <remarks>
        /// 此方法此版本不支持，未来版本的索引格式可以支持此方法。
        /// </remarks>
        /// <param name="docIds">文档标识集合</param>
        public List<Document> SelectDoc(int[] docIds)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// 批量获取被查询的文档的指定字段
        /// </summary>
        /// <param name="docIds">文档标识集合</param>
        /// <param name="fieldnames">指定字段名称集合</param>
        public List<Document> SelectDoc(int[] docIds, string[] fieldnames)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// 通过文档ID批量获取被查询的指定字段
        /// </summary>
        /// <param name="docIds">文档ID集合</param>
        /// <param name="fieldName">指定字段名称</param>
        public List<Field> SelectField(int[] docIds, string fieldName)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// 批量获取被查询的指定字段
        /// </summary>
        /// <param name="docs">命中文档集</param>
        /// <param name="fieldName">指定字段名称</param>
        public List<Field> SelectField(HitDoc[] docs, string fieldName)
        {
            List<Field> fieldsResult = new List<Field>();

            foreach (HitDoc doc in docs)
            {
                // Fields are read from the document the hit itself returns, without routing
                // through the inner searchers; the result has one entry per input hit.
                fieldsResult.Add(doc.GetDoc().GetField(fieldName));
            }

            return fieldsResult;
        }

        /// <summary>
        /// 通过文档标识获取被查询的指定字段
        /// </summary>
        /// <param name="docId">文档标识</param>
        /// <param name="fieldname">指定字段名称</param>
        public Field SelectField(int docId, string fieldname)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// 通过命中文档获取被查询的指定字段
        /// </summary>
        /// <param name="doc">命中文档</param>
        /// <param name="fieldname">指定字段名称</param>
        public Field SelectField(HitDoc doc, string fieldname)
        {
            // Unlike SelectDoc, this does not use IndexId and accepts any HitDoc.
            return doc.GetDoc().GetField(fieldname);
        }

        #endregion

        #region IComparable 成员

        public int CompareTo(object obj)
        {
            // MinDocId throws NotSupportedException on this class, so calling CompareTo on a
            // ParallelSearcher ends in that exception before obj is examined.
            return this.MinDocId.CompareTo((obj as ISearcher).MinDocId);
        }

        #endregion

        #region IDisposable 成员

        /// <summary>
        /// 释放由此搜索器使用的资源
        /// </summary>
        public void Dispose()
        {
            // Each inner searcher is disposed, including those in a list the caller still holds a
            // reference to.
            foreach (ISearcher searcher in searchers)
            {
                searcher.Dispose();
            }
        }

        #endregion
    }
}
