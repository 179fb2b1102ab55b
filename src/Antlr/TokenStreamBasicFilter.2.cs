namespace antlr {
	using System;
	
    using antlr.collections.impl;

	public class TokenStreamBasicFilter : TokenStream
	{
		/// <summary>Discard a token of this type </summary>
		virtual public void discard(int ttype)
		{
			// This adds the type to whichever mask is currently set.
			discardMask.add(ttype);
		}
		/// <summary>Discard a set of token types </summary>
		virtual public void discard(BitSet mask)
		{
			// This replaces the mask with the caller's set, so later discard(int) calls modify
			// that same BitSet.
			discardMask = mask;
		}
		/// <summary>This object is a TokenStream that passes through all
		/// tokens except for those that you tell it to discard.
		/// There is no buffering of the tokens.
		/// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public TokenStreamBasicFilter(TokenStream input)
		{
			this.input = input;
			discardMask = new BitSet();
		}
		/// <summary>Return the next token that is not filtered out </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public virtual IToken nextToken()
		{
			IToken tok = input.nextToken();
			// Discarded tokens are pulled and dropped one after another, and a null token from the
			// input ends the loop and is returned as is.
			while (tok != null && discardMask.member(tok.Type))
			{
				tok = input.nextToken();
			}
			return tok;
		}
		
		protected internal BitSet discardMask;
		protected internal TokenStream input;
	}
}
