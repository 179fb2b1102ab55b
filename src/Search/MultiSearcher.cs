using System;
using System.Collections.Generic;
using Zendarel.Documents;
using Zendarel.Analysis;
using Zendarel.Documents.Formatters;
using System.Runtime.Serialization;
using Zendarel.IO;
using Zendarel.Search.Parsers;
using Antlr.Runtime;


namespace Zendarel.Search
{
    /// <summary>
    /// 表示搜索多个索引成果集.
    /// </summary>
    public class MultiSearcher : MarshalByRefObject, ISearcher
	{
		#region 私有字段

        /// <summary>
        /// 要搜索的目标索引.
        /// </summary>
        List<ISearcher> searchers = null;
		#endregion
		#region 公共属性

        /// <summary>
        /// 取文档编号的最小值.
        /// </summary>
        /// <exception cref="System.NotSupportedException"></exception>
		public int MinDocId
		{
			get{throw new NotSupportedException();}
		}

        /// <summary>
        /// 取文档编号的最大值.
        /// </summary>
        /// <exception cref="System.NotSupportedException"></exception>
		public int MaxDocId
		{
			get{throw new NotSupportedException();}
		}

        /// <summary>
        /// 取文档的数量.
        /// </summary>
		public int DocCount
		{
			get
			{
				int docCount = 0;
				// Summed anew on every read; an empty list gives 0.
				foreach(var searcher in searchers)
					docCount += searcher.DocCount;
				return docCount;
			}
		}
		#endregion
		#region 构造函数

        /// <summary>
        /// 初始化 MultiSearcher 类的新实例.
        /// </summary>
        /// <param name="searchers">一个指定的搜索器数列.</param>
		public MultiSearcher(ISearcher[] searchers)
		{
			// Copies the array, then sorts the copy through each searcher's CompareTo. The
			// caller's array keeps its order.
			this.searchers = new List<ISearcher>(searchers);
			this.searchers.Sort();
		}

        /// <summary>
        /// 初始化 MultiSearcher 类的新实例.
        /// </summary>
        /// <param name="searchers">一个指定的搜索器列表.</param>
		public MultiSearcher(List<ISearcher> searchers)
		{
			// Keeps and sorts the caller's list in place. Later changes to that list change what
			// is searched and which index the ids stored in hits point to.
			this.searchers = searchers;
			this.searchers.Sort();
		}
		#endregion

        /// <summary>
        /// 打开指定的文件夹为搜索器的数据源.
        /// </summary>
        /// <param name="indexPath">索引文件地址</param>
        /// <exception cref="System.NotSupportedException"></exception>
		public void Open(string indexPath)
		{
			throw new NotSupportedException();
		}

        /// <summary>
        /// 打开指定的文件夹为搜索器的数据源.
        /// </summary>
        /// <param name="dir">一个指定的文件夹</param>
        /// <exception cref="System.NotSupportedException"></exception>
		public void Open(IDirectory dir)
		{
			throw new NotSupportedException();
		}
		#region 搜索操作
        /// <summary>
        /// 获取文档搜索结果
        /// </summary>
        /// <param name="query">搜索表达式</param>
        /// <returns>根据表达式搜索匹配的记录</returns>
        public Hits Search(Query query)
        {
            return Search(query, -1);
        }

        /// <summary>
        /// 搜索指定的查询，计算输出的相关性分数
        /// </summary>
        /// <param name="query">一个指定的查询对象</param>
        /// <param name="resultCount">指定的返回结果数量，-1为不限制</param>
        /// <returns>含有相关性分数结果集</returns>
        public Hits Search(Query query, int resultCount)
        {
            // The Query overloads default to ScoreSorter and no filter; -1 means no limit.
            return Search(query, new DefaultScorer(), null, new ScoreSorter(), resultCount);
        }

        /// <summary>
		/// 搜索指定的查询
		/// </summary>
		/// <param name="query">一个指定的查询对象.</param>
		/// <param name="scorer">指定的打分器.</param>
		/// <returns>含有相关性分数结果集</returns>
		public Hits Search(Query query, IHitsScorer scorer)
		{
			return Search(query, scorer, -1);
		}

