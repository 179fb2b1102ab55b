namespace antlr
{
	/// <summary>This object is a TokenStream that passes through all
	/// tokens except for those that you tell it to discard.
	/// There is no buffering of the tokens.
	/// </summary>
	public class TokenStreamBasicFilter : TokenStream
	{
		/// <summary>The block of ttypes to discard </summary>
		protected internal antlr.collections.impl.BitSet discardMask;
		
		/// <summary>The input stream </summary>
		protected internal TokenStream input;
		
		/// <summary>the constructor </summary>
		public TokenStreamBasicFilter(TokenStream input) : base()
		{
			this.input = input;
			discardMask = new antlr.collections.impl.BitSet();
		}
		
		/// <summary>Discard tokens of this type </summary>
		public virtual void  discard(int ttype)
		{
			// Types accumulate in the existing mask across calls.
			discardMask.add(ttype);
		}
		
		/// <summary>Discard tokens who are in this (binary) set of types. </summary>
		public virtual void  discard(antlr.collections.impl.BitSet mask)
		{
			// The whole mask is replaced rather than merged, so types added earlier with
			// discard(int) no longer apply.
			discardMask = mask;
		}
		
		/// <summary>Lookahead a token, consuming any tokens to be discarded </summary>
		public virtual IToken nextToken()
		{
			IToken tok = input.nextToken();
			// A run of discarded tokens is skipped in one call. A null token from the input ends
			// the loop and is returned as is.
			while (tok != null && discardMask.member(tok.Type))
			{
				tok = input.nextToken();
			}
			return tok;
		}
	}
}
