namespace antlr
{
	using AST = antlr.collections.AST;

	/*A pair of (tree) pointers, used in the tree-building productions of the
	* parser for readability.
	*/
	public struct ASTPair
	{
		public AST root;	// current root of tree
		public AST child;	// current child to which siblings are added

		// Make sure that child is the last sibling
		public void advanceChildToEnd()
		{
			// A null child means no children yet, so there is nothing to advance.
			if (child != null)
			{
				while (child.getNextSibling() != null)
				{
					child = child.getNextSibling();
				}
			}
		}

		// Copy an ASTPair.  Don't call it clone() because we want type-safety
		public ASTPair copy()
		{
			// ASTPair is a struct, so both references are copied. The AST nodes themselves stay
			// shared.
			ASTPair tmp = new ASTPair();
			tmp.root = root;
			tmp.child = child;
			return tmp;
		}
		
		public override string ToString()
		{
			string r = (root == null) ? "null" : root.getText();
			string c = (child == null) ? "null" : child.getText();
			return "["+r+","+c+"]";
		}
	}
}