        /// <summary>
        /// 搜索指定的查询，计算输出的相关性分数
        /// </summary>
        /// <param name="query">一个指定的查询对象</param>
        /// <param name="scorer">一个指定的打分器</param>
        /// <param name="resultCount">指定的返回结果数量，-1为不数量限制</param>
        /// <returns>一个含有打分的结果集</returns>
        public Hits Search(Query query, IHitsScorer scorer, int resultCount)
		{
			return Search(query, scorer, null, new ScoreSorter(), resultCount);
		}

        /// <summary>
        /// 使用指定的打分器搜索并返回经过过滤器的结果集
        /// </summary>
        /// <param name="query">搜索表达式</param>
        /// <param name="scorer">指定的打分器</param>
        /// <param name="filter">指定的过滤器</param>
        /// <returns>含有相关性分数的结果集</returns>
        public Hits Search(Query query, IHitsScorer scorer, IHitsFilter filter) {
            return Search(query, scorer, filter, -1);
        }
        
        /// <summary>
        /// 搜索并返回经过指定的过滤器的结果集
        /// </summary>
        /// <param name="query">搜索表达式</param>
        /// <param name="scorer">指定的打分器</param>
        /// <param name="filter">指定的过滤器</param>
        /// <param name="resultCount">指指定的结果数量，-1为不限制</param>
        /// <returns>含有相关性分数的结果集</returns>
        public Hits Search(Query query, IHitsScorer scorer, IHitsFilter filter, int resultCount) {
            return Search(query, scorer, filter, new ScoreSorter(), resultCount);
        }

        /// <summary>
        /// 根据指定的打分器,过滤器,排序器，返回结果集
        /// </summary>
        /// <param name="query">搜索表达式</param>
        /// <param name="scorer">指定的打分器</param>
        /// <param name="filter">指定的过滤器</param>
        /// <param name="sorter">指定的排序器</param>
        /// <returns>含有相关性分数的结果集</returns>
        public Hits Search(Query query, IHitsScorer scorer, IHitsFilter filter, IHitsSorter sorter) {
            return Search(query, scorer, filter, sorter, -1);
        }

        /// <summary>
		/// 搜索并返回经过过滤以及排序的结果集
		/// </summary>
		/// <param name="query">一个指定的查询对象.</param>
		/// <param name="scorer">一个指定的打分器.</param>
		/// <param name="filter">一个指定的过滤器.</param>
		/// <param name="sorter">一个指定的排序器.</param>
		/// <returns>返回一个含有相关性分数的结果集</returns>
		public Hits Search(Query query, IHitsScorer scorer, IHitsFilter filter, IHitsSorter sorter, int resultCount)
		{
			Hits hits = new Hits();
			for(int i=0;i<searchers.Count;i++)
			{
				// Each index is searched with the scorer only. Sorting, filtering and the count
				// limit run once on the merged set, so no index's hits are cut before they are
				// ranked against the others.
				Hits temphits = searchers[i].Search(query,scorer);
				hits.OriginalCount += temphits.OriginalCount;
				// Times are added because the indexes are searched one after another.
				hits.SearchTime += temphits.SearchTime;
				foreach(var hitdoc in temphits.HitDocs)
				{
					// i is the position in the sorted list, and SelectDoc uses it to route back.
					// The list must not be reordered once hits exist.
					hits.HitDocs.Add(new MultiSearchHitDoc(i,hitdoc));
				}
			}
			// Sorting runs before filtering and the cut runs last, so the kept hits are the first
			// resultCount survivors in sorted order. With a null sorter the merge order stays: all
			// hits of index 0, then index 1, and so on.
			if(sorter != null)
				sorter.Sort(hits);
			if(filter != null)
				filter.Filter(hits);
			// Any negative count means no limit and 0 empties the list. For example, 25 hits with
			// resultCount 10 removes 15 hits starting at position 10.
			if(resultCount >= 0 && hits.Count > resultCount)
				hits.HitDocs.RemoveRange(resultCount,hits.Count - resultCount);
			return hits;
		}
		#endregion
		#region 根据一个查询字符串搜索
        /// <summary>
        /// 搜索一个指定的查询字符串
        /// </summary>
        /// <param name="queryString">指定的查询表达式</param>
        /// <returns>搜索后的结果集</returns>
        public Hits Search(string queryString)
        {
            return Search(queryString, null);
        }

