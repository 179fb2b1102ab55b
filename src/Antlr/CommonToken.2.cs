namespace antlr {
	/// <summary>
	///  A Token object specific to CSharp and subclassed from antlr.Token
	/// and holds a token with line and column numbers.
	///
	///  CSharp：
	/// <see cref="line"/> and
	/// <see cref="col"/>.
	///
	///
	///  C# 语 言 版 的 Token 对 象 类 , 同 时 也 是 Token 类 的 子 类 ： 它 保 存 了 一 个 标 识 以 及 行 和 列 号 .
	///
	/// </summary>
	public class CommonToken : Token {
	
		// most tokens will want line and text information
		
		public static readonly CommonTokenCreator Creator = new CommonTokenCreator();
	
		/// <summary>
		/// Factory the lexer calls to build tokens of this class without naming it; TokenTypeName
		/// reports the full type name.
		/// </summary>
		public class CommonTokenCreator : TokenCreator {
			public override string TokenTypeName { 
				get {	
					return typeof(CommonToken).FullName; 
				}
			}
			public override IToken Create() { return new CommonToken(); }
		}

		protected internal int line;
		protected internal string text = null;
		protected internal int	col;

		public CommonToken()
		{
		}
		
		public CommonToken(int t, string txt)
		{
			type_ = t;
			setText(txt);
		}
		
		/// <summary>
		/// Sets only the text, so type, line and column stay at zero.
		/// </summary>
		public CommonToken(string s)
		{
			text = s;
		}
		
		public override int getLine()
		{
			return line;
		}

		public override string getText()
		{
			return text;
		}
		
		public override void setLine(int l)
		{
			line = l;
		}

		public override void setText(string s)
		{
			text = s;
		}
		
		public override string ToString()
		{
			// Debug form; text "abc" of type 5 at line 3, column 7 prints as
			// ["abc",<5>,line=3,col=7].
			return "[\"" + getText() + "\",<" + type_ + ">,line=" + line + ",col=" + col + "]";
		}

		/// <summary>
		/// Gets the column property used by the Scanner.
		/// </summary>
		override public int getColumn()
		{
			return col;
		}

		/// <summary>
		/// Sets the column property used by the Scanner.
		/// </summary>
		override public void  setColumn(int c)
		{
			col = c;
		}
	}
}
