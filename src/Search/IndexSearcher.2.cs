/*
 * Answers queries against one IQueriable index, taking either a Query object or a query string
 * that an ANTLR-generated lexer and parser first turn into a Query. The many Search overloads fill
 * in defaults and funnel into Search(Query, scorer, filter, sorter, resultCount). That method
 * picks a per-type search under a lock on this instance, applies NOT by taking the complement over
 * the doc-id range, then scores, sorts, filters and caps the result, in that order. Boolean
 * queries recurse into Search for each side, and MergeResult combines the two sorted hit lists by
 * intersection or union. The SelectDoc and SelectField families read stored documents and field
 * values through the same indexer, under the same lock.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;

using Antlr.Runtime;

using Zendarel.Analysis;
using Zendarel.Index;
using Zendarel.Documents;
using Zendarel.Documents.Formatters;

using Zendarel.Helpers;

using Zendarel.Search.Parsers;

namespace Zendarel.Search
{
	/// <summary>
	/// 索引器检索类
	/// 根据索引检索所要求获得的文档
	/// </summary>
	public class IndexSearcher : MarshalByRefObject, ISearcher, IComparable, IDisposable
    {
        /// <summary>
        /// Means "no cap": negative resultCount values are mapped to this, and the truncation step
        /// never fires for it.
        /// </summary>
        public const int RESULTCOUNT = int.MaxValue;

        /// <summary>
        /// The single index all searches and reads go through; Dispose sets it to null, after which
        /// every member that touches it throws NullReferenceException.
        /// </summary>
        protected IQueriable _indexer;

        /// <summary>
        /// MinDocId, MaxDocId and DocCount read the indexer directly without taking the lock that
        /// Search and SelectDoc use.
        /// </summary>
        public int MinDocId
        {
            get
            {
                return _indexer.MinDocId;
            }
        }

        public int MaxDocId
        {
            get
            {
                return _indexer.MaxDocId;
            }
        }

        public int DocCount
        {
            get
            {
                return _indexer.DocCount;
            }
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="indexer">传入Indexer对象</param>
        public IndexSearcher(IQueriable indexer)
		{
			// No null check here, so a null indexer only fails later, at the first member that
			// dereferences it.
			this._indexer = indexer;
        }
        #region IndexSearcher + virtual Hits Search(Query query)
        /// <summary>
        /// 根据查询条件进行搜索
        /// </summary>
        /// <param name="query">被搜索条件</param>
        /// <returns>查询结果</returns>
        public virtual Hits Search(Query query)
        {
            // Query-based overloads that take no sorter end up with a new ScoreSorter, and those
            // without a scorer use DefaultScorer, so ranked output is the default for Query
            // objects.
            Hits hits = Search(query, RESULTCOUNT);
            return hits;
        }
        #endregion
        #region IndexSearcher + virtual Hits Search(Query query, IHitsScorer scorer)
        public virtual Hits Search(Query query, IHitsScorer scorer)
        {
            Hits hits = Search(query, scorer, RESULTCOUNT);
            return hits;
        }
        #endregion
        #region IndexSearcher + virtual Hits Search(Query query, IHitsScorer scorer, IHitsFilter filter)
        public virtual Hits Search(Query query, IHitsScorer scorer, IHitsFilter filter)
        {
            Hits hits = Search(query, scorer, filter, RESULTCOUNT);
            return hits;
        }
        #endregion
        #region IndexSearcher + virtual Hits Search(Query query, IHitsScorer scorer, IHitsFilter filter, IHitsSorter sorter)
        public virtual Hits Search(Query query, IHitsScorer scorer, IHitsFilter filter, IHitsSorter sorter)
        {
            Hits hits = Search(query, scorer, filter, sorter, RESULTCOUNT);
            return hits;
        } 
        #endregion
        #region IndexSearcher + virtual Hits Search(Query query, IHitsScorer scorer, IHitsFilter filter, int resultCount)
        public virtual Hits Search(Query query, IHitsScorer scorer, IHitsFilter filter, int resultCount)
        {
            // The filter is kept as given (may be null) while sorting always falls back to score
            // order.
            Hits hits = Search(query, scorer, filter, new ScoreSorter(), resultCount);
            return hits;
        }
        #endregion
        #region IndexSearcher + virtual Hits Search(Query query, int resultCount)
        public virtual Hits Search(Query query, int resultCount)
        {
            // DefaultScorer and ScoreSorter are supplied here, but no filter is.
            Hits hits = Search(query, new DefaultScorer(), null, new ScoreSorter(), resultCount);
            return hits;
        }
        #endregion
        #region IndexSearcher + virtual Hits Search(Query query, IHitsScorer scorer, int resultCount)
        public virtual Hits Search(Query query, IHitsScorer scorer, int resultCount)
        {
            Hits hits = Search(query, scorer, null, new ScoreSorter(), resultCount);
            return hits;
        } 
        #endregion
        #region IndexSearcher + virtual Hits Search(Query query, IHitsScorer scorer, IHitsFilter filter, IHitsSorter sorter, int resultCount)
        /// <summary>
        /// 根据查询条件进行搜索
        /// </summary>
        /// <param name="query">被搜索条件</param>
        /// <returns>查询结果</returns>
        public virtual Hits Search(Query query, IHitsScorer scorer, IHitsFilter filter, IHitsSorter sorter, int resultCount)
        {
            // Captured before parsing-free dispatch so SearchTime covers the type search, NOT,
            // scoring, sorting, filtering and truncation.
            DateTime now = DateTime.Now;
            // Example: -1 becomes int.MaxValue (no cap), while 0 stays 0 and later empties the
            // result entirely.
            resultCount = resultCount < 0 ? RESULTCOUNT : resultCount;

            Hits hits = null;
            // Only the per-type search runs under the lock; BooleanSearch re-enters Search on the
            // same thread, which works because Monitor locks are reentrant. Scoring, sorting and
            // filtering below run outside it.
            lock (this)
            {
                // The type tests run in this order and the first match wins. Each branch uses its
                // RESULTCOUNT overload, so resultCount is applied only by the truncation at the
                // end, not inside the index lookups.
                if (query is BooleanQuery)
                    hits = BooleanSearch(query as BooleanQuery, scorer);
                else if (query is TermQuery)
                    hits = TermSearch(query as TermQuery);
                else if (query is RangeQuery)
                    hits = RangeSearch(query as RangeQuery);
                else if (query is PrefixQuery)
                    hits = PrefixSearch(query as PrefixQuery);
                else if (query is PostfixQuery)
                    hits = PostfixSearch(query as PostfixQuery);
                else if (query is WildcardQuery)
                    hits = WildcardSearch(query as WildcardQuery);
                else if (query is RegexQuery)
                    hits = RegexSearch(query as RegexQuery);
                else
                    throw new ArgumentException("Query Type is invalid. 这是一个底层算法错误。这表明在ISearcher中定义的Query派生类，IQueriable没有给出相应的实现，或者说只在ISercher实现，忘记了在IQueriable中的实现。");
            }
            // Applied to the already-merged result, so a NOT on a boolean query complements the
            // combined set; the complement's docs are fresh HitDocs with score 1.
            hits = query.IsNOT ? Not(hits) : hits;
            // Recorded before filtering and truncation, so it reports how many docs matched rather
            // than how many are returned.
            hits.OriginalCount = hits.Count;

            // A null scorer or sorter simply skips that step; the string-based overloads pass a
            // null sorter unless one is given, so their results keep the order the type search
            // produced.
            if (scorer != null)
                scorer.Score(hits, query);
            if (sorter != null)
                sorter.Sort(hits);
            // Filtering happens after sorting and before the cap, so the cap counts only docs that
            // survive the filter.
            if (filter != null)
                filter.Filter(hits);
            // Example: 10 hits with resultCount 3 removes 7 entries starting at index 3, keeping
            // the top 3 in sorted order.
            if (hits.Count > resultCount)
                hits.HitDocs.RemoveRange(resultCount, hits.Count - resultCount);

            // Measured with DateTime.Now, so the value follows wall-clock resolution and changes
            // to the system clock.
            hits.SearchTime = DateTime.Now - now;
            return hits;
        }
        #endregion
        #region IndexSearcher + virtual Hits Search(string queryString)
        public virtual Hits Search(string queryString)
        {
            // With only a string, the analyzer, scorer, filter and sorter are all null and the
            // result is uncapped.
            Hits hits = Search(queryString, null);
            return hits;
        } 
        #endregion
        #region IndexSearcher + virtual Hits Search(string queryString, IAnalyzer analyzer)
        public virtual Hits Search(string queryString, IAnalyzer analyzer)
        {
            Hits hits = Search(queryString, analyzer, null);
            return hits;
        } 
        #endregion
        #region IndexSearcher + virtual Hits Search(string queryString, IAnalyzer analyzer, IHitsScorer scorer, IHitsFilter filter)
        public virtual Hits Search(string queryString, IAnalyzer analyzer, IHitsScorer scorer, IHitsFilter filter)
        {
            Hits hits = Search(queryString, analyzer, scorer, filter, null);
            return hits;
        }
        #endregion
        #region IndexSearcher + virtual Hits Search(string queryString, IAnalyzer analyzer, IHitsScorer scorer, IHitsFilter filter, int resultCount)
        public virtual Hits Search(string queryString, IAnalyzer analyzer, IHitsScorer scorer, IHitsFilter filter, int resultCount)
        {
            Hits hits = Search(queryString, analyzer, scorer, filter, null, resultCount);
            return hits;
        }
        #endregion
        #region IndexSearcher + virtual Hits Search(string queryString, IAnalyzer analyzer, IHitsScorer scorer, IHitsFilter filter, IHitsSorter sorter)
        public virtual Hits Search(string queryString, IAnalyzer analyzer, IHitsScorer scorer, IHitsFilter filter, IHitsSorter sorter)
        {
            Hits hits = Search(queryString, analyzer, scorer, filter, sorter, RESULTCOUNT);
            return hits;
        }
        #endregion
        #region IndexSearcher + virtual Hits Search(string queryString, IAnalyzer analyzer, IHitsScorer scorer, IHitsFilter filter, IHitsSorter sorter, int resultCount)
        /// <summary>
        /// 根据查询条件进行搜索
        /// </summary>
        /// <param name="query">被搜索条件</param>
        /// <returns>查询结果</returns>
        public virtual Hits Search(string queryString, IAnalyzer analyzer, IHitsScorer scorer, IHitsFilter filter, IHitsSorter sorter, int resultCount)
        {
            // The query text is lexed and parsed by the generated QueryLexer and QueryParser; any
            // syntax handling or exceptions come from the parser.
            ICharStream input = new ANTLRStringStream(queryString);
            QueryLexer lexer = new QueryLexer(input);
            CommonTokenStream tokens = new CommonTokenStream(lexer);
            QueryParser parser = new QueryParser(tokens);
            // The parser gets a sample document fetched under the lock, so a query string can only
            // be parsed while the indexer is available.
            parser.SampleDoc = SelectDoc();
            parser.Analyzer = analyzer;
            // The parsed Query is taken from returnvalue.value and searched like any Query object.
            QueryParser.query_return returnvalue = parser.query();

            Hits hits = Search(returnvalue.value, scorer, filter, sorter, resultCount);
            return hits;
        } 
        #endregion
        #region IndexSearcher + virtual Hits Search(string queryString, IAnalyzer analyzer, int resultCount)
        public virtual Hits Search(string queryString, IAnalyzer analyzer, int resultCount)
        {
            // Chains through the (scorer, int) overload to the full string form with null scorer,
            // filter and sorter.
            Hits hits = Search(queryString, analyzer, null, resultCount);
            return hits;
        }
        #endregion
		#region IndexSearcher + virtual Hits Search(string queryString, IAnalyzer analyzer, IHitsScorer scorer)
		public virtual Hits Search(string queryString, IAnalyzer analyzer, IHitsScorer scorer)
		{
			Hits hits = Search(queryString, analyzer, scorer, RESULTCOUNT);
			return hits;
		} 
		#endregion
        #region IndexSearcher + virtual Hits Search(string queryString, IAnalyzer analyzer, IHitsScorer scorer, int resultCount)
        public virtual Hits Search(string queryString, IAnalyzer analyzer, IHitsScorer scorer, int resultCount)
        {
            Hits hits = Search(queryString, analyzer, scorer, null, resultCount);
            return hits;
        }
        #endregion
        // 每个类型的搜索手段决定他们获得与查询语句相关的文档集

        #region IndexSearcher + virtual Hits BooleanSearch(BooleanQuery query, IHitsScorer scorer, int resultCount)
        protected virtual Hits BooleanSearch(BooleanQuery query, IHitsScorer scorer, int resultCount)
        {
            // A and B may themselves be BooleanQuery, so a nested query tree is handled by
            // recursion through Search.
            Query a = query.A,
                  b = query.B;
            QueryOperationType op = query.OP;

            // Each side is scored by the same scorer before merging, but neither side is sorted or
            // filtered, and neither side's NOT is undone; each sub-search also records its own
            // timing and OriginalCount.
            Hits ah = Search(a, scorer, null, null, resultCount),
                 bh = Search(b, scorer, null, null, resultCount);

            // The merge sorts and mutates both sub-results; query.Boost is passed in but only the
            // AND branch uses it.
            Hits hits = MergeResult(ah, bh, op, query.Boost);

            return hits;
        } 
        #endregion
        #region IndexSearcher + virtual Hits BooleanSearch(BooleanQuery query, IHitsScorer scorer)
        protected virtual Hits BooleanSearch(BooleanQuery query, IHitsScorer scorer)
        {
            Hits hits = BooleanSearch(query, scorer, RESULTCOUNT);
            return hits;
        }
        #endregion
        #region IndexSearcher + virtual Hits TermSearch(TermQuery query, int resultCount)
        protected virtual Hits TermSearch(TermQuery query, int resultCount)
        {
            Hits hits = new Hits();
            string fieldname = query.QueryTerm.FieldName;
            string keyword = query.QueryTerm.Value.ToString();

            // resultCount is forwarded to the indexer as the limit for this one keyword; the
            // keyword is the term value's ToString form.
            List<IndexDocInfo> idis = _indexer.SelectIndex(fieldname, keyword, resultCount);
            foreach (IndexDocInfo idi in idis)
            {
                // Each indexer entry becomes one HitDoc in the order the indexer returned them.
                hits.HitDocs.Add(new HitDoc(idi, this));
            }
            // Positions are tagged after the list is complete so every position carries this Hits
            // object's code.
            SetHitsCode(hits);

            return hits;
        }
        #endregion
        #region IndexSearcher - virtual Hits TermSearch(TermQuery query)
        protected virtual Hits TermSearch(TermQuery query)
        {
            Hits hits = TermSearch(query, RESULTCOUNT);
            return hits;
        }
        #endregion
        #region IndexSearcher - virtual Hits RangeSearch(RangeQuery query, int resultCount)
        protected virtual Hits RangeSearch(RangeQuery query, int resultCount)
        {
            Hits hits = new Hits();
            // Only MinTerm's field name is used; both bounds are looked up in that field.
            string fieldname = query.MinTerm.FieldName;
            object min = query.MinTerm.Value,
                   max = query.MaxTerm.Value;
            // Ordering and how many entries come back are decided by query.Asc and query.Length
            // rather than resultCount.
            List<SequenceDocInfo> sidis = _indexer.SelectSequence(fieldname, min, max, query.Asc, query.Length);

            foreach (SequenceDocInfo sidi in sidis)
            {
                // SortableHitDoc keeps the field value alongside the doc so later sorting can use
                // it.
                hits.HitDocs.Add(new SortableHitDoc(sidi, this, fieldname, sidi.Value));
            }
            SetHitsCode(hits);
            return hits;
        }
        #endregion
        #region IndexSearcher - virtual Hits RangeSearch(RangeQuery query)
        protected virtual Hits RangeSearch(RangeQuery query)
        {
            Hits hits = RangeSearch(query, RESULTCOUNT);
            return hits;

        }
        #endregion
        #region IndexSearcher - virtual Hits PrefixSearch(PrefixQuery query, int resultCount)
        protected virtual Hits PrefixSearch(PrefixQuery query, int resultCount)
        {
            Hits hits = new Hits();
            string fieldname = query.QueryTerm.FieldName;
            string keyword = query.QueryTerm.Value.ToString();

            // Keyword expansion is done over the indexer's keyword list without a field; the field
            // only restricts the following SelectIndex lookups.
            List<string> keywords = _indexer.SelectPrefixKeyword(keyword);
            List<IndexDocInfo> indexDocs = new List<IndexDocInfo>();

            // The limit applies per expanded keyword, so the combined list can exceed resultCount
            // before de-duplication.
            foreach (string word in keywords)
            {
                indexDocs.AddRange(_indexer.SelectIndex(fieldname, word, resultCount));
            }

            // Hashtable used as a set of seen DocIds.
            Hashtable pairs = new Hashtable();

            foreach (IndexDocInfo idi in indexDocs)
            {
                // Only the first entry per DocId is kept. Example: if "ab" and "abc" both occur in
                // doc 5, the HitDoc comes from whichever keyword was expanded first and the other
                // keyword's positions for doc 5 are not added.
                if (!pairs.ContainsKey(idi.DocId))
                {
                    hits.HitDocs.Add(new HitDoc(idi, this));
                    pairs.Add(idi.DocId, null);
                }
            }
            SetHitsCode(hits);
            return hits;
        }
        #endregion
        #region IndexSearcher - virtual Hits PrefixSearch(PrefixQuery query)
        protected virtual Hits PrefixSearch(PrefixQuery query)
        {
            Hits hits = PrefixSearch(query, RESULTCOUNT);
            return hits;
        }
        #endregion
        #region IndexSearcher + virtual Hits PostfixSearch(PostfixQuery query, int resultCount)
        protected virtual Hits PostfixSearch(PostfixQuery query, int resultCount)
        {
            Hits hits = new Hits();
            string fieldname = query.QueryTerm.FieldName;
            string keyword = query.QueryTerm.Value.ToString();

            // Same steps as PrefixSearch, but keywords are expanded by suffix match.
            List<string> keywords = _indexer.SelectPostfixKeyword(keyword);
            List<IndexDocInfo> indexDocs = new List<IndexDocInfo>();

            foreach (string word in keywords)
            {
                indexDocs.AddRange(_indexer.SelectIndex(fieldname, word, resultCount));
            }

            Hashtable pairs = new Hashtable();

            foreach (IndexDocInfo idi in indexDocs)
            {
                if (!pairs.ContainsKey(idi.DocId))
                {
                    hits.HitDocs.Add(new HitDoc(idi, this));
                    pairs.Add(idi.DocId, null);
                }
            }
            SetHitsCode(hits);
            return hits;
        }
        #endregion
        #region IndexSearcher + virtual Hits PostfixSearch(PostfixQuery query)
        protected virtual Hits PostfixSearch(PostfixQuery query)
        {
            Hits hits = PostfixSearch(query, RESULTCOUNT);
            return hits;
        }
        #endregion
        #region IndexSearcher + virtual Hits WildcardSearch(WildcardQuery query, int resultCount)
        protected virtual Hits WildcardSearch(WildcardQuery query, int resultCount)
        {
            Hits hits = new Hits();
            string fieldname = query.QueryTerm.FieldName;
            string keyword = query.QueryTerm.Value.ToString();

            // Same steps as PrefixSearch, with keywords expanded by the indexer's wildcard
            // matching of the keyword.
            List<string> keywords = _indexer.SelectWildcardKeyword(keyword);
            List<IndexDocInfo> indexDocs = new List<IndexDocInfo>();

            foreach (string word in keywords)
            {
                indexDocs.AddRange(_indexer.SelectIndex(fieldname, word, resultCount));
            }
            Hashtable pairs = new Hashtable();

            foreach (IndexDocInfo idi in indexDocs)
            {
                if (!pairs.ContainsKey(idi.DocId))
                {
                    hits.HitDocs.Add(new HitDoc(idi, this));
                    pairs.Add(idi.DocId, null);
                }
            }
            SetHitsCode(hits);
            return hits;
        }
        #endregion
        #region IndexSearcher + virtual Hits WildcardSearch(WildcardQuery query)
        protected virtual Hits WildcardSearch(WildcardQuery query)
        {
            Hits hits = WildcardSearch(query, RESULTCOUNT);
            return hits;
        }
        #endregion
        #region IndexSearcher - virtual Hits RegexSearch(RegexQuery query, int resultCount)
        protected virtual Hits RegexSearch(RegexQuery query, int resultCount)
        {
            Hits hits = new Hits();
            string fieldname = query.QueryTerm.FieldName;
            string keyword = query.QueryTerm.Value.ToString();

            // The query's RegexOptions are passed with the pattern, so matching of keywords
            // follows those options.
            RegexOptions options = query.Options;

            List<string> keywords = _indexer.SelectRegexKeyword(keyword, options);
            List<IndexDocInfo> indexDocs = new List<IndexDocInfo>();

            foreach (string word in keywords)
            {
                indexDocs.AddRange(_indexer.SelectIndex(fieldname, word, resultCount));
            }
            Hashtable pairs = new Hashtable();

            foreach (IndexDocInfo idi in indexDocs)
            {
                if (!pairs.ContainsKey(idi.DocId))
                {
                    hits.HitDocs.Add(new HitDoc(idi, this));
                    pairs.Add(idi.DocId, null);
                }
            }
            SetHitsCode(hits);
            return hits;
        } 
        #endregion
        #region IndexSearcher - virtual Hits RegexSearch(RegexQuery query)
        protected virtual Hits RegexSearch(RegexQuery query)
        {
            Hits hits = RegexSearch(query, RESULTCOUNT);
            return hits;
        }
        #endregion
        
        #region IndexSearcher - virtual Hits MergeResult(Hits a, Hits b, QueryType op)
        /// <summary>
        /// 按指定逻辑对AndQuery和OrQuery搜索的结果进行合并
        /// </summary>
        /// <param name="a">查询子项$$1</param>
        /// <param name="b">查询子项$$2</param>
        /// <param name="op">查询操作类型</param>
        /// <returns>合并后的结果</returns>
        protected virtual Hits MergeResult(Hits a, Hits b, QueryOperationType op, float queryBoost)
        {
            // Both lists are sorted in place using HitDoc's own ordering; the BinarySearch calls
            // below depend on this and on the same ordering.
            a.HitDocs.Sort();
            b.HitDocs.Sort();

            // On equal counts a becomes the smaller and b the larger, so the two variables never
            // refer to the same Hits.
            Hits maxCountHits = a.HitDocs.Count > b.HitDocs.Count ? a : b;
            Hits minCountHits = a.HitDocs.Count <= b.HitDocs.Count ? a : b;

            Hits resultHits = null;
            int maxI = -1;
            switch (op)
            {
                // 取交集
                case QueryOperationType.AND:
                    // The smaller list is the loop driver: each of its docs costs one binary
                    // search in the larger list. Example: 3 and 500 hits take 3 searches.
                    resultHits = new Hits(minCountHits.Count);
                    // The HitDocs of the smaller input are modified in place and reused in the
                    // result, so the input Hits no longer hold their original scores or positions.
                    foreach (HitDoc doc in minCountHits.HitDocs)
                    {
                        // 在maxCountHits中搜索某具体doc是否存在，只有同时存在于两个结果集中的doc，才属于交集
                        if ((maxI = maxCountHits.HitDocs.BinarySearch(doc)) >= 0)
                        {
                            // 存在的情况下，将位置信息叠加，分数相乘，boost因子相乘
                            doc.Positions.AddRange(maxCountHits.HitDocs[maxI].Positions);
                            // Positions from both sides are merged and re-sorted so the
                            // intersected doc holds one ordered position list.
                            doc.Positions.Sort();

                            // Scores multiply. Example: 0.5 and 0.4 give 0.2, so a doc must score
                            // on both sides to rank well.
                            doc.Score *= maxCountHits.HitDocs[maxI].Score;
                            doc.Boost *= maxCountHits.HitDocs[maxI].Boost;
                            // The boolean query's boost is applied only to docs in the
                            // intersection.
                            doc.Boost *= queryBoost;
                            
                            resultHits.HitDocs.Add(doc);
                        }
                    }
                    break;
                // 取并集
                case QueryOperationType.OR:
                    // The union starts as the larger list, already sorted, and each doc of the
                    // smaller list is then merged in.
                    resultHits = new Hits(maxCountHits.Count + minCountHits.Count);
                    // The larger list's HitDoc objects are shared, not copied, so updates below
                    // also change them inside that input.
                    resultHits.HitDocs.AddRange(maxCountHits.HitDocs);
                    foreach (HitDoc doc in minCountHits.HitDocs)
                    {
                        // BinarySearch stays valid on the growing list because each new doc is
                        // inserted at its sorted position.
                        if ((maxI = resultHits.HitDocs.BinarySearch(doc)) < 0)
                        {
                            // 不存在的情况下插入，保证集合有序
                            int index = BinarySearchHelper.GetItemIndex(resultHits.HitDocs, doc);
                            // Inserting mid-list shifts later entries, so a union of two large
                            // disjoint sets costs more than appending.
                            resultHits.HitDocs.Insert(index, doc);
                        }
                        else
                        {
                            // 存在的情况下，将位置信息叠加，分数叠加
                            resultHits.HitDocs[maxI].Positions.AddRange(doc.Positions);
                            // For a doc found on both sides, positions merge and scores add, and
                            // boosts are left unchanged.
                            resultHits.HitDocs[maxI].Positions.Sort();

                            resultHits.HitDocs[maxI].Score += doc.Score;
                        }
                    }
                    break;
                // Any operation other than AND or OR is rejected.
                default:
                    throw new ArgumentException("Invalid Operation Type.这是一个底层算法错误，或者是内部状态出错。");
            }

            // Releases list capacity left over from the sizing above, which for AND was the
            // smaller input's count.
            resultHits.HitDocs.TrimExcess();
            return resultHits;
        }
        #endregion
        
        /// <summary>
        /// 在需要的搜索结果上标记一个可识别的HashCode
        /// </summary>
        /// <param name="hits"></param>
        private void SetHitsCode(Hits hits)
        {
            // Every position in the result gets the same code; after MergeResult appends positions
            // from another result, each position still carries the code of the leaf search it came
            // from.
            int hitsCode = hits.GetHashCode();

            foreach (HitDoc doc in hits.HitDocs)
            {
                foreach (Position pos in doc.Positions)
                {
                    pos.HitsCode = hitsCode;
                }
            }
        }

        #region IndexSearcher - virtual Hits Not(Hits a)
        /// <summary>
        /// 返回与给定搜索结果相反的搜索结果
        /// </summary>
        /// <param name="a">搜索结果</param>
        /// <returns>相反的查询结果</returns>
        private Hits Not(Hits a)
        {
            Hits resultHits = Not(a, RESULTCOUNT);
            return resultHits;
        } 
        #endregion
        #region IndexSearcher - virtual Hits Not(Hits a, int resultCount)
        private Hits Not(Hits a, int resultCount)
        {
            // Sorting the input in place lets each candidate id be tested with one binary search.
            a.HitDocs.Sort();
            Hits resultHits = new Hits();
            
            // Candidate ids run from MinDocId to Seed - 1 (Seed is the next id). Each id
            // absent from a is added with score 1, and the loop stops once resultCount docs are
            // collected.
            for (int i = this._indexer.MinDocId; (i < this._indexer.Seed) && (resultHits.HitDocs.Count < resultCount); i++)
            {
                // Example: MinDocId 1, Seed 6 and a = {2, 4} yield docs 1, 3 and 5, each with
                // score 1 and no inherited positions or boost.
                HitDoc doc = new HitDoc(i, 1f, this);
                if (a.HitDocs.BinarySearch(doc) < 0)
                {
                    resultHits.HitDocs.Add(doc);
                }
            }
            return resultHits;
        }
        #endregion

        #region IndexSearcher + virtual Document SelectDoc()
        /// <summary>
        /// 在Searcher级别，此方法一般是用来选取“样本文档”，判断所要查询到的字段的Field.DataType是何类型的
        /// </summary>
        /// <returns></returns>
        public virtual Document SelectDoc()
        {
            // The sample document lets the parser decide field data types; it is read under the
            // lock shared with searches.
            lock (this)
            {
                return this._indexer.SelectDoc();
            }
        }
        #endregion
        #region IndexSearcher + virtual Document SelectDoc(HitDoc doc)
        /// <summary>
        /// 根据索引集中的docId，选取文档
        /// </summary>
        /// <param name="doc"></param>
        public virtual Document SelectDoc(HitDoc doc)
        {
            // Delegates by DocId, so any per-hit positions or scores play no part in which
            // document is loaded.
            Document recDoc = SelectDoc(doc.DocId);
            return recDoc;
        }
        #endregion
        #region IndexSearcher + virtual Document SelectDoc(HitDoc doc, params string[] fieldnames)
        public virtual Document SelectDoc(HitDoc doc, params string[] fieldnames)
        {
            Document recDoc = SelectDoc(doc.DocId, fieldnames);
            return recDoc;
        }
        #endregion
        #region IndexSearcher + virtual List<Document> SelectDoc(HitDoc[] docs)
        public virtual List<Document> SelectDoc(HitDoc[] docs)
        {
            List<Document> recDocs = new List<Document>();
            // Each element takes and releases the lock separately, so a batch is not read as one
            // snapshot if other threads use the searcher.
            foreach (HitDoc doc in docs)
            {
                recDocs.Add(SelectDoc(doc.DocId));
            }
            return recDocs;
        }
        #endregion
        #region IndexSearcher + virtual List<Document> SelectDoc(HitDoc[] docs, params string[] fieldnames)
        public virtual List<Document> SelectDoc(HitDoc[] docs, params string[] fieldnames)
        {
            List<Document> recDocs = new List<Document>();
            foreach (HitDoc doc in docs)
            {
                recDocs.Add(SelectDoc(doc, fieldnames));
            }
            return recDocs;
        }
        #endregion
        #region IndexSearcher + virtual Document SelectDoc(int docId)
        public virtual Document SelectDoc(int docId)
        {
            lock (this)
            {
                return this._indexer.SelectDoc(docId);
            }
        }
        #endregion
        #region IndexSearcher + virtual Document SelectDoc(int docId, params string[] fieldnames)
        public virtual Document SelectDoc(int docId, params string[] fieldnames)
        {
            // The formatter is built from fieldnames outside the lock and handed to the indexer as
            // the IFormatter used for this one read.
            System.Runtime.Serialization.IFormatter df = new PartialDocumentFormatter(fieldnames);
            lock (this)
            {
                return _indexer.SelectDoc(docId, df);
            }
        }
        #endregion
        #region IndexSearcher + virtual List<Document> SelectDoc(int[] docIds)
        public virtual List<Document> SelectDoc(int[] docIds)
        {
            List<Document> recDocs = new List<Document>();
            // Results are returned in the same order as docIds, one document per id, including
            // repeated ids.
            foreach (int docId in docIds)
            {
                recDocs.Add(SelectDoc(docId));
            }
            return recDocs;
        }
        #endregion
        #region IndexSearcher + virtual List<Document> SelectDoc(int[] docIds, params string[] fieldnames)
        public virtual List<Document> SelectDoc(int[] docIds, params string[] fieldnames)
        {
            List<Document> recDocs = new List<Document>();
            foreach (int docId in docIds)
            {
                recDocs.Add(SelectDoc(docId, fieldnames));
            }
            return recDocs;
        }
        #endregion
        #region IndexSearcher + virtual Field SelectField(int docId, string fieldname)
        public virtual Field SelectField(int docId, string fieldname)
        {
            lock (this)
            {
            // A sequence entry for this field and doc is tried first and, when present, avoids
            // loading the whole document.
            SequenceDocInfo dseq = _indexer.SelectSequence(fieldname, docId);

            // When no sequence entry exists the full document is loaded and the field is taken
            // from it; a null document here would throw.
            if (dseq == null)
            {
                Document doc = _indexer.SelectDoc(docId);
                return doc.GetField(fieldname); 
            }
            else
            {
                // A new Field is built from the stored sequence value rather than taken from the
                // document.
                return new Field(fieldname, dseq.Value); 
            }
            }
        }
        #endregion
        #region IndexSearcher + virtual List<Field> SelectField(int[] docIds, string fieldname)
        public virtual List<Field> SelectField(int[] docIds, string fieldname)
        {
            List<Field> fields = new List<Field>();
            foreach (int docId in docIds)
            {
                // Each id is looked up separately with its own lock, in the order given.
                fields.Add(SelectField(docId, fieldname));
            }
            return fields;
        }
        #endregion
        #region IndexSearcher + virtual Field SelectField(HitDoc doc, string fieldname)
        public virtual Field SelectField(HitDoc doc, string fieldname)
        {
            Field recField = SelectField(doc.DocId, fieldname);
            return recField;
        }
        #endregion
        #region IndexSearcher + virtual List<Field> SelectField(HitDoc[] docs, string fieldname)
        public virtual List<Field> SelectField(HitDoc[] docs, string fieldname)
        {
            List<Field> recFields = new List<Field>();
            foreach (HitDoc doc in docs)
            {
                recFields.Add(SelectField(doc, fieldname));
            }
            return recFields;
        }
        #endregion
        
        #region IndexSearcher + override int CompareTo(object obj)
        public int CompareTo(object obj)
        {
            // obj must be an ISearcher; otherwise the as-cast yields null and reading MinDocId
            // throws NullReferenceException. Searchers order by their lowest doc id.
            int minDocIdCmpResult = MinDocId.CompareTo((obj as ISearcher).MinDocId);
            return minDocIdCmpResult;
        } 
        #endregion

		#region IndexSearcher + virtual Dispose()
		/// <summary>
		/// 释放索引集引用流
		/// </summary>
		public virtual void Dispose()
		{
            // Only the reference is dropped; the indexer object itself is not disposed here, and
            // later calls on this searcher will fail.
            _indexer = null;
		} 
		#endregion
	}
}
