/*
 * Leaf of a parse tree holding one token, printed as its text or as a placeholder when no token is
 * held.
 */
using System.Text;

namespace antlr {
/** Parser-generated AST node for representing a token within a tree */
	public class ParseTreeToken : ParseTree {
		protected IToken token;

		public ParseTreeToken(IToken token) {
			this.token = token;
		}

		/// <summary>
		/// A leaf adds its text but no derivation step, so step comes back unchanged.
		/// </summary>
		protected internal override int getLeftmostDerivation(System.Text.StringBuilder buf, int step) {
			buf.Append(' ');
			buf.Append(ToString());
			return step;
		}

		public override string ToString() {
			if (token!=null) {
				string str = token.getText();
				return str;
			}

			return "<missing token>";
		}
	}
	
}
