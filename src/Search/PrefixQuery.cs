/*
 * Query for keywords in the term's field that start with the term's value, carrying a boost that
 * defaults to 1.
 */
using System;

namespace Zendarel.Search
{
	/// <summary>
	/// Finds the documents holding, in the term's field, keywords that start with the term's value.
	/// </summary>
	[Serializable]
	public class PrefixQuery : Query
	{
		private Term _term;

		public PrefixQuery(Term term) : this(term, 1.0f) { }

		public PrefixQuery(Term term, float boost)
			: base(boost)
		{
			_term = term;
		}

		public Term QueryTerm
		{
			get { return _term; }
		}

		internal override Query Clone()
		{
			return new PrefixQuery(_term, this.Boost);
		}

		public override bool Equals(object obj)
		{
			PrefixQuery other = obj as PrefixQuery;
			// Only the term is compared, so two prefix queries on one term are equal even when
			// their boosts differ.
			return other != null && _term.Equals(other._term);
		}

		public override int GetHashCode()
		{
			// The string carries the type name, so it differs from the one WildcardQuery builds
			// for the same term.
			return string.Format("PrefixQuery_{0}", _term.GetHashCode()).GetHashCode();
		}

		public override string ToString()
		{
			// A term with field title, value ab and boost 2 gives PrefixQuery_title_ab^2, and a
			// leading ! is added when IsNOT is set.
			return string.Format("{0}PrefixQuery_{1}_{2}^{3}", IsNOT ? "!" : "", _term.FieldName, _term.Value, Boost);
		}
	}
}
