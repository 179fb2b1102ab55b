namespace antlr {
	/// <summary>
	/// A Token object like CommonToken (from which it is subclassed),
	/// but with the additional facility that tokens can point to the
	/// next/prev token in the hidden token channel.  This is used to
	/// get whitespace, comments, etc.. from hidden channel associated
	/// with a specific token.  By linking the tokens together, we preserve
	/// the normal parser interface (no more token buffer cursor to
	/// fool with!) and still maintain the hidden token information.
	///
	/// Duh..I'm just using nested tokens like COMMENT as children
	/// of the non-hidden tokens.  By definition, a comment that immediately
	/// follows a non-hidden token must be a child as it does not have it's own
	/// separate grammar rule node!  The follow set computed by ANTLR handles
	/// the decision on whether or not to hang a comment on a token.
	///
	/// This class is used in conjunction with an antlr.TokenStreamHiddenTokenFilter
	/// object that will be parsing and filtering a token stream for a Parser.
	/// Simply hook them together.  Replace any CommonToken creators
	/// in your scanner with CommonHiddenStreamToken creator (instance)
	/// and then a normal Token stream interface cooperates with the hidden
	/// stream token filter object to do the left-right linking.  This
	/// is a very efficient mechanism for associating hidden tokens with tokens.
	/// </summary>
	public class CommonHiddenStreamToken : CommonToken, IHiddenStreamToken
	{
		/// <summary>
		/// Shared creator. Lexers feeding a hidden-token filter use this instead of
		/// CommonToken.Creator so every token can carry hidden links.
		/// </summary>
		public static readonly CommonHiddenStreamTokenCreator Creator = new CommonHiddenStreamTokenCreator();
	
		/// <summary>
		/// Same role as CommonToken.CommonTokenCreator, but it builds tokens that can hold hidden
		/// links.
		/// </summary>
		public class CommonHiddenStreamTokenCreator : TokenCreator { // make a static instance somewhere
			public override string TokenTypeName { 
				get { 
					return typeof(CommonHiddenStreamToken).FullName; 
				} 
			}
			public override IToken Create() { return new CommonHiddenStreamToken(); }
		}

		/// <summary>
		/// Both links stay null until something links them. Null means there is no hidden token on
		/// that side.
		/// </summary>
		protected internal IHiddenStreamToken hiddenBefore, hiddenAfter;	// references to hidden tokens

		/// <summary>
		/// Default constructor
		/// </summary>
		public CommonHiddenStreamToken()
		{
		}
		
		/// <summary>
		/// Convenience constructor
		/// </summary>
		public CommonHiddenStreamToken(int t, string txt) : base(t, txt)
		{
		}

		/// <summary>
		/// Convenience constructor
		/// </summary>
		public CommonHiddenStreamToken(string s) : base(s)
		{
		}

		/// <summary>
		/// Get the next non-hidden token after this one
		/// </summary>
		public virtual IHiddenStreamToken getHiddenAfter()
		{
			// Returns whatever setHiddenAfter stored, or null if it was never called.
			return hiddenAfter;
		}

		/// <summary>
		/// Get the hidden tokens preceeding this token
		/// </summary>
		public virtual IHiddenStreamToken getHiddenBefore()
		{
			return hiddenBefore;
		}

		/// <summary>
		/// Set the next invisible token after this one
		/// </summary>
		public virtual void setHiddenAfter(IHiddenStreamToken t)
		{
			// Only this side is linked. The caller must set the matching before-link on t if it
			// wants one.
			hiddenAfter = t;
		}
		
		/// <summary>
		/// Set the hidden token prior to  this one
		/// </summary>
		public virtual void setHiddenBefore(IHiddenStreamToken t)
		{
			hiddenBefore = t;
		}
	}
}
