/*
 * Runs one query across several searchers at once and presents the result as a single search. Each
 * searcher runs on its own thread, and the threads are joined in order. Each hit is wrapped with
 * the position of the searcher that produced it, so later document lookups can go back to that
 * searcher. The searcher list is sorted at construction, so these positions refer to sorted order.
 * Opening and operations keyed by raw document ids throw NotSupportedException, so documents are
 * reached through the wrapped hits instead, and Dispose disposes each child.
 */
using System;
using System.Collections.Generic;
using Zendarel.Analysis;
using Zendarel.Documents;

namespace Zendarel.Search
{
	/// <summary>
	/// 并行搜索，并封装成单一搜索
	/// </summary>
	public class ParallelSearcher : MarshalByRefObject, ISearcher, IComparable, IDisposable
	{
		/// <summary>
		/// Positions in this list are the IndexId stored in each MultiSearchHitDoc, so it must not
		/// be reordered once hits exist.
		/// </summary>
		private List<ISearcher> __searchers;
		
		/// <summary>
		/// 集合Searchers.
		/// </summary>
		public ParallelSearcher(List<ISearcher> searchers)
		{
			// The given list is kept and sorted in place, so the caller's list is reordered too.
			__searchers = searchers;
			__searchers.Sort();
		}
		
		/// <summary>
		/// 集合Searchers.
		/// </summary>
		public ParallelSearcher(ISearcher[] searchers)
		{
			// The array is copied first, so the caller's array keeps its order.
			__searchers = new List<ISearcher>(searchers);
			__searchers.Sort();
		}

		#region ISearcher 成员
		public int MinDocId { get { throw new NotSupportedException(); } }
		public int MaxDocId { get { throw new NotSupportedException(); } }
		public int DocCount {
			get {
				// Sums the child counts in a plain int with no overflow check.
				int count = 0;
				foreach (var searcher in __searchers)
				{
					count += searcher.DocCount;
				}
				return count;
			}
		}
		public DateTime OpenTime { get { throw new NotSupportedException(); } }
		public void Open(string indexPath)
		{
			throw new NotSupportedException();
		}
		
		public void Open(Zendarel.IO.IDirectory dir) {
			throw new NotSupportedException();
		}
		
		public Hits Search(Query query, IHitsScorer scorer, IHitsFilter filter)
		{
			// A result count of -1 means no truncation, because only values of 0 or more trim the
			// hits.
			return Search(query, scorer, filter, -1);
		}

		public Hits Search(Query query, IHitsScorer scorer, IHitsFilter filter, int resultCount)
		{
			return Search(query, scorer, filter, new ScoreSorter(), resultCount);
		}
		
		public Hits Search(Query query, IHitsScorer scorer, IHitsFilter filter, IHitsSorter sorter)
		{
			return Search(query, scorer, filter, sorter, -1);
		}

		public Hits Search(Query query, IHitsScorer scorer, IHitsFilter filter, IHitsSorter sorter, int resultCount)
		{
			// 记录搜索开始时间
			DateTime startDt = DateTime.Now;
			
			// 分发检索线程
			SearcherThread[] ts = new SearcherThread[__searchers.Count];
			for (int i = 0; i < ts.Length; i++) {
				// Each thread gets only the query and the scorer, with the remaining two arguments
				// null; sorting and filtering run once on the merged hits below.
				ts[i] = new SearcherThread(__searchers[i], query, scorer, null, null);
				ts[i].Start();
			}
			
			// 检索线程同步
			for (int i = 0; i < ts.Length; i++) {
				try {
					// Exceptions from Join itself are ignored. A worker's recorded Error is
					// rethrown, and the first one in searcher order aborts the whole search.
					ts[i].Join();
				}
				catch { }
				if (ts[i].Error != null)
					throw ts[i].Error;
			}
			
			// 返回Hits，合并检索结果
			Hits hits = new Hits();
			// For example, searchers returning 3 and 2 hits give 5 wrapped hits, with the first
			// three tagged 0 and the others 1, and OriginalCount is the sum of both.
			for (int i = 0; i < ts.Length; i++) {
				if (ts[i].Result != null) {
					hits.OriginalCount += ts[i].Result.OriginalCount;
					foreach (var hd in ts[i].Result.HitDocs) {
						hits.HitDocs.Add(new MultiSearchHitDoc(i, hd));
					}
				}
			}
			
			// Sorting comes before filtering and truncation, so the kept hits are the top ones
			// that survive the filter.
			if (sorter != null)
				sorter.Sort(hits);
			
			if (filter != null)
				filter.Filter(hits);
			
			// For example, a result count of 10 with 25 hits removes 15 hits starting at index 10.
			if (resultCount >= 0 && hits.Count > resultCount)
				hits.HitDocs.RemoveRange(resultCount, hits.Count - resultCount);

			// The elapsed time covers thread start-up, merging, sorting and filtering.
			hits.SearchTime = DateTime.Now - startDt;
			
			return hits;
		}
		
		public Hits Search(string queryString)
		{
			return Search(queryString, null);
		}

		public Hits Search(string queryString, IAnalyzer analyzer)
		{
			return Search(queryString, analyzer, null);
		}
		
		public Hits Search(string queryString, IAnalyzer analyzer, IHitsScorer scorer, IHitsFilter filter)
		{
			return Search(queryString, analyzer, scorer, filter, null);
		}
		
		public Hits Search(string queryString, IAnalyzer analyzer, IHitsScorer scorer, IHitsFilter filter, int resultCount)
		{
			// Every string-based overload ends here with a null sorter, so unlike the Query
			// overloads their merged hits keep searcher order unless a sorter is given.
			return Search(queryString, analyzer, scorer, filter, null, resultCount);
		}
		
