using collections = antlr.collections;

namespace antlr
{
/// <summary>Units of development: IR
/// <p>
/// Once a rule's IR is free of AST construction code, these
/// methods are not needed.
/// Typically, code is generated to populate an AST as the rule recognizer
/// moves through the grammar. The two AST variables used by rule
/// recognizer code (from the grammar's action) are:
/// <PRE>
/// #tg   ASTPair representing the tree grammar context
/// #out  ASTPair storing the result of the tree grammar
///       rule recognizer
/// </PRE>
/// User actions have been filtered to switch "out = element;" to
/// "ASTPair.out = elment".
/// <p>
/// Typically, the following actions are written to build up
/// a tree:
/// <PRE>
/// ##		= (currentAST.root);
/// #cur        = (currentAST.child);
/// ##.addChild(tmp_ast);	## if RHS is AST node
/// </PRE>
/// These all must be modified to be:
/// <PRE>
/// currentAST.root
/// currentAST.child
/// currentAST.advanceChildToEnd();
/// </PRE>
/// ASTPair is a struct. So, assignment is a value copy. Thus,
/// WARNING: you cannot copy an ASTPair and the write changes to
/// the copy out to the original.
/// <p>
/// <b>Limitations:</b> there is artifical limit of two children. This
/// needs to be generalized to an arbitrary number.
/// </summary>
public struct ASTPair
{
	/// <summary>Make a copy of this ASTPair </summary>
	public ASTPair copy()
	{
		// ASTPair is a struct, so this copy shares the same root and child nodes, not copies of
		// them.
		ASTPair tmp = new ASTPair();
		tmp.root = this.root;
		tmp.child = this.child;
		return tmp;
	}
	
	/// <summary>
	/// Update the child pointer and advance it to the last non-null
	/// sibling.  This is very useful after an action has updated the
	/// 'current' pair.
	/// </summary>
	public void  advanceChildToEnd()
	{
		// A null child is left as it is. Otherwise the child moves along its sibling chain to the
		// last node, so later additions go at the end.
		if (child != null)
		{
			while (child.getNextSibling() != null)
			{
				child = child.getNextSibling();
			}
		}
	}
	
	public override string ToString()
	{
		// A missing root or child prints as "null", so a pair with only a root shows as
		// [text,null].
		string rootText = (root == null)?"null":root.getText();
		string childText = (child == null)?"null":child.getText();
		return "[" + rootText + "," + childText + "]";
	}
	
	/// <summary> Actual root pointer. </summary>
	public collections.AST root;

	/// <summary> Actual child pointer. </summary>
	public collections.AST child;

	private void Clear()
	{
		root = null;
		child = null;
	}
}
}
