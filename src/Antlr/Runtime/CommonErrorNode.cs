using System;
using IDictionary = System.Collections.IDictionary;
using IList = System.Collections.IList;


using Stream = System.IO.Stream;
using TextReader = System.IO.TextReader;

namespace Antlr.Runtime {
/** A node representing erroneous token range in token stream */
[Serializable]
public class CommonErrorNode : Antlr.Runtime.Tree.CommonTree {
    public IIntStream input;
    public IToken start;
    public IToken stop;

    [NonSerialized]
    public RecognitionException trappedException;

    public CommonErrorNode(ITokenStream input, IToken start, IToken stop, RecognitionException e) {
        // A null stop, or a stop left of start that is not EOF, is replaced by start, so Text
        // never gets a reversed range.
        if (stop == null ||
             (stop.TokenIndex < start.TokenIndex && stop.Type != Antlr.Runtime.Token.EOF)
           )
        {
            // sometimes resync does not consume a token (when LT(1) is
            // in follow set.  So, stop will be 1 to left to start. adjust.
            // Also handle case where start is the first token and no token
            // is consumed during recovery; LT(-1) will return null.
            stop = start;
        }
        this.input = (IIntStream)input;
        this.start = start;
        this.stop = stop;
        this.trappedException = e;
    }

    /// <summary>
    /// Not nil, so the node is kept as a child rather than having its children spliced into the
    /// parent.
    /// </summary>
    public override bool IsNil { get { return false; } }

    public override int Type { get { return 0; } }

	public override string Text
	{
		get
		{
			string badText = null;
			if ( start is IToken )
            {
                int i = ((IToken)start).TokenIndex;
                int j = ((IToken)stop).TokenIndex;
                // An EOF stop has no usable index, so the range runs to the end of the stream
                // instead.
                if ( ((IToken)stop).Type == Antlr.Runtime.Token.EOF )
                {
                    j = ((ITokenStream)input).Count;
                }
                badText = ((ITokenStream)input).ToString(i, j);
            }
            else if ( start is Antlr.Runtime.Tree.ITree )
            {
                badText = ((Antlr.Runtime.Tree.ITreeNodeStream)input).ToString(start, stop);
            }
            else
            {
                // people should subclass if they alter the tree type so this
                // next one is for sure correct.
                badText = "<unknown>";
            }
			return badText;
		}
	}

    public override String ToString() {
        // In ANTLR, missing and unwanted token exceptions are subclasses of
        // MismatchedTokenException, so they must be tested before it.
        if ( trappedException is MissingTokenException ) {
            return "<missing type: " +
                   ((MissingTokenException)trappedException).MissingType +
                   ">";
        } else if ( trappedException is UnwantedTokenException ) {
            return "<extraneous: " +
                   ((UnwantedTokenException)trappedException).UnexpectedToken +
                   ", resync=" + Text + ">";
        } else if ( trappedException is MismatchedTokenException ) {
            return "<mismatched token: " +
                    trappedException.Token + ", resync=" + Text + ">";
        } else if ( trappedException is NoViableAltException ) {
            return "<unexpected: " +
                   trappedException.Token +
                   ", resync=" + Text + ">";
        }
        return "<error: "+Text+">";
    }
}
}
