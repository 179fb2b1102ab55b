/*
 * Runs queries against the IQueriable index and returns Hits, and also reads stored documents and
 * fields by id. The Search overloads fill in defaults and end in Search(Query, IHitsScorer,
 * IHitsFilter, IHitsSorter, int); the string overloads first parse the text into a Query with the
 * ANTLR QueryParser. That method picks a per-type search by the query's class. The term, range and
 * pattern searches ask the indexer for matching documents and wrap them as HitDoc objects. It then
 * applies NOT as a complement over the id range, runs any given scorer, sorter and filter, and
 * trims to resultCount. A BooleanQuery recurses into Search for both operands and combines them in
 * MergeResult, which needs both lists in Id order. The type dispatch in Search and the document
 * and field lookups run under a lock on the searcher instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Zendarel.Index;
using Zendarel.Helpers;
using Zendarel.Documents;
using Zendarel.Analysis;
using Zendarel.Documents.Formatters;


namespace Zendarel.Search
{
	/// <summary>
	/// 搜索器。搜索器是引擎的核心组件之一，它的工作依赖于索引器的索引信息。搜索器均实现
	/// 了接口<see cref="ISearcher"/>。
	/// </summary>
    /// <example>
    /// 使用搜索器存在四个过程：
    /// <list type="number">
    ///     <listheader>
    ///         <term>种类</term>
    ///         <description>描描述</description>
    ///     </listheader>
    ///     <item>
    ///         <term>查询词的解析</term>
    ///         <description>查询词有多种表现形式，一种是字符串，这时需要对其进行解析以将字符串分析为查询词对象，参见<see cref="Query"/></description>
    ///     </item>
    ///     <item>
    ///         <term>结果检索</term>
    ///         <description>几乎所有的单个查询词都可以直接使用搜索器获得查询结果，这时返回的是原始结果，参见<see cref="Hits"/></description>
    ///     </item>
    ///     <item>
    ///         <term>结果打分</term>
    ///         <description>检索获得结果需要通过打分器进行进一步评分，以获得查询的真正结果。参见<see cref="IHitsScorer"/></description>
    ///     </item>
    ///     <item>
    ///         <term>结果排序</term>
    ///         <description>需要对结果进行一定的排序，这时使用排序器来实现，参见<see cref="IHitsSorter"/></description>
    ///     </item>
    /// </list>
    /// </example>
    public class IndexSearcher : MarshalByRefObject, ISearcher, IComparable, IDisposable
	{
        /// <summary>
        /// 检索期望的结果数量。实际结果将根据检索表式式而定，并不一定等于期望结果数量。期望
        /// 的结果数量将作为Select时的一个限制。
        /// </summary>
        public const int RESULTCOUNT = int.MaxValue;


        /// <summary>
        /// Every search and document lookup goes through this index. The constructor sets it and
        /// Dispose sets it to null, after which any member that reads it throws
        /// NullReferenceException.
        /// </summary>
        protected Zendarel.Index.IQueriable _indexer;     //内置的索引器
        private DateTime _start;


        /// <summary>
        /// 获取最小文档Id
        /// </summary>
        public int MinDocId
        {
            // These counts are read straight from the indexer, without the lock that Search,
            // SelectDoc and SelectField take.
            get { return _indexer.MinDocId; }
        }

        /// <summary>
        /// 获取最大文档Id
        /// </summary>
        public int MaxDocId
        {
            get { return _indexer.MaxDocId; }
        }

        /// <summary>
        /// 返回文档内总数量
        /// </summary>
        public int DocCount
        {
            get { return _indexer.DocCount; }
        }


        /// <summary>
        /// 构造函数。
        /// </summary>
        /// <param name="indexer">索引器</param>
		public IndexSearcher(IQueriable indexer)
		{
			// There is no null check, so a null indexer is only noticed on the first member that
			// uses it.
			_indexer = indexer;
		}

        /// <summary>
        /// 检索查询词。
        /// 根据查询词的具体类型，调用不同的检索算法对查询词进行检索。
        /// </summary>
        /// <remarks>
        /// <para>
        /// 原始结果将按照结果Id进行排序，这个排序顺序对检索操作有影响。
        /// </para>
        /// <para>
        /// 参数query不能为空，否则将引发异常。
        /// </para>
        /// </remarks>
        /// <param name="query">查询词语句对象</param>
        /// <returns>检索结果</returns>
        /// <exception cref="ArgumentException">不能识别参数query时将抛出异常</exception>
        public virtual Hits Search(Query query)
        {
            // Goes through Search(Query, int), which supplies a DefaultScorer, no filter and a
            // ScoreSorter, so a bare query is scored and sorted.
            return Search(query, RESULTCOUNT);
        }

        /// <summary>
        /// 检索查询词。
        /// 根据查询词的具体类型，调用不同的检索算法对查询词进行检索。
        /// </summary>
        /// <remarks>
        /// <para>
        /// 原始结果将按照结果Id进行排序，这个排序顺序对检索操作有影响。
        /// </para>
        /// <para>
        /// 参数query不能为空，否则将引发异常。
        /// </para>
        /// </remarks>
        /// <param name="query">查询词语句对象</param>
        /// <param name="scorer">打分器对象</param>
        /// <returns>检索结果</returns>
        /// <exception cref="ArgumentException">不能识别参数query时将抛出异常</exception>
        public virtual Hits Search(Query query, IHitsScorer scorer)
        {
            // Ends in Search(Query, IHitsScorer, int), which adds a ScoreSorter and no filter.
            // Passing a null scorer skips scoring, but the results are still sorted.
            return Search(query, scorer, RESULTCOUNT);
        }

        /// <summary>
        /// 检索查询词。
        /// 根据查询词的具体类型，调用不同的检索算法对查询词进行检索。
        /// </summary>
        /// <remarks>
        /// <para>
        /// 原始结果将按照结果Id进行排序，这个排序顺序对检索操作有影响。
        /// </para>
        /// <para>
        /// 参数query不能为空，否则将引发异常。
        /// </para>
        /// </remarks>
        /// <param name="query">查询词语句对象</param>
        /// <param name="scorer">打分器对象</param>
        /// <param name="filter">检索过滤器</param>
        /// <returns>检索结果</returns>
        /// <exception cref="ArgumentException">不能识别参数query时将抛出异常</exception>
        public virtual Hits Search(Query query, IHitsScorer scorer, IHitsFilter filter)
        {
            // The overload taking a filter and an int adds a ScoreSorter, so the results are
            // sorted even though no sorter is passed here.
            return Search(query, scorer, filter, RESULTCOUNT);
        }

        /// <summary>
        /// 检索查询词。
        /// 根据查询词的具体类型，调用不同的检索算法对查询词进行检索。
        /// </summary>
        /// <remarks>
        /// <para>
        /// 原始结果将按照结果Id进行排序，这个排序顺序对检索操作有影响。
        /// </para>
        /// <para>
        /// 参数query不能为空，否则将引发异常。
        /// </para>
        /// </remarks>
        /// <param name="query">查询词语句对象</param>
        /// <param name="scorer">打分器对象</param>
        /// <param name="filter">检索过滤器</param>
        /// <param name="sorter">结果排序排</param>
        /// <returns>检索结果</returns>
        /// <exception cref="ArgumentException">不能识别参数query时将抛出异常</exception>
        public virtual Hits Search(Query query, IHitsScorer scorer, IHitsFilter filter, IHitsSorter sorter)
        {
            return Search(query, scorer, filter, sorter, RESULTCOUNT);
        }

        /// <summary>
        /// 检索查询词。
        /// 根据查询词的具体类型，调用不同的检索算法对查询词进行检索。
        /// </summary>
        /// <remarks>
        /// <para>
        /// 原始结果将按照结果Id进行排序，这个排序顺序对检索操作有影响。
        /// </para>
        /// <para>
        /// 参数query不能为空，否则将引发异常。
        /// </para>
        /// </remarks>
        /// <param name="query">查询词语句对象</param>
        /// <param name="scorer">打分器对象</param>
        /// <param name="filter">检索过滤器</param>
        /// <param name="resultCount">期望结果数量</param>
        /// <returns>检索结果</returns>
        /// <exception cref="ArgumentException">不能识别参数query时将抛出异常</exception>
        public virtual Hits Search(Query query, IHitsScorer scorer, IHitsFilter filter, int resultCount)
        {
            // Unlike the shorter Query overloads, this one keeps the caller's filter and only
            // fills in a ScoreSorter.
            return Search(query, scorer, filter, new ScoreSorter(), resultCount);
        }

        /// <summary>
        /// 检索查询词。
        /// 根据查询词的具体类型，调用不同的检索算法对查询词进行检索。
        /// </summary>
        /// <remarks>
        /// <para>
        /// 原始结果将按照结果Id进行排序，这个排序顺序对检索操作有影响。
        /// </para>
        /// <para>
        /// 参数query不能为空，否则将引发异常。
        /// </para>
        /// <para>
        /// 如果不需要限制期望获得的结果数量，可以使用<see cref="RESULTCOUNT"/>。
        /// </para>
        /// </remarks>
        /// <param name="query">查询词语句对象</param>
        /// <param name="resultCount">期望结果数量</param>
        /// <returns>检索结果</returns>
        /// <exception cref="ArgumentException">不能识别参数query时将抛出异常</exception>
        public virtual Hits Search(Query query, int resultCount)
        {
            // Every Query overload without an explicit sorter reaches a default ScoreSorter. The
            // string overloads differ: they pass null for scorer and sorter unless the caller
            // gives them.
            return Search(query, new DefaultScorer(), null, new ScoreSorter(), resultCount);
        }

        /// <summary>
        /// 检索查询词。
        /// 根据查询词的具体类型，调用不同的检索算法对查询词进行检索。
        /// </summary>
        /// <remarks>
        /// <para>
        /// 原始结果将按照结果Id进行排序，这个排序顺序对检索操作有影响。
        /// </para>
        /// <para>
        /// 参数query不能为空，否则将引发异常。
        /// </para>
        /// <para>
        /// 如果不需要限制期望获得的结果数量，可以使用<see cref="RESULTCOUNT"/>。
        /// </para>
        /// </remarks>
        /// <param name="query">查询词语句对象</param>
        /// <param name="scorer">打分器对象</param>
        /// <param name="resultCount">期望结果数量</param>
        /// <returns>检索结果</returns>
        /// <exception cref="ArgumentException">不能识别参数query时将抛出异常</exception>
        public virtual Hits Search(Query query, IHitsScorer scorer, int resultCount)
        {
            return Search(query, scorer, null, new ScoreSorter(), resultCount);
        }

        /// <summary>
        /// 检索查询词。
        /// 根据查询词的具体类型，调用不同的检索算法对查询词进行检索。
        /// </summary>
        /// <remarks>
        /// <para>
        /// 原始结果将按照结果Id进行排序，这个排序顺序对检索操作有影响。
        /// </para>
        /// <para>
        /// 参数query不能为空，否则将引发异常。
        /// </para>
        /// </remarks>
        /// <param name="query">查询词语句对象</param>
        /// <param name="scorer">打分器对象</param>
        /// <param name="filter">检索过滤器</param>
        /// <param name="sorter">结果排序器</param>
        /// <param name="resultCount">期望结果数量，参数为0时将返回空值</param>
        /// <returns>检索结果</returns>
        /// <exception cref="ArgumentException">不能识别参数query时将抛出异常</exception>
        public virtual Hits Search(Query query, IHitsScorer scorer, IHitsFilter filter, IHitsSorter sorter, int resultCount)
        {
            // Timing starts here, so SearchTime covers dispatch, the NOT complement, scoring,
            // sorting, filtering and trimming. For a BooleanQuery it also covers the nested
            // searches of both operands.
            DateTime start = DateTime.Now;     //检索计时器，用于判别检索性能

            // A negative count means no limit. Zero is kept, so the trim below removes every hit
            // and an empty Hits object is returned.
            resultCount = resultCount < 0 ? RESULTCOUNT : resultCount;
            Hits _hits = null;

            // The lock on this instance serialises indexer access with SelectDoc and SelectField.
            // BooleanSearch calls Search again while the lock is held; C# locks are re-entrant on
            // the same thread, so the nested calls do not deadlock.
            lock (this)
            {
                // A null query fails every type test and ends in the ArgumentException below, as
                // does any Query subclass not listed here.
                if (query is BooleanQuery)
                {
                    // Only boolean queries receive the scorer here, because each operand is scored
                    // inside its own nested Search before the two sets are merged.
                    _hits = BooleanSearch(query as BooleanQuery, scorer);
                }
                else if (query is TermQuery)
                {
                    _hits = TermSearch(query as TermQuery);
                }
                else if (query is RangeQuery)
                {
                    _hits = RangeSearch(query as RangeQuery);
                }
                else if (query is PrefixQuery)
                {
                    _hits = PrefixSearch(query as PrefixQuery);
                }
                else if (query is PostfixQuery)
                {
                    _hits = PostfixSearch(query as PostfixQuery);
                }
                else if (query is WildcardQuery)
                {
                    _hits = WildcardSearch(query as WildcardQuery);
                }
                else if (query is RegexQuery)
                {
                    _hits = RegexSearch(query as RegexQuery);
                }
                else
                {
                    throw new ArgumentException("Query 类型当前检索器不能识别。");
                }
            }

            // NOT is handled after the plain match: the hits are replaced by every document id not
            // among them, so scoring, sorting and filtering see the complement. The complement is
            // not capped by resultCount until the trim below.
            _hits = query.IsNOT ? NOTResult(_hits) : _hits;

            // OriginalCount is taken before scoring, filtering and trimming, so it keeps the
            // number of matches even when fewer hits are returned.
            _hits.OriginalCount = _hits.Count;

            // For a BooleanQuery this scores the merged set once more, after each operand was
            // already scored in its own nested Search.
            if (scorer != null)
            {
                scorer.Score(_hits, query);
            }

            if (sorter != null)
            {
                sorter.Sort(_hits);
            }

            // Filtering runs after sorting, so the trim below keeps the first hits the filter
            // left, still in sorted order.
            if (filter != null)
            {
                filter.Filter(_hits);
            }

            // Example: with 120 hits and a resultCount of 50, this removes 70 items starting at
            // index 50 and keeps the first 50. When the sorter is null, the kept hits are in
            // whatever order the earlier steps left.
            if (_hits.Count > resultCount)
            {
                _hits.HitDocs.RemoveRange(resultCount, _hits.Count - resultCount);
            }

            _hits.SearchTime = DateTime.Now - start;

            return _hits;
        }

        /// <summary>
        /// 字符串检索。使用缺省的词法分析器将字符串解析为查询词。
        /// </summary>
        /// <param name="queryString">字符串</param>
        /// <returns>检索结果</returns>
        public virtual Hits Search(String queryString)
        {
            // A null analyzer is handed on to the parser as is.
            return Search(queryString, null);
        }

        /// <summary>
        /// 检索字符串。
        /// </summary>
        /// <param name="queryString">字符串</param>
        /// <param name="analyzer">词法分析器</param>
        /// <returns>检索结果</returns>
        public virtual Hits Search(String queryString, IAnalyzer analyzer)
        {
            // The cast picks the overload that takes a scorer. Down this chain of string overloads
            // the scorer, filter and sorter all stay null, so a plain string search is neither
            // scored nor sorted, unlike Search(Query).
            return Search(queryString, analyzer, (IHitsScorer)null);
        }

        /// <summary>
        /// 检索字符串。
        /// </summary>
        /// <param name="queryString">字符串</param>
        /// <param name="analyzer">词法分析器</param>
        /// <param name="scorer">打分器对象</param>
        /// <param name="filter">检索过滤器</param>
        /// <returns>检索结果</returns>
        public virtual Hits Search(String queryString, IAnalyzer analyzer, IHitsScorer scorer, IHitsFilter filter)
        {
            // The cast to IHitsSorter selects the overload with a sorter parameter, which then
            // adds RESULTCOUNT.
            return Search(queryString, analyzer, scorer, filter, (IHitsSorter)null);
        }

        /// <summary>
        /// 检索字符串。
        /// </summary>
        /// <param name="queryString">字符串</param>
        /// <param name="analyzer">词法分析器</param>
        /// <param name="scorer">打分器对象</param>
        /// <param name="filter">检索过滤器</param>
        /// <param name="resultCount">结果数量</param>
        /// <returns>检索结果</returns>
        public virtual Hits Search(String queryString, IAnalyzer analyzer, IHitsScorer scorer, IHitsFilter filter, int resultCount)
        {
            return Search(queryString, analyzer, scorer, filter, null, resultCount);
        }

        /// <summary>
        /// 检索字符串。
        /// </summary>
        /// <param name="queryString">字符串</param>
        /// <param name="analyzer">词法分析器</param>
        /// <param name="scorer">打分器对象</param>
        /// <param name="filter">检索过滤器</param>
        /// <param name="sorter">排序器</param>
        /// <returns>检索结果</returns>
        public virtual Hits Search(String queryString, IAnalyzer analyzer, IHitsScorer scorer, IHitsFilter filter, IHitsSorter sorter)
        {
            return Search(queryString, analyzer, scorer, filter, sorter, RESULTCOUNT);
        }

        /// <summary>
        /// 检索字符串。
        /// </summary>
        /// <param name="queryString">字符串</param>
        /// <param name="analyzer">词法分析器</param>
        /// <param name="scorer">打分器对象</param>
        /// <param name="filter">检索过滤器</param>
        /// <param name="sorter">排序器</param>
        /// <param name="resultCount">结果数量</param>
        /// <returns>检索结果</returns>
        public virtual Hits Search(string queryString, IAnalyzer analyzer, IHitsScorer scorer, IHitsFilter filter, IHitsSorter sorter, int resultCount)
        {
            // The string is turned into a Query by the ANTLR pipeline: a character stream, then
            // QueryLexer, a token stream, and finally QueryParser.
            Antlr.Runtime.ICharStream cs = new Antlr.Runtime.ANTLRStringStream(queryString);
            Parsers.QueryLexer lexer = new Parsers.QueryLexer(cs);
            Antlr.Runtime.CommonTokenStream tokens = new Antlr.Runtime.CommonTokenStream(lexer);
            Parsers.QueryParser parser = new Parsers.QueryParser(tokens);
            // SelectDoc takes the searcher's lock and gives the parser the sample document from
            // the index. This runs on every string search, before parsing.
            parser.SampleDoc = SelectDoc();
            parser.Analyzer = analyzer;
            // The parsed value is passed to the main Search overload, where a query type not
            // listed there raises ArgumentException.
            Parsers.QueryParser.query_return ret = parser.query();
            return Search(ret.value, scorer, filter, sorter, resultCount);
        }

        /// <summary>
        /// 检索字符串。
        /// </summary>
        /// <param name="queryString">字符串</param>
        /// <param name="analyzer">词法分析器</param>
        /// <param name="resultCount">结果数量</param>
        /// <returns>检索结果</returns>
        public virtual Hits Search(String queryString, IAnalyzer analyzer, int resultCount)
        {
            // The null fills the scorer slot, and the trailing int selects the overload that ends
            // in resultCount.
            return Search(queryString, analyzer, null, resultCount);
        }

        /// <summary>
        /// 检索字符串。
        /// </summary>
        /// <param name="queryString">字符串</param>
        /// <param name="analyzer">词法分析器</param>
        /// <param name="scorer">打分器对象</param>
        /// <returns>检索结果</returns>
        public virtual Hits Search(String queryString, IAnalyzer analyzer, IHitsScorer scorer)
        {
            return Search(queryString, analyzer, scorer, RESULTCOUNT);
        }

        /// <summary>
        /// 检索字符串。
        /// </summary>
        /// <param name="queryString">字符串</param>
        /// <param name="analyzer">词法分析器</param>
        /// <param name="scorer">打分器对象</param>
        /// <param name="resultCount">结果数量</param>
        /// <returns>检索结果</returns>
        public virtual Hits Search(String queryString, IAnalyzer analyzer, IHitsScorer scorer, int resultCount)
        {
            // The null fills the filter slot, and the int picks the overload that then passes a
            // null sorter.
            return Search(queryString, analyzer, scorer, null, resultCount);
        }

        /// <summary>
        /// 布尔表达式检索。
        /// </summary>
        /// <param name="query">表达式</param>
        /// <param name="scorer">打分器</param>
        /// <param name="resultCount">结果数量</param>
        /// <returns>检索结果</returns>
        protected virtual Hits BooleanSearch(BooleanQuery query, IHitsScorer scorer, int resultCount)
        {
            Query left = query.A;
            Query right = query.B;
			QueryOperationType op = query.OP;

            // Each operand is a full nested Search with the same scorer but no filter and no
            // sorter, so NOT on an operand is resolved and the operand is scored before merging.
            // The resultCount given here caps each operand; from the two-argument overload it is
            // RESULTCOUNT.
            Hits hits1 = Search(left, scorer, null, null, resultCount);
            Hits hits2 = Search(right, scorer, null, null, resultCount);

            return MergeResult(hits1, hits2, op, query.Boost);
        }

        /// <summary>
        /// 布尔表达式检索。
        /// </summary>
        /// <param name="query">表达式</param>
        /// <param name="scorer">打分器</param>
        /// <returns>检索结果</returns>
        protected virtual Hits BooleanSearch(BooleanQuery query, IHitsScorer scorer)
        {
            return BooleanSearch(query, scorer, RESULTCOUNT);
        }

        /// <summary>
        /// 词项表达式检索。
        /// </summary>
        /// <param name="query">表达式</param>
        /// <param name="resultCount">结果数量</param>
        /// <returns>检索结果</returns>
        protected virtual Hits TermSearch(TermQuery query, int resultCount)
        {
            Hits _hits = new Hits();

            string fieldname = query.QueryTerm.FieldName;
            // Value is converted with ToString for the index lookup, so a null Value throws
            // NullReferenceException.
            string value = query.QueryTerm.Value.ToString();

            // The list is limited by resultCount in the indexer. Each IndexDocInfo becomes one
            // HitDoc bound to this searcher.
            List<IndexDocInfo> infos = _indexer.SelectIndex(fieldname, value, resultCount);

            foreach (IndexDocInfo info in infos)
            {
                _hits.HitDocs.Add(new HitDoc(info, this));
            }

            SetHitsCode(_hits);

            return _hits;
        }

        /// <summary>
        /// 词项表达式检索。
        /// </summary>
        /// <param name="query">表达式</param>
        /// <returns>检索结果</returns>
        protected virtual Hits TermSearch(TermQuery query)
        {
            return TermSearch(query, RESULTCOUNT);
        }

        /// <summary>
        /// 范围表达式检索。
        /// </summary>
        /// <param name="query">表达式</param>
        /// <param name="resultCount">结果数量</param>
        /// <returns>检索结果</returns>
        protected virtual Hits RangeSearch(RangeQuery query, int resultCount)
        {
            Hits _hits = new Hits();

            // The field name comes from MinTerm only; MaxTerm contributes just its value.
            String fieldname = query.MinTerm.FieldName;
            Object mintarget = query.MinTerm.Value;
            Object maxtarget = query.MaxTerm.Value;
            // The indexer is asked for values between the two bounds, with order and count taken
            // from query.Asc and query.Length. resultCount is not passed on.
            List<SequenceDocInfo> infos = _indexer.SelectSequence(fieldname, mintarget, maxtarget, query.Asc,query.Length);
            foreach (SequenceDocInfo info in infos)
            {
                // SortableHitDoc keeps the field name and the matched value alongside the doc
                // info.
                _hits.HitDocs.Add(new SortableHitDoc(info, this, fieldname, info.Value));
            }

            SetHitsCode(_hits);

            return _hits;
        }

        /// <summary>
        /// 范围表达式检索。
        /// </summary>
        /// <param name="query">表达式</param>
        /// <returns>检索结果</returns>
        protected virtual Hits RangeSearch(RangeQuery query)
        {
            return RangeSearch(query, RESULTCOUNT);
        }

        /// <summary>
        /// 前缀表达式检索。
        /// </summary>
        /// <param name="query">表达式</param>
        /// <param name="resultCount">结果数量</param>
        /// <returns>检索结果</returns>
        protected virtual Hits PrefixSearch(PrefixQuery query, int resultCount)
        {
            Hits _hits = new Hits();

            string fieldname = query.QueryTerm.FieldName;
            string value = query.QueryTerm.Value.ToString();

            // The prefix is expanded to matching indexed keywords using the value alone; the field
            // name is applied afterwards in SelectIndex.
            List<string> keywords = _indexer.SelectPrefixKeyword(value);

            List<IndexDocInfo> infos = new List<IndexDocInfo>();
            foreach (string keyword in keywords)
            {
                // resultCount caps each keyword's list separately, so the combined list can hold
                // more entries than resultCount.
                infos.AddRange(_indexer.SelectIndex(fieldname, keyword, resultCount));
            }

            // The Hashtable works as a set of ids already added. A document that matches several
            // keywords is kept once, with the IndexDocInfo from the first keyword that returned
            // it, and the later entries and their positions are dropped. Example: if keywords "ab"
            // and "abc" both list doc 7, only the entry from "ab" becomes a HitDoc.
            Hashtable ids = new Hashtable();
            foreach (IndexDocInfo info in infos)
            {
                if (!ids.ContainsKey(info.DocId))
                {
                    _hits.HitDocs.Add(new HitDoc(info, this));
                    ids.Add(info.DocId, null);
                }
            }

            SetHitsCode(_hits);

            return _hits;
        }

        /// <summary>
        /// 前缀表达式检索。
        /// </summary>
        /// <param name="query">表达式</param>
        /// <returns>检索结果</returns>
        protected virtual Hits PrefixSearch(PrefixQuery query)
        {
            return PrefixSearch(query, RESULTCOUNT);
        }

        /// <summary>
        /// 后缀表达式检索。
        /// </summary>
        /// <param name="query">表达式</param>
        /// <param name="resultCount">结果数量</param>
        /// <returns>检索结果</returns>
        protected virtual Hits PostfixSearch(PostfixQuery query, int resultCount)
        {
            Hits _hits = new Hits();
			
            string fieldname = query.QueryTerm.FieldName;
            string value = query.QueryTerm.Value.ToString();

            // The steps are the same as in PrefixSearch, with the keyword list taken from
            // SelectPostfixKeyword.
            List<string> keywords = _indexer.SelectPostfixKeyword(value);

            List<IndexDocInfo> infos = new List<IndexDocInfo>();
            foreach (string keyword in keywords)
            {
                infos.AddRange(_indexer.SelectIndex(fieldname, keyword, resultCount));
            }

            // As in PrefixSearch, duplicate DocIds are dropped and the first entry wins.
            Hashtable ids = new Hashtable();
            foreach (IndexDocInfo info in infos)
            {
                if (!ids.ContainsKey(info.DocId))
                {
                    _hits.HitDocs.Add(new HitDoc(info, this));
                    ids.Add(info.DocId, null);
                }
            }

            SetHitsCode(_hits);

            return _hits;
        }

        /// <summary>
        /// 后缀表达式检索。
        /// </summary>
        /// <param name="query">表达式</param>
        /// <returns>检索结果</returns>
        protected virtual Hits PostfixSearch(PostfixQuery query)
        {
            return PostfixSearch(query, RESULTCOUNT);
        }

        /// <summary>
        /// 通配符表达式检索。
        /// </summary>
        /// <param name="query">表达式</param>
        /// <param name="resultCount">结果数量</param>
        /// <returns>检索结果</returns>
        protected virtual Hits WildcardSearch(WildcardQuery query, int resultCount)
        {
            Hits _hits = new Hits();

            string fieldname = query.QueryTerm.FieldName;
            string value = query.QueryTerm.Value.ToString();

            // The indexer expands the wildcard pattern into concrete keywords, and each keyword is
            // then looked up in the field.
            List<string> keywords = _indexer.SelectWildcardKeyword(value);

            List<IndexDocInfo> infos = new List<IndexDocInfo>();
            foreach (string keyword in keywords)
            {
                infos.AddRange(_indexer.SelectIndex(fieldname, keyword, resultCount));
            }

            Hashtable ids = new Hashtable();
            foreach (IndexDocInfo info in infos)
            {
                if (!ids.ContainsKey(info.DocId))
                {
                    _hits.HitDocs.Add(new HitDoc(info, this));
                    ids.Add(info.DocId, null);
                }
            }

            SetHitsCode(_hits);

            return _hits;
        }

        /// <summary>
        /// 通配符表达式检索。
        /// </summary>
        /// <param name="query">表达式</param>
        /// <returns>检索结果</returns>
        protected virtual Hits WildcardSearch(WildcardQuery query)
        {
            return WildcardSearch(query, RESULTCOUNT);
        }

        /// <summary>
        /// 正则表达式检索。
        /// </summary>
        /// <param name="query">表达式</param>
        /// <param name="resultCount">结果数量</param>
        /// <returns>检索结果</returns>
        protected virtual Hits RegexSearch(RegexQuery query, int resultCount)
        {
            Hits _hits = new Hits();

            string fieldname = query.QueryTerm.FieldName;
            string value = query.QueryTerm.Value.ToString();
            System.Text.RegularExpressions.RegexOptions options = query.Options;

            // The regex options from the query go to the indexer together with the pattern. Every
            // keyword it returns is looked up in the field, as in the other pattern searches.
            List<string> keywords = _indexer.SelectRegexKeyword(value, options);

            List<IndexDocInfo> infos = new List<IndexDocInfo>();
            foreach (string keyword in keywords)
            {
                infos.AddRange(_indexer.SelectIndex(fieldname, keyword, resultCount));
            }
            
            // Duplicate DocIds are dropped here, and the first entry wins.
            Hashtable ids = new Hashtable();
            foreach (IndexDocInfo info in infos)
            {
                if (!ids.ContainsKey(info.DocId))
                {
                    _hits.HitDocs.Add(new HitDoc(info, this));
                    ids.Add(info.DocId, null);
                }
            }

            SetHitsCode(_hits);

            return _hits;
        }

        /// <summary>
        /// 正则表达式检索。
        /// </summary>
        /// <param name="query">表达式</param>
        /// <returns>检索结果</returns>
        protected virtual Hits RegexSearch(RegexQuery query)
        {
            return RegexSearch(query, RESULTCOUNT);
        }

        /// <summary>
        /// 检索结果集求期
        /// </summary>
        /// <remarks>
        /// 本方法先将a、b按结果Id升序排序。
        /// </remarks>
        /// <param name="a">结果集a</param>
        /// <param name="b">结果集b</param>
		/// <param name="op">运算操作号</param>
        /// <param name="queryBoost">查询词权重值</param>
        /// <returns>运算后的结果集</returns>
        protected virtual Hits MergeResult(Hits a, Hits b, QueryOperationType op, float queryBoost)
		{
            // Both operands are sorted in place, so the callers' Hits are reordered. The
            // BinarySearch calls below need this order.
            a.HitDocs.Sort();
            b.HitDocs.Sort();

            // left is the larger list and right the smaller. With equal counts, left is b and
            // right is a, so the two conditions still pick two different sets.
            Hits left = a.HitDocs.Count > b.HitDocs.Count ? a : b;
            Hits right = a.HitDocs.Count <= b.HitDocs.Count ? a : b;

			Hits result = null;
            int index = -1;

            // Each document of the smaller list is looked up in the larger one by binary search,
            // and only documents found in both are kept. Because right is walked in sorted order,
            // the result also comes out sorted.
            if (op == QueryOperationType.AND)
            {
                result = new Hits(right.Count);

                foreach (HitDoc doc in right.HitDocs)
                {
                    // doc is the same object as in the smaller operand's list. The merged
                    // positions, score and boost are written into that operand's HitDoc, and the
                    // same object is then added to result.
                    if ((index = left.HitDocs.BinarySearch(doc)) >= 0)
                    {
                        doc.Positions.AddRange(left.HitDocs[index].Positions);
                        doc.Positions.Sort();
                        // Scores multiply, and the boost is multiplied by both the other operand's
                        // boost and the query boost. Example: scores 0.5 and 0.4 give 0.2; boosts
                        // 1 and 2 with a query boost of 1.5 give 3.
                        doc.Score *= left.HitDocs[index].Score;
                        doc.Boost *= left.HitDocs[index].Boost;

                        doc.Boost *= queryBoost;

                        result.HitDocs.Add(doc);
                    }
                }
            }
            else if (op == QueryOperationType.OR)
            {
                // OR starts from every document of the larger list. The result shares those HitDoc
                // objects, so the updates below also change the larger operand's documents.
                result = new Hits(left.Count + right.Count);
                result.HitDocs.AddRange(left.HitDocs);

                foreach (HitDoc doc in right.HitDocs)
                {
                    // A document found only in the smaller list is inserted rather than appended,
                    // because later BinarySearch calls on the result need it to stay in order.
                    if ((index = result.HitDocs.BinarySearch(doc)) < 0)
                    {
                        int i = BinarySearchHelper.GetItemIndex(result.HitDocs, doc);
                        result.HitDocs.Insert(i, doc);
                    }
                    else
                    {
                        result.HitDocs[index].Positions.AddRange(doc.Positions);
                        result.HitDocs[index].Positions.Sort();
                        // For a document in both lists the positions are combined and the scores
                        // added, e.g. 0.5 and 0.4 give 0.9. Boost and queryBoost are left
                        // unchanged in this branch.
                        result.HitDocs[index].Score += doc.Score;
                    }
                }
            }
            else
            {
                // Any operation other than AND and OR throws.
                throw new ArgumentException("无法识别操作类型。");
            }

            // Releases the spare capacity of the merged list.
            result.HitDocs.TrimExcess();
			return result;
        }

        /// <summary>
        /// Stamps every Position in the set with the hash code of this Hits object. MergeResult
        /// does not call it, so after a merge each combined position still carries the code of the
        /// leaf set it came from.
        /// </summary>
        private void SetHitsCode(Hits _hits)
        {
            int code = _hits.GetHashCode();
            foreach (HitDoc hitdoc in _hits.HitDocs)
            {
                foreach (Position p in hitdoc.Positions)
                {
                    p.HitsCode = code;
                }
            }
        }

        /// <summary>
        /// Search uses this overload, so the complement is bounded only by the id range, not by the
        /// caller's resultCount.
        /// </summary>
        private Hits NOTResult(Hits _hits)
        {
            return NOTResult(_hits, RESULTCOUNT);
        }

        /// <summary>
        /// Builds the complement over doc ids MinDocId to Seed − 1 (Seed is the next id). For example,
        /// with ids 0 to 4 and hits {1, 3} the result is {0, 2, 4}. _hits is sorted first because
        /// BinarySearch needs Id order. Ids are visited in ascending order, so the output is already
        /// sorted, and the loop stops once resultCount documents are collected.
        /// </summary>
        private Hits NOTResult(Hits _hits, int resultCount)
        {
            _hits.HitDocs.Sort();
            Hits result = new Hits();

            // Every id from MinDocId up to Seed − 1 is tested, so the cost grows with the id range
            // rather than with the number of hits.
            int docid = _indexer.MinDocId;
            while (docid < _indexer.Seed && result.HitDocs.Count < resultCount)
            {
                // Each candidate is a fresh HitDoc for that id. It serves as the search key and is
                // kept only when absent from the hits.
                HitDoc doc = new HitDoc(docid, 1, this);
                if (_hits.HitDocs.BinarySearch(doc) < 0)
                {
                    result.HitDocs.Add(doc);
                }
                docid++;
            }

            return result;
        }
    

        #region 文档检索

        /// <summary>
        /// 返回一个示例文档。通常这个文档包含了整个索引库的字段结构。
        /// </summary>
        /// <returns>文档对象</returns>
        public virtual Document SelectDoc()
        {
            // The sample document comes through the same lock as searches; the string Search
            // overloads call this before parsing.
            lock(this)
            {
                return _indexer.SelectDoc();
            }
        }

        /// <summary>
        /// 获取一个包含给定Id的所有字段的文档对象。
        /// </summary>
        /// <param name="doc">文档Id</param>
        /// <returns>文档对象</returns>
        public virtual Document SelectDoc(HitDoc doc)
        {
            return SelectDoc(doc.DocId);
        }

        /// <summary>
        /// Only the named fields are requested, through SelectDoc(int, string[]).
        /// </summary>
        public virtual Document SelectDoc(HitDoc doc, params string[] fieldnames)
        {
            return SelectDoc(doc.DocId, fieldnames);
        }

        /// <summary>
        /// Each id is fetched by a separate locked call, so other threads may run between elements.
        /// The list keeps the array's order, and a null array throws NullReferenceException in the
        /// loop.
        /// </summary>
        public virtual List<Document> SelectDoc(HitDoc[] docs)
        {
            List<Document> rets = new List<Document>();

            foreach (HitDoc doc in docs)
            {
                rets.Add(SelectDoc(doc.DocId));
            }

            return rets;
        }

        public virtual List<Document> SelectDoc(HitDoc[] docs, params string[] fieldnames)
        {
            List<Document> rets = new List<Document>();

            foreach (HitDoc doc in docs)
            {
                rets.Add(SelectDoc(doc, fieldnames));
            }

            return rets;
        }

        /// <summary>
        /// 获取一个包含给定Id的所有字段的文档对象。
        /// </summary>
        /// <param name="docId">文档Id</param>
        /// <returns>文档对象</returns>
        public virtual Document SelectDoc(int docId)
        {
            lock (this)
            {
                return _indexer.SelectDoc(docId);
            }
        }

        public virtual Document SelectDoc(int docId, params string[] fieldnames)
        {
            // The formatter is built outside the lock from fieldnames and passed with the id to
            // the indexer's SelectDoc.
            System.Runtime.Serialization.IFormatter formatter = new PartialDocumentFormatter(fieldnames);
            lock(this)
            {
                return _indexer.SelectDoc(docId, formatter);
            }
        }

        /// <summary>
        /// One locked lookup per id, returned in the same order as the array.
        /// </summary>
        public virtual List<Document> SelectDoc(int[] docIds)
        {
            List<Document> rets = new List<Document>();

            foreach (int docId in docIds)
            {
                rets.Add(SelectDoc(docId));
            }

            return rets;
        }

        public virtual List<Document> SelectDoc(int[] docIds, params string[] fieldnames)
        {
            List<Document> rets = new List<Document>();

            foreach (int docId in docIds)
            {
                rets.Add(SelectDoc(docId, fieldnames));
            }

            return rets;
        }

        /// <summary>
        /// 从脱机的文档库中获得指定文档编号的指定某个字段的值。因为脱机的文档库中仅保存了唯一
        /// 索引域的原始内容，因此本方法只可查询此域。
        /// </summary>
        /// <param name="docId">文档编号</param>
        /// <param name="fieldname">域名</param>
        /// <returns>某个字段的值</returns>
        public virtual Field SelectField(int docId, string fieldname)
        {
            lock (this)
            {
                // The sequence store is tried first. When it has a value for this field and id, a
                // Field is built from that value without loading the document.
                SequenceDocInfo info = _indexer.SelectSequence(fieldname, docId);

                if (info == null)
                {
                    // Otherwise the whole document is loaded and the field is taken from it.
                    Document doc = _indexer.SelectDoc(docId);
                    return doc.GetField(fieldname);
                }

                return new Field(fieldname, info.Value);
            }
        }

        /// <summary>
        /// One Field per id, in array order, each from its own locked lookup.
        /// </summary>
        public virtual List<Field> SelectField(int[] docIds, string fieldname)
        {
            List<Field> rets = new List<Field>();

            foreach (int docId in docIds)
            {
                rets.Add(SelectField(docId, fieldname));
            }

            return rets;
        }

        public virtual Field SelectField(HitDoc doc, string fieldname)
        {
            return SelectField(doc.DocId, fieldname);
        }

        public virtual List<Field> SelectField(HitDoc[] docs, string fieldname)
        {
            List<Field> rets = new List<Field>();

            foreach (HitDoc doc in docs)
            {
                rets.Add(SelectField(doc, fieldname));
            }

            return rets;
        }

        #endregion

        #region 接口实现

        public int CompareTo(object obj)
        {
            // Searchers are ordered by their smallest document id. An obj that is not an ISearcher
            // becomes null through the as cast and throws NullReferenceException.
            return MinDocId.CompareTo((obj as ISearcher).MinDocId);
        }

        public virtual void Dispose()
        {
            // Only the reference is dropped; the indexer itself is not disposed here. Later calls
            // on this searcher that reach the indexer throw NullReferenceException.
            _indexer = null;
        }
        #endregion

    }
}