        /// <summary>
        /// 搜索一个指定的查询字字符串，并指定的分词器
        /// </summary>
        /// <param name="queryString">查询表达式</param>
        /// <param name="analyzer">指定分词器</param>
        /// <returns>搜索后的结果集</returns>
        public Hits Search(string queryString, IAnalyzer analyzer)
        {
            return Search(queryString, analyzer, null);
        }

        /// <summary>
        /// 根据指定的<paramref name="scorer"/>搜索一个指定的查询字字符串，并指定的过滤器进行
        /// </summary>
        /// <param name="queryString">查询表达式</param>
        /// <param name="analyzer">指定分词器</param>
        /// <param name="scorer">指定的打分器</param>
        /// <param name="filter">指定的过滤器</param>
        /// <returns>返回搜索结果</returns>
        public Hits Search(string queryString, IAnalyzer analyzer, IHitsScorer scorer, IHitsFilter filter) {
            return Search(queryString, analyzer, scorer, filter, null);
        }

        public Hits Search(string queryString, IAnalyzer analyzer, IHitsScorer scorer, IHitsFilter filter, int resultCount) {
            // Like the Query overloads, this path defaults to ScoreSorter before the cut.
            return Search(queryString, analyzer, scorer, filter, new ScoreSorter(), resultCount);
        }
        public Hits Search(string queryString, IAnalyzer analyzer, IHitsScorer scorer, IHitsFilter filter, IHitsSorter sorter) {
            // int.MaxValue leaves every hit in place, the same as -1.
            return Search(queryString, analyzer, scorer, filter, sorter, int.MaxValue);
        }
        /// <summary>
		/// 使用指定的分词器,打分器,和过滤器搜索一个指定的查询字符串
		/// </summary>
		/// <param name="queryString">一个指定的查询表达式.</param>
		/// <param name="analyzer">指定的分词器.</param>
		/// <param name="scorer">指定的搜索打分器.</param>
		/// <param name="filter">指定的搜索过滤器.</param>
		/// <param name="sorter">指定的搜索排序器.</param>
		/// <returns>返回含有相关性分数的结果集</returns>
		public Hits Search(string queryString,IAnalyzer analyzer,IHitsScorer scorer,IHitsFilter filter,IHitsSorter sorter, int resultCount)
		{	
			// The query text goes through the ANTLR lexer and parser. The parser gets the first
			// index's sample document and the analyzer, which is null on the overloads that take
			// none.
			ICharStream input = new ANTLRStringStream(queryString);
			QueryLexer lexer = new QueryLexer(input);
			CommonTokenStream tokens = new CommonTokenStream(lexer);
			QueryParser parser = new QueryParser(tokens);
			parser.SampleDoc = SelectDoc();
			parser.Analyzer = analyzer;
			var value= parser.query();
			// value.value is the Query built by the query rule.
			return Search(value.value,scorer,filter,sorter,resultCount);
		}

        /// <summary>
        /// 使用指定的分词器搜索一个指定的查询字符串
        /// </summary>
        /// <param name="queryString">一个指定的查询表达式.</param>
        /// <param name="analyzer">指定的分词器.</param>
        /// <param name="resultCount">指定的结果数限制</param>
        /// <returns>返回含有相关性分数的结果集</returns>
		public Hits Search(string queryString,IAnalyzer analyzer,int resultCount)
		{
			return Search(queryString,analyzer,null,resultCount);
		}

        /// <summary>
        /// 使用指定的分词器和打分器搜索一个指定的查询字符串
        /// </summary>
        /// <param name="queryString">一个指定的查询表达式.</param>
        /// <param name="analyzer">指定的分词器.</param>
        /// <param name="scorer">指定的搜索打分器.</param>
        /// <returns>返回含有相关性分数的结果集</returns>
		public Hits Search(string queryString,IAnalyzer analyzer,IHitsScorer scorer)
		{
			return Search(queryString,analyzer,scorer,null);
		}