		public Hits Search(string queryString, IAnalyzer analyzer, IHitsScorer scorer, IHitsFilter filter, IHitsSorter sorter)
		{
			return Search(queryString, analyzer, scorer, filter, sorter, int.MaxValue);
		}

		public Hits Search(string queryString, IAnalyzer analyzer, IHitsScorer scorer, IHitsFilter filter, IHitsSorter sorter, int resultCount)
		{
			// 解析搜索字符串
			var stream = new Antlr.Runtime.ANTLRStringStream(queryString);
			var lexer = new Zendarel.Search.Parsers.QueryLexer(stream);
			var tokenStream = new Antlr.Runtime.CommonTokenStream(lexer);
			var parser = new Zendarel.Search.Parsers.QueryParser(tokenStream);
			// The parser's sample document comes from the first searcher, so an empty searcher
			// list fails here with an out-of-range exception.
			parser.SampleDoc = SelectDoc();
			parser.Analyzer = analyzer;
			var qc = parser.query();
			return this.Search(qc.value, scorer, filter, sorter, resultCount);
		}		

		public Hits Search(string queryString, IAnalyzer analyzer, int resultCount)
		{
			return Search(queryString, analyzer, null, resultCount);
		}
		
		public Hits Search(string queryString, IAnalyzer analyzer, IHitsScorer scorer)
		{
			return Search(queryString, analyzer, scorer, null);
		}
		
		public Hits Search(string queryString, IAnalyzer analyzer, IHitsScorer scorer, int resultCount)
		{
			return Search(queryString, analyzer, scorer, null, resultCount);
		}

		public Document SelectDoc()
		{
			return __searchers[0].SelectDoc();
		}
		
		public Hits Search(Query query)
		{
			return Search(query, -1);
		}
		
		public Hits Search(Query query, int resultCount)
		{
			return Search(query, new DefaultScorer(), null, new ScoreSorter(), resultCount);
		}
		
		public Hits Search(Query query, IHitsScorer scorer)
		{
			return Search(query, scorer, -1);
		}
		
		public Hits Search(Query query, IHitsScorer scorer, int resultCount)
		{
			return Search(query, scorer, null, new ScoreSorter(), resultCount);
		}
		
		public Document SelectDoc(HitDoc doc)
		{
			// Only hits wrapped by this class carry an IndexId, and any other HitDoc throws
			// ArgumentException. An IndexId outside the list returns null.
			if (doc is MultiSearchHitDoc)
			{
				var hdoc = doc as MultiSearchHitDoc;
				if (hdoc.IndexId >= 0 && hdoc.IndexId < __searchers.Count)
				{
					var searcher = __searchers[hdoc.IndexId];
					return searcher.SelectDoc(doc);
				}
			}
			else
				throw new ArgumentException(Strings.Get(41246));
			return null;
		}
		
		public Document SelectDoc(HitDoc doc, string[] fieldnames)
		{
			System.Runtime.Serialization.IFormatter formatter = new Zendarel.Documents.Formatters.PartialDocumentFormatter(fieldnames);
			
			if (doc is MultiSearchHitDoc)
			{
				var hdoc = doc as MultiSearchHitDoc;
				if (hdoc.IndexId >= 0 && hdoc.IndexId < __searchers.Count)
				{
					var searcher = __searchers[hdoc.IndexId];
					return searcher.SelectDoc(doc, fieldnames);
				}
			}
			else
				throw new ArgumentException(Strings.Get(41318));
			return null;
		}
		
		public List<Document> SelectDoc(HitDoc[] docs)
		{
			var ds = new List<Document>();
			// Uses one lookup per hit, so the output keeps input order and holds null wherever an
			// IndexId was out of range.
			foreach (var doc in docs)
			{
				ds.Add(this.SelectDoc(doc));
			}
			return ds;
		}
		
		public List<Document> SelectDoc(HitDoc[] docs, string[] fieldnames)
		{
			System.Runtime.Serialization.IFormatter formatter = new Zendarel.Documents.Formatters.PartialDocumentFormatter(fieldnames);
			
			var ds = new List<Document>();
			foreach (var doc in docs)
			{
				ds.Add(this.SelectDoc(doc, fieldnames));
			}
			return ds;
		}
		
		public Document SelectDoc(int docId) {
			throw new NotSupportedException();
		}
		
		public Document SelectDoc(int docId, string[] fieldnames) {
			throw new NotSupportedException();
		}
		
		public List<Document> SelectDoc(int[] docIds) {
			throw new NotSupportedException();
		}
		
		public List<Document> SelectDoc(int[] docIds, string[] fieldnames) {
			throw new NotSupportedException();
		}
		
		public List<Field> SelectField(int[] docIds, string fieldName) {
			throw new NotSupportedException();
		}
		
		public List<Field> SelectField(HitDoc[] docs, string fieldName) {
			var res = new List<Field>();
			// Reads the field through each hit's own GetDoc rather than routing by IndexId.
			foreach (var doc in docs) {
				res.Add(doc.GetDoc().GetField(fieldName));
			}
			return res;
		}
		
		public Field SelectField(int docId, string fieldname) {
			throw new NotSupportedException();
		}
		
		public Field SelectField(HitDoc doc, string fieldname) {
			return doc.GetDoc().GetField(fieldname);
		}
		#endregion

		#region IComparable 成员
		public int CompareTo(object obj)
		{
			return this.MinDocId.CompareTo((obj as ISearcher).MinDocId);
		}

		#endregion

		#region IDisposable 成员
		public void Dispose()
		{
			// Disposes each child searcher; the list itself is left in place.
			foreach (var searcher in __searchers) {
				searcher.Dispose();
			}
		}
		
		#endregion
	}
}
