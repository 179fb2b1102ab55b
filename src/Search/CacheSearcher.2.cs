/*
 * Wraps an index searcher with three caches: query results keyed by an MD5 of the joined query,
 * scorer, filter, sorter and count text; whole documents keyed by id; and single fields keyed by
 * an MD5 of id plus field name. Each lookup checks its cache, calls the base searcher on a miss
 * and stores what it returns. The three cachers are used without null checks, so they must be
 * assigned before searching, selecting or disposing.
 */
namespace Zendarel.Search {
	using System;
	using System.Collections.Specialized;
	using Zendarel.Documents;
	using Zendarel.Helpers;
	using Zendarel.Index;
	using Zendarel.Search.Caches;

	public class CacheSearcher : IndexSearcher {
		private ICacher<string, Hits> queryCacher;
		private ICacher<int, Document> docCacher;
		private ICacher<string, Field> fieldCacher;
		public ICacher<string, Hits> QueryCacher {
			get {
				ICacher<string, Hits> cacher = queryCacher;
				return cacher;
			}
			set =>  queryCacher =  value;
		}
		public ICacher<int, Document> DocCacher {
			get {
				ICacher<int, Document> cacher = docCacher;
				return cacher;
			}
			set =>  docCacher =  value;
		}
		public ICacher<string, Field> FieldCacher {
			get {
				ICacher<string, Field> cacher = fieldCacher;
				return cacher;
			}
			set =>  fieldCacher =  value;
		}
		public CacheSearcher(IQueriable indexer) : base(indexer) {
		}
		public override Hits Search(Query query, IHitsScorer scorer, IHitsFilter filter, IHitsSorter sorter, int resultCount) {
			lock (this) {
				// Two searches share a cached result whenever their parts format to the same
				// concatenated text.
				String key = $"{query}{scorer}{filter}{sorter}{resultCount}";
				key = Md5Helper.GetMd5String(key);
				Hits hits = QueryCacher.Get(key);

				if (hits == null) {
					hits = base.Search(query, scorer, filter, sorter, resultCount);
					QueryCacher.Add(key, hits);
				}

				return hits;
			}
		}
		public override Document SelectDoc(int docId, params string[] fieldnames) {
			lock (this) {
				// Holds the requested field names as a lookup set, with duplicates collapsed.
				HybridDictionary index = new HybridDictionary();

				foreach (string fieldname in fieldnames) {
					if (!index.Contains(fieldname)) index.Add(fieldname, null);
				}

				Document doc;

				lock (this) {
					doc = DocCacher.Get(docId);

					if (doc == null) {
						doc = base.SelectDoc(docId, fieldnames);
						DocCacher.Add(docId, doc);
					}
				}
				if (doc == null) return null;

				// The copy keeps every field of the cached document but blanks unrequested ones,
				// leaving the cached document unchanged; with cached fields title and body and a
				// request for title, body comes back with a null value.
				Document result = new Document(doc.Id) { Boost = doc.Boost };

				foreach (Field field in doc.Fields) {
					if (index.Contains(field.Name)) {
						result.Fields.Add(field);
					}
					else {
						result.Fields.Add(new Field(field.Name, null));
					}
				}

				return result;
			}
		}
		public override Document SelectDoc(int docId) {
			lock (this) {
				Document doc = DocCacher.Get(docId);

				if (doc == null) {
					doc = base.SelectDoc(docId);
					DocCacher.Add(docId, doc);
				}

				return doc;
			}
		}
		public override Field SelectField(int docId, string fieldname) {
			lock (this) {
				String key = $"{docId}{fieldname}";
				key = Md5Helper.GetMd5String(key);
				Document doc = DocCacher.Get(docId);

				// A cached whole document answers the lookup directly, bypassing the field cache.
				if (doc != null) return doc.GetField(fieldname);

				Field field = FieldCacher.Get(key);

				if (field == null) {
					field = base.SelectField(docId, fieldname);
					FieldCacher.Add(key, field);
				}

				return field;
			}
		}
		public override void Dispose() {
			lock (this) {
				QueryCacher.Dispose();
				DocCacher.Dispose();
				FieldCacher.Dispose();
				base.Dispose();
			}
		}
	}
}
