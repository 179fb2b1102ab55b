/*
 * Token that also links to hidden tokens on either side, forming a two-way chain through the
 * hiddenBefore and hiddenAfter fields. Its nested creator lets code that builds tokens through a
 * TokenCreator produce this type instead of a plain CommonToken.
 */
namespace antlr
{
public class CommonHiddenStreamToken : CommonToken, IHiddenStreamToken
{
	/// <summary>Return hidden token to left of this token </summary>
	virtual public IHiddenStreamToken getHiddenBefore()
	{
		return hiddenBefore;
	}
	
	/// <summary>Return hidden token to right of this token </summary>
	virtual public IHiddenStreamToken getHiddenAfter()
	{
		return hiddenAfter;
	}
	
	virtual public void  setHiddenAfter(IHiddenStreamToken t)
	{
		hiddenAfter = t;
	}
	
	virtual public void  setHiddenBefore(IHiddenStreamToken t)
	{
		hiddenBefore = t;
	}

	/// <summary>
	/// Both links start null, so a new token has no hidden neighbors until a setter is called.
	/// </summary>
	protected internal IHiddenStreamToken hiddenBefore = null, hiddenAfter = null;

	public static new readonly CommonHiddenStreamTokenCreator Creator = new CommonHiddenStreamTokenCreator();
	

	public CommonHiddenStreamToken() : base()
	{
	}
	
	public CommonHiddenStreamToken(int t, string txt) : base(t, txt)
	{
	}
	public CommonHiddenStreamToken(string s) : base(s)
	{
	}

	public class CommonHiddenStreamTokenCreator : TokenCreator
	{
	
		public override string TokenTypeName
		{
			get
			{
				return "antlr.CommonHiddenStreamToken";
			}
			
		}
	
		public override IToken Create()
		{
			return new CommonHiddenStreamToken();
		}
	}
}
}
