using System;

namespace Zendarel.Search
{
	/// <summary>
	/// Finds the documents holding, in the term's field, keywords that contain the term's value (the index's wildcard lookup).
	/// </summary>
	[Serializable]
	public class WildcardQuery : Query
	{
		private Term _term;

		public WildcardQuery(Term term) : this(term, 1.0f) { }

		public WildcardQuery(Term term, float boost)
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
			return new WildcardQuery(_term, this.Boost);
		}

		public override bool Equals(object obj)
		{
			WildcardQuery other = obj as WildcardQuery;
			return other != null && _term.Equals(other._term);
		}

		public override int GetHashCode()
		{
			return string.Format("WildcardQuery_{0}", _term.GetHashCode()).GetHashCode();
		}

		public override string ToString()
		{
			return string.Format("{0}WildcardQuery_{1}_{2}^{3}", IsNOT ? "!" : "", _term.FieldName, _term.Value, Boost);
		}
	}
}
