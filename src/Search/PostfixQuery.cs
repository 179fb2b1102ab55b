using System;

namespace Zendarel.Search
{
	/// <summary>
	/// PostfixQuery is a query on a single term.
	/// </summary>
	[Serializable]
	public class PostfixQuery : Query
	{
		private Term _term;

		/// <summary>
		/// Constructs a PostfixQuery for a term.
		/// </summary>
		/// <param name="term"></param>
		public PostfixQuery(Term term) : this(term, 1.0f) { }

		/// <summary>
		/// Constructs a PostfixQuery for a term with a boost factor.
		/// </summary>
		/// <param name="term"></param>
		/// <param name="boost"></param>
		public PostfixQuery(Term term, float boost)
			: base(boost)
		{
			_term = term;
		}

		/// <summary>
		/// Return the internal term
		/// </summary>
		public Term QueryTerm
		{
			get { return _term; }
		}

		internal override Query Clone()
		{
			// The copy shares the same Term object and keeps the boost.
			return new PostfixQuery(_term, this.Boost);
		}

		/// <summary>
		/// Determines whether the specified object is equal to this query.
		/// </summary>
		/// <param name="obj"></param>
		/// <returns></returns>
		public override bool Equals(object obj)
		{
			// Only the term is compared; boost is ignored, and subclasses of PostfixQuery also
			// pass the type check.
			if (obj is PostfixQuery)
			{
				return _term.Equals((obj as PostfixQuery)._term);
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Gets the hash code of object.
		/// </summary>
		/// <returns></returns>
		public override int GetHashCode()
		{
			// The hash depends only on the term's hash, so queries equal under Equals get the same
			// code.
			string code = string.Format("PostfixQuery_{0}", _term.GetHashCode());
			return code.GetHashCode();
		}

		/// <summary>
		/// Convert to string
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			// Unlike the hash code, the text uses the field name and value.
			return string.Format("{0}PostfixQuery_{1}_{2}^{3}", IsNOT ? "!" : "", _term.FieldName, _term.Value, Boost);
		}
	}
}