        /// <summary>
        /// 使用指定的分词器和打分器搜索一个指定的查询字符串
        /// </summary>
        /// <param name="queryString">一个指定的查询表达式.</param>
        /// <param name="analyzer">指定的分词器.</param>
        /// <param name="scorer">指定的搜索打分器.</param>
        /// <param name="resultCount">指定的结果数限制</param>
        /// <returns>返回含有相关性分数的结果集</returns>
        public Hits Search(string queryString, IAnalyzer analyzer, IHitsScorer scorer, int resultCount) {
            return Search(queryString, analyzer, scorer, null,resultCount);
        }
		#endregion
		#region 根据文档编号搜索
        /// <summary>
        /// 取一个自然条件的文档
        /// </summary>
        /// <returns>一个文档</returns>
        public Document SelectDoc()
        {
            // Uses the first searcher after sorting; an empty list throws
            // ArgumentOutOfRangeException.
            return searchers[0].SelectDoc();
        }

        /// <summary>
        /// 根据一个触击器结果取一个文档对象
        /// </summary>
        /// <param name="doc">命中文档对象.</param>
        /// <returns>在索引中对应的文档对象</returns>
        /// <exception cref="System.ArgumentException">HitDoc类型不是一个合法的查询类型</exception>
        public Document SelectDoc(HitDoc doc)
        {
            if(doc is MultiSearchHitDoc)
            {
                var mhitdoc = doc as MultiSearchHitDoc;
                // An index id outside the list yields null rather than an exception; only a hit of
                // another type throws.
                if(mhitdoc.IndexId < 0 || mhitdoc.IndexId >= searchers.Count)
                    return null;
                // The wrapping hit itself is passed on to the chosen searcher.
                return searchers[mhitdoc.IndexId].SelectDoc(doc);
            }
            throw new ArgumentException("the hitdoc is not a MultiSearchHitDoc type" );
        }

        /// <summary>
        /// 根据一个触击器结果取一个文档对象，并指定要取的字段名称
        /// </summary>
        /// <param name="doc">命中文档对象.</param>
        /// <param name="fieldnames">指定的字段名称的数组.</param>
        /// <returns>在索引中对应的文档对象,并包含指定的字段</returns>
        /// <exception cref="System.ArgumentException">HitDoc类型不是一个合法查询类型</exception>
        public Document SelectDoc(HitDoc doc, string[] fieldnames)
        {
            IFormatter formatter = new PartialDocumentFormatter(fieldnames);
            if(doc is MultiSearchHitDoc)
            {
                var mhitdoc = doc as MultiSearchHitDoc;
                if(mhitdoc.IndexId < 0 || mhitdoc.IndexId >= searchers.Count)
                    return null;
                return searchers[mhitdoc.IndexId].SelectDoc(doc,fieldnames);
            }
            throw new ArgumentException("the hitdoc is not a MultiSearchHitDoc type");
        }

        /// <summary>
        /// 取一个命中文档的数组
        /// </summary>
        /// <param name="docs">命中文档对象的数组.</param>
        /// <returns>包含一个文档对象的列表</returns>
        public List<Document> SelectDoc(HitDoc[] docs)
        {
            List<Document> result = new List<Document>();
            foreach(HitDoc doc in docs)
            {
                // A null entry is added for a hit with an out-of-range index id, and a hit of
                // another type aborts the whole call.
                result.Add(SelectDoc(doc));
            }
            return result;
        }

        /// <summary>
        /// 取一个命中文档的数组
        /// </summary>
        /// <param name="docs">一个命中文档对象的数组</param>
        /// <param name="fieldnames">要选择的字段</param>
        /// <returns>包含文档的列表</returns>
        /// <exception cref="System.ArgumentException">HitDoc类型不是可用的查询类型</exception>
        public List<Document> SelectDoc(HitDoc[] docs,string[] fieldnames)
        {
            IFormatter formatter = new PartialDocumentFormatter(fieldnames);
            List<Document> result = new List<Document>();
            foreach(HitDoc doc in docs)
            {
                result.Add(SelectDoc(doc,fieldnames));
            }
            return result;
        }

