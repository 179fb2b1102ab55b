/*
 * Concrete token that keeps its text, line and column in fields, while the type value goes into
 * the base class field type_. The nested creator builds empty instances for code that makes tokens
 * through a TokenCreator.
 */
namespace antlr
{
public class CommonToken : Token
{
	// most tokens will want line, text information
	protected internal int line;
	protected internal string text = null;
	protected internal int col;

	public static readonly CommonTokenCreator Creator = new CommonTokenCreator();

	
	public CommonToken()
	{
	}

	public CommonToken(int t, string txt)
	{
		type_ = t;
		setText(txt);
	}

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
		return "[\"" + getText() + "\",<" + type_ + ">,line=" + line + ",col=" + col + "]";
	}

	public override int getColumn()
	{
		return col;
	}
	
	public override void setColumn(int c)
	{
		col = c;
	}

	public class CommonTokenCreator : TokenCreator
	{
	
		public override string TokenTypeName
		{
			get
			{
				return "antlr.CommonToken";
			}
			
		}
	
		public override IToken Create()
		{
			return new CommonToken();
		}
	}
}
}
