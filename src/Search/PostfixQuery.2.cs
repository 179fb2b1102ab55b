namespace Zendarel.Search
{
	using System;

	/// <summary>
	/// PostfixQuery is a special generated class must be processed by EasyQueryParser.<br></br>
	/// According to its definition, the method ToString() must return a string formatted "~FieldName:Value".
	/// </summary>
	[Serializable]
	public class PostfixQuery : Query
	{
		private Term queryTerm;
		
		/// <summary>
		/// Constructs the Query for a single term.
		/// </summary>
		/// <param name="term">The specified term.</param>
		public PostfixQuery(Term term)
			: this(term, 1.0f)
		{ }
		
	    /// <summary>
		///  Constructs the Query for a single term.This Constructor specifies a boost boost value.
		/// </summary>
		/// <param name="term">The specified term.</param>
		/// <param name="boost">The specified boost value.</param>
		public PostfixQuery(Term term, float boost)
			: base(boost)
		{
			queryTerm = term;
		}

        /// <summary>
        /// Returns the term of this query
        /// </summary>
        public Term QueryTerm
        {
            get { return queryTerm; }
        }

	    /// <summary>
		/// Copy self.
		/// </summary>
		/// <returns>A new Query.</returns>
		internal override Query Clone()
		{
			// The clone keeps the boost.
			return new PostfixQuery(queryTerm, Boost);
		}
		
	    /// <summary>
		/// Returns "this.QueryTerm.Equals(inner.QueryTerm)".
		/// </summary>
		/// <param name="obj">A instance of PostfixQuery.</param>
		/// <returns>
		/// True if equal, false if not equal.
		/// </returns>
		public override bool Equals(object obj)
		{
			// Only the term is compared and boost is ignored; null or other types give false.
			if (obj is PostfixQuery)
			{
				return this.queryTerm.Equals((obj as PostfixQuery).queryTerm);
			}
			else
			{
				return false;
			}
		}
		
		/// <summary>
		/// Serves as a hash function for the type.
		/// </summary>
		/// <returns>
		/// The hash code for the current instance.
		/// </returns>
		public override int GetHashCode()
		{
			// Like Equals, the hash ignores boost, so equal queries hash alike.
			string hash = string.Format("PostfixQuery:{0}", queryTerm.GetHashCode());
			return hash.GetHashCode();
		}

	    /// <summary>
		/// Prints the query to a string.
		/// </summary>
		/// <returns>A string with the PostfixQuery that represents this query.</returns>
		public override string ToString()
		{
			// Example: field title with value abc prints ~title:abc.
			string field = string.Format("~{0}:{1}", queryTerm.FieldName, queryTerm.Value);
			return field;
		}
	}
}