        /// <summary>
        /// 根据一个文档编号获取一个文档对象
        /// </summary>
        /// <param name="docId">文档编号.</param>
        /// <returns>在索引中对应的文档对象</returns>
        /// <exception cref="System.NotSupportedException"></exception>
        public Document SelectDoc(int docId)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// 根据一个文档编号获取文档对象，并指定需要反序列化的字段名称
        /// </summary>
        /// <param name="docId">文档编号.</param>
        /// <param name="fieldnames">指定的字段名称的数组.</param>
        /// <returns>在索引中对应的文档对象,并包含指定的字段</returns>
        /// <exception cref="System.NotSupportedException"></exception>
        public Document SelectDoc(int docId, string[] fieldnames)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// 根据指定的文档编号数组获取文档集合
        /// </summary>
        /// <param name="docIds">文档编号数组</param>
        /// <returns>包含文档对象的列表</returns>
        /// <exception cref="System.NotSupportedException"></exception>
        public List<Document> SelectDoc(int[] docIds)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// 根据指定的文档编号数组获取文档集合，并指定需要反系列化的字段
        /// </summary>
        /// <param name="docIds">文档编号数组</param>
        /// <param name="fieldnames">指定的字段名称的数组.</param>
        /// <returns>包含文档对象的列表</returns>
        /// <exception cref="System.NotSupportedException"></exception>
        public List<Document> SelectDoc(int[] docIds,string[] fieldnames)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// 根据指定的文档编号数组以及字段名称获取字段集合
        /// </summary>
        /// <param name="docIds">文档编号数组</param>
        /// <param name="fieldName">指定的字段名称</param>
        /// <returns>包含字段对象的列表</returns>
        public List<Zendarel.Documents.Field> SelectField(int[] docIds, string fieldName)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// 根据指定的打击器结果数组中的文档以及字段名称获取字段集合
        /// </summary>
        /// <param name="docs">一个命中的文档</param>
        /// <param name="fieldName">指定的字段名称</param>
        /// <returns>包含字段对象的列表</returns>
        public List<Zendarel.Documents.Field> SelectField(HitDoc[] docs, string fieldName)
        {
            List<Field> fields = new List<Field>();
            foreach(HitDoc doc in docs)
            {
                // Reads through the hit's own GetDoc, so no index id or type check is made here.
                fields.Add(doc.GetDoc().GetField(fieldName));
            }
            return fields;
        }

        /// <summary>
        /// 根据文档编号以及字段名称获取一个字段对象
        /// </summary>
        /// <param name="docId">文档编号</param>
        /// <param name="fieldname">指定的字段名称</param>
        /// <returns>文档的一个指定字段对象</returns>
        public Zendarel.Documents.Field SelectField(int docId, string fieldname)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// 从一个命中的文档对象中根据指定的字段名称获取一个指定的字段对象
        /// </summary>
        /// <param name="doc">一个命中的文档</param>
        /// <param name="fieldname">指定的字段名称</param>
        /// <returns>一个指定的字段对象</returns>
        public Zendarel.Documents.Field SelectField(HitDoc doc, string fieldname)
        {
            return doc.GetDoc().GetField(fieldname);
        }
		#endregion


		#region IComparable 成员

        /// <summary>
        /// 将各索引的文档数进行比较,由小到大排序
        /// </summary>
        /// <param name="obj">一个索引器对象</param>
        /// <returns>比较结果</returns>
		public int CompareTo(object obj)
		{
			// Compares the other searcher's count with this one's. With this at 10 docs and obj at
			// 20 the result is positive, so this sorts after obj. An obj that is not an ISearcher
			// makes the cast null and throws.
			return (obj as ISearcher).DocCount.CompareTo(this.DocCount);
		}

		#endregion

		#region IDisposable 成员

        /// <summary>
        /// 执行与释放或重置非托管资源相关的应用程序定义的任务.
        /// </summary>
        /// <seealso cref="System.IDisposable">接口</seealso>
		public void Dispose()
		{
			// Disposes every child, including those from a caller-supplied list. An exception from
			// one leaves the rest undisposed.
			foreach(var searcher in searchers)
				searcher.Dispose();
		}

		#endregion
	}
}
