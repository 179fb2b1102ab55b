/*
 * Bundles a query with the scorer, filter, sorter and result count used to run it, as a mutable
 * value object. Equality and hashing both cover all five values, so two instances built from equal
 * parts compare equal and hash alike.
 */
namespace Zendarel.Search
{
	using System;

	public class SearchInfo
	{
		private Query mQuery;
		private IHitsScorer mScorer;
		private IHitsFilter mFilter;
		private IHitsSorter mSorter;
		private int mResultCount;

		public SearchInfo(Query query, IHitsScorer scorer, IHitsFilter filter, IHitsSorter sorter, int resultCount)
		{
			mQuery = query;
			mScorer = scorer;
			mFilter = filter;
			mSorter = sorter;
			mResultCount = resultCount;
		}

		public override bool Equals(object obj)
		{
			if (obj is SearchInfo)
			{
				SearchInfo info = obj as SearchInfo;
				// Two null parts match, a null part against a non-null one does not, and otherwise
				// the part's own Equals decides.
				return (this.Query == null ? info.Query == null : (info.Query != null ? this.Query.Equals(info.Query) : false))
					&& (this.Scorer == null ? info.Scorer == null : (info.Scorer != null ? this.Scorer.Equals(info.Scorer) : false))
					&& (this.Filter == null ? info.Filter == null : (info.Filter != null ? this.Filter.Equals(info.Filter) : false))
					&& (this.Sorter == null ? info.Sorter == null : (info.Sorter != null ? this.Sorter.Equals(info.Sorter) : false))
					&& this.ResultCount == info.ResultCount;
			}
			else
			{
				return false;
			}
		}

		public override int GetHashCode()
		{
			// Each part's hash code, or a fixed marker text when it is null, is joined into one
			// string, and that string's hash is returned.
			string code = string.Format("{0}{1}{2}{3}{4}"
				, this.Query == null ? "Query is null" : this.Query.GetHashCode().ToString()
				, this.Scorer == null ? "Scorer is null" : this.Scorer.GetHashCode().ToString()
				, this.Filter == null ? "Filter is null" : this.Filter.GetHashCode().ToString()
				, this.Sorter == null ? "Sorter is null" : this.Sorter.GetHashCode().ToString()
				, this.ResultCount.GetHashCode()
				);
			return code.GetHashCode();
		}

		/// <summary>
		/// Every setter changes the equality and hash, so an instance should not be altered while
		/// it serves as a dictionary key.
		/// </summary>
		public Query Query
		{
			get { return mQuery; }
			set { mQuery = value; }
		}

		public IHitsScorer Scorer
		{
			get { return mScorer; }
			set { mScorer = value; }
		}

		public IHitsFilter Filter
		{
			get { return mFilter; }
			set { mFilter = value; }
		}

		public IHitsSorter Sorter
		{
			get { return mSorter; }
			set { mSorter = value; }
		}

		public int ResultCount
		{
			get { return mResultCount; }
			set { mResultCount = value; }
		}
	}
}
