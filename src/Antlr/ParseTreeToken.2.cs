using System;
using System.Text;

namespace antlr
{
	
	// Class to represent a Token in a parse tree  (usually a leaf node)
	public class ParseTreeToken:ParseTree
	{
		// Don't provide setText, because token text shouldn't be changed this low in the tree.
		protected IToken token;

		public ParseTreeToken(IToken token)
		{
			this.token = token;
		}
		protected internal override int getLeftmostDerivation(StringBuilder buf, int step)
		{
			// A leaf has nothing to expand, so it appends its text after a space and leaves the
			// step count unchanged.
			buf.Append(" ");
			buf.Append(ToString());
			return step;
		}

		public override System.String ToString()
		{
			// A null token prints a placeholder.
			if (token != null)
				return token.getText();
			else
				return "<missing token>";
		}
	}
}
