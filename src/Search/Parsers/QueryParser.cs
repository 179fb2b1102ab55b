/*
 * Turns a query token stream into a Query object and, alongside it, a tree of the matched tokens.
 * Parsing starts at query(), which joins booleanQuery results left to right with AND or OR.
 * booleanQuery applies an optional NOT to commonQuery, and commonQuery asks the dfa4 predictor to
 * choose a term, prefix, postfix, wildcard, range or regex query, or a parenthesised query that
 * calls query() again. Each leaf rule reads a field name, an operator token and one or two
 * CRITICAL value tokens, then converts the value text through ParseFieldValue, so SampleDoc must
 * be set before parsing; BuildTermQuery also uses Analyzer when one is present. Every rule returns
 * a scope holding its start and stop tokens, a CommonTree and a value, and on a
 * RecognitionException it reports the error, recovers and returns an error-node tree with the
 * value left at its default.
 */
#pragma warning disable 168, 219
#pragma warning disable 162

using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Collections.Generic;


using Antlr.Runtime;
using IList 		= System.Collections.IList;
using ArrayList 	= System.Collections.ArrayList;
using Stack 		= Antlr.Runtime.Collections.StackList;

using IDictionary	= System.Collections.IDictionary;
using Hashtable 	= System.Collections.Hashtable;

using Antlr.Runtime.Tree;

namespace Zendarel.Search.Parsers
{
/// <summary>
/// Recursive-descent parser whose rule methods share one input stream, one recognizer state, one
/// tree adaptor and the SampleDoc and Analyzer settings; callers set SampleDoc, and Analyzer if
/// wanted, before calling query().
/// </summary>
public class QueryParser : Parser
{
    /// <summary>
    /// Display names indexed by token type, so tokenNames[11] is "'='" for T__11 and tokenNames[39]
    /// is "'!'" for T__39; entries 0 to 3 are reserved by the runtime, and error messages read this
    /// table through TokenNames.
    /// </summary>
    public static readonly string[] tokenNames = new string[] {
        "<invalid>",
        "<EOR>",
        "<DOWN>",
        "<UP>",
        "EN",
        "NBR",
        "SYMBOL",
        "CRITICAL",
        "CN",
        "QUOTE",
        "WS",
        "'='",
        "'=<'",
        "'<='",
        "':'",
        "'-'",
        "'*'",
        "':*'",
        "'..'",
        "'TO'",
        "'['",
        "']'",
        "'+'",
        "'::'",
        "':-'",
        "'=~'",
        "'?'",
        "'-?'",
        "'?-'",
        "'('",
        "')'",
        "'||'",
        "'OR'",
        "'|'",
        "'AND'",
        "'&&'",
        "'&'",
        "'&not'",
        "'NOT'",
        "'!'"
    };

    /// <summary>
    /// Token type the stream reports at the end of input; it is outside every range test below, so
    /// it ends loops such as the one in query().
    /// </summary>
    public const int EOF = -1;
    /// <summary>
    /// EN, NBR and SYMBOL must keep the consecutive numbers 4 to 6, because fieldName accepts a
    /// name token with a single range test from EN to SYMBOL.
    /// </summary>
    public const int EN = 4;
    public const int NBR = 5;
    public const int SYMBOL = 6;
    public const int CRITICAL = 7;
    public const int CN = 8;
    public const int QUOTE = 9;
    public const int WS = 10;
    /// <summary>
    /// Literal token types whose text is listed at the same index in tokenNames; several rules test
    /// a consecutive run of them, such as T__11 to T__13 for the term operators or T__31 to T__36
    /// for AND and OR, so their order and numbers must stay in step with those tests.
    /// </summary>
    public const int T__11 = 11;
    public const int T__12 = 12;
    public const int T__13 = 13;
    public const int T__14 = 14;
    public const int T__15 = 15;
    public const int T__16 = 16;
    public const int T__17 = 17;
    public const int T__18 = 18;
    public const int T__19 = 19;
    public const int T__20 = 20;
    public const int T__21 = 21;
    public const int T__22 = 22;
    public const int T__23 = 23;
    public const int T__24 = 24;
    public const int T__25 = 25;
    public const int T__26 = 26;
    public const int T__27 = 27;
    public const int T__28 = 28;
    public const int T__29 = 29;
    public const int T__30 = 30;
    public const int T__31 = 31;
    public const int T__32 = 32;
    public const int T__33 = 33;
    public const int T__34 = 34;
    public const int T__35 = 35;
    public const int T__36 = 36;
    public const int T__37 = 37;
    public const int T__38 = 38;
    public const int T__39 = 39;

    #region DFA4

    /// <summary>
    /// Encoded tables for the automaton behind decision 4, the choice among commonQuery's seven
    /// alternatives; the static constructor unpacks them once into the arrays declared below.
    /// </summary>
    private const string DFA4_eotS = "\x9\xFFFF";
    private const string DFA4_eofS = "\x9\xFFFF";
    private const string DFA4_minS = "";
    private const string DFA4_maxS = "";
    private const string DFA4_acceptS = "";
    private const string DFA4_specialS = "\x9\xFFFF\x7D\x3E";

    /// <summary>
    /// Encoded transition rows of the same automaton, unpacked into DFA4_transition by the static
    /// constructor.
    /// </summary>
    static readonly string[] DFA4_transitionS = {
        "\x5\x8\x2\xFFFF\x1\x8\x4\xFFFF\x7\x8\x14\xFFFF\x1\x8",
        "\x1\x1A",
        "",
        "",
        "",
        "",
        "",
        "",
        ""
    };

    /// <summary>
    /// Unpacked forms of the encoded strings above, filled by the static constructor before any
    /// parser instance exists, so every DFA4 instance shares the same read-only tables.
    /// </summary>
    private static readonly short[] DFA4_eot;
    private static readonly short[] DFA4_eof;
    private static readonly char[] DFA4_min;
    private static readonly char[] DFA4_max;
    private static readonly short[] DFA4_accept;
    private static readonly short[] DFA4_special;
    private static readonly short[][] DFA4_transition;

    /// <summary>
    /// Predictor for commonQuery; the six alternatives that are not parenthesised all begin with
    /// the same one-or-more field-name tokens, so the choice can only be made from tokens further
    /// on, which this automaton reads ahead to.
    /// </summary>
    protected class DFA4 : DFA
    {
    	/// <summary>
    	/// Binds the shared static tables to one recognizer; decisionNumber 4 is the number that
    	/// identifies this decision in prediction errors.
    	/// </summary>
    	public DFA4(BaseRecognizer recognizer)
    	{
    		this.recognizer = recognizer;
    		this.decisionNumber = 4;
    		this.eot = DFA4_eot;
    		this.eof = DFA4_eof;
    		this.min = DFA4_min;
    		this.max = DFA4_max;
    		this.accept = DFA4_accept;
    		this.special = DFA4_special;
    		this.transition = DFA4_transition;
    	}

    	/// <summary>
    	/// Text used in error messages when no alternative of commonQuery fits the input.
    	/// </summary>
    	public override string Description
    	{
    		get { return "111:1: commonQuery returns [Query value] : (termQuery | prefixQuery | postfixQuery | wildcardQuery | rangeQuery | regexQuery | '(' query ')' );"; }
    	}

    }

    #endregion

    /// <summary>
    /// Creates every tree node, nil root and error node; the Tree setters of the return scopes cast
    /// to CommonTree, so any adaptor put here must produce CommonTree nodes.
    /// </summary>
    protected ITreeAdaptor adaptor;

    /// <summary>
    /// The adaptor and the predictor are both created here, so every rule method can rely on them
    /// from the first call.
    /// </summary>
    public QueryParser(ITokenStream input, RecognizerSharedState state)
    	: base(input, state) {
        adaptor = new CommonTreeAdaptor();
        InitializeCyclicDFAs();
    }

    /// <summary>
    /// Creates the commonQuery predictor; commonQuery calls dfa4.Predict without a null check, so
    /// this must run before any rule method, which the constructor ensures.
    /// </summary>
    private void InitializeCyclicDFAs()
    {
        this.dfa4 = new DFA4(this);
    }

    /// <summary>
    /// Lets a caller replace the node factory; change it before parsing, since nodes of a type
    /// other than CommonTree make the return scopes' Tree setters throw InvalidCastException.
    /// </summary>
    public ITreeAdaptor TreeAdaptor
    {
    	get { return adaptor; }
    	set { adaptor = value;}
    }

    /// <summary>
    /// Hands the display-name table to the base recognizer for its messages.
    /// </summary>
    override public string[] TokenNames {
		get { return QueryParser.tokenNames; }
    }

    /// <summary>
    /// Grammar source name that the runtime includes in its messages.
    /// </summary>
    override public string GrammarFileName {
		get { return "E:\\intelligent-recruitment-system\\add-ins\\download\\ztkcj\\z.xnjs\\Zendarel.Client-master\\Zendarel.Client-master\\Zendarel.Search\\Parsers\\Query.g"; }
    }


    /// <summary>
    /// One predictor serves every commonQuery call, including the nested calls made for
    /// parentheses.
    /// </summary>
    protected DFA4 dfa4;

    /// <summary>
    /// Backing field for SampleDoc; its fields supply the target type for each parsed value.
    /// </summary>
    private Zendarel.Documents.Document sampleDoc;

    /// <summary>
    /// Must be set before any leaf query is parsed; ParseFieldValue reads it and the found field's
    /// Value without checks, so a null document or a null field value raises a
    /// NullReferenceException, which the rule methods do not catch because they only catch
    /// RecognitionException.
    /// </summary>
    public Zendarel.Documents.Document SampleDoc
    {
        get => sampleDoc;
        set => sampleDoc = value;
    }

    /// <summary>
    /// Optional; while it is null, term values are kept whole instead of being split into keywords.
    /// </summary>
    private Zendarel.Analysis.IAnalyzer analyzer;

    /// <summary>
    /// Read only by BuildTermQuery; the prefix, postfix, wildcard, range and regex rules ignore it.
    /// </summary>
    public Zendarel.Analysis.IAnalyzer Analyzer
    {
        get => analyzer;
        set => analyzer = value;
    }

    /// <summary>
    /// Runs once, before the first QueryParser is built, so the unpacked tables already exist when
    /// the constructor creates DFA4.
    /// </summary>
    static QueryParser() {
        DFA4_eot = DFA.UnpackEncodedString(DFA4_eotS);
        DFA4_eof = DFA.UnpackEncodedString(DFA4_eofS);
        DFA4_min = DFA.UnpackEncodedStringToUnsignedChars(DFA4_minS);
        DFA4_max = DFA.UnpackEncodedStringToUnsignedChars(DFA4_maxS);
        DFA4_accept = DFA.UnpackEncodedString(DFA4_acceptS);
        DFA4_special = DFA.UnpackEncodedString(DFA4_specialS);
        DFA4_transition = DFA.UnpackEncodedStringArray(DFA4_transitionS);
    }

    #region Rule return scopes start

    #region fieldName_return

    /// <summary>
    /// Every return scope follows this shape: Start and Stop mark the first and last consumed
    /// tokens, which callers turn back into text with input.ToString(Start, Stop), and Tree holds
    /// the rule's node.
    /// </summary>
    public class fieldName_return : ParserRuleReturnScope {
        private CommonTree tree;
        override public object Tree
        {
        get { return tree; }
        // The cast throws InvalidCastException for any tree object that is not a CommonTree.
        set { tree = (CommonTree)value; }
        }

    };

    #endregion

    #region fieldValue_return

    public class fieldValue_return : ParserRuleReturnScope {
        private CommonTree tree;
        override public object Tree
        {
        get { return tree; }
        set { tree = (CommonTree)value; }
        }

    };

    #endregion

    #region termQuery_return

    public class termQuery_return : ParserRuleReturnScope {
        /// <summary>
        /// Remains null when the rule fails with a RecognitionException, because the catch block
        /// sets only Tree; callers then pass that null on.
        /// </summary>
        public Query value;
        private CommonTree tree;
        override public object Tree
        {
        get { return tree; }
        set { tree = (CommonTree)value; }
        }

    };

    #endregion

    #region rangeQuery_return

    public class rangeQuery_return : ParserRuleReturnScope {
        public Query value;
        private CommonTree tree;
        override public object Tree
        {
        get { return tree; }
        set { tree = (CommonTree)value; }
        }

    };

    #endregion

    #region prefixQuery_return

    public class prefixQuery_return : ParserRuleReturnScope {
        public Query value;
        private CommonTree tree;
        override public object Tree
        {
        get { return tree; }
        set { tree = (CommonTree)value; }
        }

    };

    #endregion

    #region postfixQuery_return

    public class postfixQuery_return : ParserRuleReturnScope {
        public Query value;
        private CommonTree tree;
        override public object Tree
        {
        get { return tree; }
        set { tree = (CommonTree)value; }
        }

    };

    #endregion

    #region wildcardQuery_return

    public class wildcardQuery_return : ParserRuleReturnScope {
        public Query value;
        private CommonTree tree;
        override public object Tree
        {
        get { return tree; }
        set { tree = (CommonTree)value; }
        }

    };

    #endregion

    #region regexQuery_return

    public class regexQuery_return : ParserRuleReturnScope {
        public Query value;
        private CommonTree tree;
        override public object Tree
        {
        get { return tree; }
        set { tree = (CommonTree)value; }
        }

    };

    #endregion

    #region query_return

    public class query_return : ParserRuleReturnScope {
        /// <summary>
        /// Result of the whole query; when no AND or OR follows, it is the first booleanQuery's
        /// value unchanged.
        /// </summary>
        public Query value;
        private CommonTree tree;
        override public object Tree
        {
        get { return tree; }
        set { tree = (CommonTree)value; }
        }

    };

    #endregion

    #region booleanQuery_return

    public class booleanQuery_return : ParserRuleReturnScope {
        public Query value;
        private CommonTree tree;
        override public object Tree
        {
        get { return tree; }
        set { tree = (CommonTree)value; }
        }

    };

    #endregion

    #region commonQuery_return

    public class commonQuery_return : ParserRuleReturnScope {
        public Query value;
        private CommonTree tree;
        override public object Tree
        {
        get { return tree; }
        set { tree = (CommonTree)value; }
        }

    };

    #endregion

    #region isAnd_return

    public class isAnd_return : ParserRuleReturnScope {
        /// <summary>
        /// True for an AND-type operator token; false both for OR-type tokens and when the rule
        /// fails.
        /// </summary>
        public bool value;
        private CommonTree tree;
        override public object Tree
        {
        get { return tree; }
        set { tree = (CommonTree)value; }
        }

    };

    #endregion

    #region isNot_return

    public class isNot_return : ParserRuleReturnScope {
        /// <summary>
        /// True when a negation token was read; false when the rule fails.
        /// </summary>
        public bool value;
        private CommonTree tree;
        override public object Tree
        {
        get { return tree; }
        set { tree = (CommonTree)value; }
        }

    };

    #endregion

    #endregion


    #region Rules

    #region fieldName

    /// <summary>
    /// Removes the first and last character without checking what they are, so a seven-character
    /// "\"red\"" becomes "red"; a string shorter than two characters makes Substring throw
    /// ArgumentOutOfRangeException.
    /// </summary>
    private string StripQuotes(string a) {
        return a.Substring(1, a.Length - 2);
    }

    /// <summary>
    /// Reads one or more consecutive EN, NBR or SYMBOL tokens and adds each as a child of a nil
    /// root; callers use the stream text from Start to Stop as the field name, so two tokens such
    /// as a SYMBOL then an NBR give one name.
    /// </summary>
    public QueryParser.fieldName_return fieldName()
    {
    	QueryParser.fieldName_return retval = new QueryParser.fieldName_return();
    	retval.Start = input.LT(1);
    	CommonTree root_0 = null;

    	IToken set1 = null;

    	CommonTree set1_tree = null;

        try
        {
        	root_0 = (CommonTree)adaptor.GetNilNode();

        	// Counts matched tokens so the loop can tell an empty name, which is an error, from
        	// the normal end of a name.
        	int cnt1 = 0;
        	while (true)
        	{
        	    int alt1 = 2;
        	    int LA1_0 = input.LA(1);

        	    // Looks at the next token without consuming it; any type from EN to SYMBOL
        	    // continues the name.
        	    if (((LA1_0 >= EN && LA1_0 <= SYMBOL)))
        	    {
        	        alt1 = 1;
        	    }

        	    if (alt1 != 1)
        	    {
        	        // After at least one token, a non-name token ends the rule normally; with none
        	        // read, EarlyExitException reports that a field name is missing.
        	        if (cnt1 >= 1) break;
        	        EarlyExitException eee = new EarlyExitException(1, input);
        	        throw eee;
        	    }

        	    set1=(IToken)input.LT(1);
        	    if ((input.LA(1) >= EN && input.LA(1) <= SYMBOL))
        	    {
        	        input.Consume();
        	        set1_tree = (CommonTree)adaptor.Create(set1);
        	        adaptor.AddChild(root_0, set1_tree);
        	        // Leaves error-recovery mode after a successful match, so later errors are
        	        // reported again.
        	        state.errorRecovery = false;
        	    }
        	    else
        	    {
        	        MismatchedSetException mse = new MismatchedSetException(null, input);
        	        throw mse;
        	    }
        	    cnt1++;
        	}

            // LT(-1) is the last consumed token, here the final name token.
            retval.Stop = input.LT(-1);

            // RulePostProcessing reduces a nil root with one child to that child; with several
            // children the nil root stays as a flat list of the name tokens.
            retval.Tree = (CommonTree)adaptor.RulePostProcessing(root_0);
            adaptor.SetTokenBoundaries(retval.Tree, (IToken) retval.Start, (IToken) retval.Stop);
        }
        catch (RecognitionException re)
        {
            // Reports the error, skips ahead in the stream and returns an error node covering the
            // tokens tried; Stop is never set on this path, so it stays null.
            ReportError(re);
            Recover(input,re);
    	retval.Tree = (CommonTree)adaptor.ErrorNode(input, (IToken) retval.Start, input.LT(-1), re);
        }
        return retval;

    }
    #endregion

    #region fieldValue

    /// <summary>
    /// Accepts exactly one CRITICAL token; every leaf query reads its values through this rule, so
    /// a value's text is always the text of that single token.
    /// </summary>
    public QueryParser.fieldValue_return fieldValue()
    {
    	QueryParser.fieldValue_return retval = new QueryParser.fieldValue_return();
    	retval.Start = input.LT(1);
    	CommonTree root_0 = null;

    	IToken CRITICAL2 = null;

    	CommonTree CRITICAL2_tree = null;

        try
        {
        	root_0 = (CommonTree)adaptor.GetNilNode();

        	// Match consumes the expected token or throws a RecognitionException, using the follow
        	// set for single-token recovery.
        	CRITICAL2=(IToken)Match(input,CRITICAL,FOLLOW_CRITICAL_in_fieldValue67);
        	CRITICAL2_tree = (CommonTree)adaptor.Create(CRITICAL2);
        	adaptor.AddChild(root_0, CRITICAL2_tree);

            // The value rule consumes one token, so Stop equals Start on success.
            retval.Stop = input.LT(-1);

            retval.Tree = (CommonTree)adaptor.RulePostProcessing(root_0);
            adaptor.SetTokenBoundaries(retval.Tree, (IToken) retval.Start, (IToken) retval.Stop);
        }
        catch (RecognitionException re)
        {
            ReportError(re);
            Recover(input,re);
    	retval.Tree = (CommonTree)adaptor.ErrorNode(input, (IToken) retval.Start, input.LT(-1), re);
        }
        return retval;

    }
    #endregion

    #region termQuery

    /// <summary>
    /// Gives the value text the runtime type of the same-named field's current value in SampleDoc;
    /// if that field holds an int, "42" is passed to ParseValue along with typeof(int), and a value
    /// that does not fit the type fails inside the conversion helper.
    /// </summary>
    private object ParseFieldValue(string a, string b) {
        Zendarel.Documents.Field findField = SampleDoc.GetField(a);
        return Zendarel.Helpers.ObjectConverter.ParseValue(findField.Value.GetType(), b);
    }

    /// <summary>
    /// Builds the query for the '=', '=&lt;' and '&lt;=' operators: the value is stripped of its
    /// first and last characters, then either each analyzer keyword becomes a TermQuery joined onto
    /// Query.Empty with &amp;, or, without an analyzer, the whole stripped text becomes one
    /// TermQuery.
    /// </summary>
    private Query BuildTermQuery(string a, string b) {
        b = StripQuotes(b);
        // If the analyzer yields no keywords, this starting value is returned unchanged.
        Query value = Query.Empty;
        if (Analyzer != null) {
            // The using block disposes the token stream even when a conversion throws part-way
            // through.
            using (Zendarel.Analysis.ITokenStream stream = Analyzer.GetTokenStream(b)) {
                while (stream.Next()) {
                    string term = stream.Current.Keyword;
                    // For field title and value text "red car", an analyzer yielding red and car
                    // gives Query.Empty & title:red & title:car, with each keyword converted
                    // through ParseFieldValue separately.
                    value &= new TermQuery(new Term(a, ParseFieldValue(a, term)));
                }
            }
        } else {
            value = new TermQuery(new Term(a, ParseFieldValue(a, b)));
        }
        return value;
    }

    /// <summary>
    /// Matches fieldName, one operator from T__11 to T__13, then fieldValue; the operator token is
    /// not consulted, so all three operators build the same TermQuery.
    /// </summary>
    public QueryParser.termQuery_return termQuery()
    {
    	QueryParser.termQuery_return retval = new QueryParser.termQuery_return();
    	retval.Start = input.LT(1);
    	CommonTree root_0 = null;

    	IToken set4 = null;
    	QueryParser.fieldName_return fieldName3 = default(QueryParser.fieldName_return);

    	QueryParser.fieldValue_return fieldValue5 = default(QueryParser.fieldValue_return);


    	CommonTree set4_tree=null;


        try
        {
        	root_0 = (CommonTree)adaptor.GetNilNode();

        	PushFollow(FOLLOW_fieldName_in_termQuery82);
        	fieldName3 = fieldName();
        	// Pops the follow set pushed just before the call; every PushFollow is paired with
        	// this decrement, and dropping one would leave the wrong follow set for later error
        	// recovery.
        	state.followingStackPointer--;
        	adaptor.AddChild(root_0, fieldName3.Tree);

        	set4=(IToken)input.LT(1);
        	if ((input.LA(1) >= T__11 && input.LA(1) <= T__13))
        	{
        	    input.Consume();
        	    set4_tree = (CommonTree)adaptor.Create(set4);
        	    adaptor.AddChild(root_0, set4_tree);
        	    state.errorRecovery = false;
        	}
        	else
        	{
        	    MismatchedSetException mse = new MismatchedSetException(null, input);
        	    throw mse;
        	}

        	PushFollow(FOLLOW_fieldValue_in_termQuery92);
        	fieldValue5 = fieldValue();
        	state.followingStackPointer--;
        	adaptor.AddChild(root_0, fieldValue5.Tree);

        	// Field and value are taken as raw stream text between each sub-rule's Start and Stop;
        	// the value still has its outer characters, which BuildTermQuery removes.
        	string fieldText = fieldName3 != null ? input.ToString((IToken)fieldName3.Start, (IToken)fieldName3.Stop) : null;
        	string valueText = fieldValue5 != null ? input.ToString((IToken)fieldValue5.Start, (IToken)fieldValue5.Stop) : null;
        	retval.value = BuildTermQuery(fieldText, valueText);

            retval.Stop = input.LT(-1);

            retval.Tree = (CommonTree)adaptor.RulePostProcessing(root_0);
            adaptor.SetTokenBoundaries(retval.Tree, (IToken) retval.Start, (IToken) retval.Stop);
        }
        catch (RecognitionException re)
        {
            ReportError(re);
            Recover(input,re);
    	retval.Tree = (CommonTree)adaptor.ErrorNode(input, (IToken) retval.Start, input.LT(-1), re);
        }
        return retval;

    }
    #endregion

    #region rangeQuery

    /// <summary>
    /// Reads fieldName, one operator from T__14 to T__17, then T__18, a low value, T__19, a high
    /// value and T__20, shown in tokenNames as '..', 'TO' and '['; the operator token does not
    /// change the result.
    /// </summary>
    public QueryParser.rangeQuery_return rangeQuery()
    {
    	QueryParser.rangeQuery_return retval = new QueryParser.rangeQuery_return();
    	retval.Start = input.LT(1);
    	CommonTree root_0 = null;

    	IToken set8 = null;
    	IToken string_literal9 = null;
    	IToken string_literal11 = null;
    	IToken char_literal13 = null;
    	QueryParser.fieldName_return fieldName6 = default(QueryParser.fieldName_return);

    	QueryParser.fieldValue_return fieldValue10 = default(QueryParser.fieldValue_return);

    	QueryParser.fieldValue_return fieldValue12 = default(QueryParser.fieldValue_return);


    	CommonTree set8_tree=null;
    	CommonTree string_literal9_tree=null;
    	CommonTree string_literal11_tree=null;
    	CommonTree char_literal13_tree=null;

        try
        {
        	root_0 = (CommonTree)adaptor.GetNilNode();

        	PushFollow(FOLLOW_fieldName_in_rangeQuery115);
        	fieldName6 = fieldName();
        	state.followingStackPointer--;
        	adaptor.AddChild(root_0, fieldName6.Tree);

        	set8=(IToken)input.LT(1);
        	// The operator set T__14 to T__17 matches ':', '-', '*' and ':*' in tokenNames; any
        	// other token raises MismatchedSetException.
        	if ((input.LA(1) >= T__14 && input.LA(1) <= T__17))
        	{
        	    input.Consume();
        	    set8_tree = (CommonTree)adaptor.Create(set8);
        	    adaptor.AddChild(root_0, set8_tree);
        	    state.errorRecovery = false;
        	}
        	else
        	{
        	    MismatchedSetException mse = new MismatchedSetException(null, input);
        	    throw mse;
        	}

        	string_literal9=(IToken)Match(input,T__18,FOLLOW_18_in_rangeQuery127);
        	string_literal9_tree = (CommonTree)adaptor.Create(string_literal9);
        	adaptor.AddChild(root_0, string_literal9_tree);

        	PushFollow(FOLLOW_fieldValue_in_rangeQuery133);
        	fieldValue10 = fieldValue();
        	state.followingStackPointer--;
        	adaptor.AddChild(root_0, fieldValue10.Tree);

        	string_literal11=(IToken)Match(input,T__19,FOLLOW_19_in_rangeQuery135);
        	string_literal11_tree = (CommonTree)adaptor.Create(string_literal11);
        	adaptor.AddChild(root_0, string_literal11_tree);

        	PushFollow(FOLLOW_fieldValue_in_rangeQuery141);
        	fieldValue12 = fieldValue();
        	state.followingStackPointer--;
        	adaptor.AddChild(root_0, fieldValue12.Tree);

        	char_literal13=(IToken)Match(input,T__20,FOLLOW_20_in_rangeQuery143);
        	char_literal13_tree = (CommonTree)adaptor.Create(char_literal13);
        	adaptor.AddChild(root_0, char_literal13_tree);

        	string fieldText = fieldName6 != null ? input.ToString((IToken)fieldName6.Start, (IToken)fieldName6.Stop) : null;
        	string lowText = fieldValue10 != null ? input.ToString((IToken)fieldValue10.Start, (IToken)fieldValue10.Stop) : null;
        	string highText = fieldValue12 != null ? input.ToString((IToken)fieldValue12.Start, (IToken)fieldValue12.Stop) : null;
        	// Both bounds are stripped and converted to the field's type, then paired into a
        	// RangeQuery on the same field; for value texts "\"10\"" and "\"20\"" on a field
        	// holding an int, the terms carry 10 and 20.
        	retval.value = new RangeQuery(new Term(fieldText, ParseFieldValue(fieldText, StripQuotes(lowText))), new Term(fieldText, ParseFieldValue(fieldText, StripQuotes(highText))));

            retval.Stop = input.LT(-1);

            retval.Tree = (CommonTree)adaptor.RulePostProcessing(root_0);
            adaptor.SetTokenBoundaries(retval.Tree, (IToken) retval.Start, (IToken) retval.Stop);
        }
        catch (RecognitionException re)
        {
            ReportError(re);
            Recover(input,re);
    	retval.Tree = (CommonTree)adaptor.ErrorNode(input, (IToken) retval.Start, input.LT(-1), re);
        }
        return retval;

    }
    #endregion

    #region prefixQuery

    /// <summary>
    /// Reads fieldName, one operator from T__21 to T__22 (']' or '+' in tokenNames) and fieldValue,
    /// and builds a PrefixQuery.
    /// </summary>
    public QueryParser.prefixQuery_return prefixQuery()
    {
    	QueryParser.prefixQuery_return retval = new QueryParser.prefixQuery_return();
    	retval.Start = input.LT(1);
    	CommonTree root_0 = null;

    	IToken set15 = null;
    	QueryParser.fieldName_return fieldName14 = default(QueryParser.fieldName_return);

    	QueryParser.fieldValue_return fieldValue16 = default(QueryParser.fieldValue_return);


    	CommonTree set15_tree=null;

        try
        {
        	root_0 = (CommonTree)adaptor.GetNilNode();

        	PushFollow(FOLLOW_fieldName_in_prefixQuery166);
        	fieldName14 = fieldName();
        	state.followingStackPointer--;
        	adaptor.AddChild(root_0, fieldName14.Tree);

        	set15=(IToken)input.LT(1);
        	if ((input.LA(1) >= T__21 && input.LA(1) <= T__22))
        	{
        	    input.Consume();
        	    set15_tree = (CommonTree)adaptor.Create(set15);
        	    adaptor.AddChild(root_0, set15_tree);
        	    state.errorRecovery = false;
        	}
        	else
        	{
        	    MismatchedSetException mse = new MismatchedSetException(null, input);
        	    throw mse;
        	}

        	PushFollow(FOLLOW_fieldValue_in_prefixQuery174);
        	fieldValue16 = fieldValue();
        	state.followingStackPointer--;
        	adaptor.AddChild(root_0, fieldValue16.Tree);

        	string fieldText = fieldName14 != null ? input.ToString((IToken)fieldName14.Start, (IToken)fieldName14.Stop) : null;
        	string valueText = fieldValue16 != null ? input.ToString((IToken)fieldValue16.Start, (IToken)fieldValue16.Stop) : null;
        	// Prefix values never pass through the Analyzer; the whole stripped text becomes one
        	// Term.
        	retval.value = new PrefixQuery(new Term(fieldText, ParseFieldValue(fieldText, StripQuotes(valueText))));

            retval.Stop = input.LT(-1);

            retval.Tree = (CommonTree)adaptor.RulePostProcessing(root_0);
            adaptor.SetTokenBoundaries(retval.Tree, (IToken) retval.Start, (IToken) retval.Stop);
        }
        catch (RecognitionException re)
        {
            ReportError(re);
            Recover(input,re);
    	retval.Tree = (CommonTree)adaptor.ErrorNode(input, (IToken) retval.Start, input.LT(-1), re);
        }
        return retval;

    }
    #endregion

    #region postfixQuery

    /// <summary>
    /// Same steps as prefixQuery, with the operators T__23 to T__24 ('::' or ':-') and a
    /// PostfixQuery as the result.
    /// </summary>
    public QueryParser.postfixQuery_return postfixQuery()
    {
    	QueryParser.postfixQuery_return retval = new QueryParser.postfixQuery_return();
    	retval.Start = input.LT(1);
    	CommonTree root_0 = null;

    	IToken set18 = null;
    	QueryParser.fieldName_return fieldName17 = default(QueryParser.fieldName_return);

    	QueryParser.fieldValue_return fieldValue19 = default(QueryParser.fieldValue_return);


    	CommonTree set18_tree=null;

        try
        {
        	root_0 = (CommonTree)adaptor.GetNilNode();

        	PushFollow(FOLLOW_fieldName_in_postfixQuery197);
        	fieldName17 = fieldName();
        	state.followingStackPointer--;
        	adaptor.AddChild(root_0, fieldName17.Tree);

        	set18=(IToken)input.LT(1);
        	if ((input.LA(1) >= T__23 && input.LA(1) <= T__24))
        	{
        	    input.Consume();
        	    set18_tree = (CommonTree)adaptor.Create(set18);
        	    adaptor.AddChild(root_0, set18_tree);
        	    state.errorRecovery = false;
        	}
        	else
        	{
        	    MismatchedSetException mse = new MismatchedSetException(null, input);
        	    throw mse;
        	}

        	PushFollow(FOLLOW_fieldValue_in_postfixQuery205);
        	fieldValue19 = fieldValue();
        	state.followingStackPointer--;
        	adaptor.AddChild(root_0, fieldValue19.Tree);

        	string fieldText = fieldName17 != null ? input.ToString((IToken)fieldName17.Start, (IToken)fieldName17.Stop) : null;
        	string valueText = fieldValue19 != null ? input.ToString((IToken)fieldValue19.Start, (IToken)fieldValue19.Stop) : null;
        	// The stripped value is converted to the sample field's type before it is wrapped in
        	// the Term.
        	retval.value = new PostfixQuery(new Term(fieldText, ParseFieldValue(fieldText, StripQuotes(valueText))));

            retval.Stop = input.LT(-1);

            retval.Tree = (CommonTree)adaptor.RulePostProcessing(root_0);
            adaptor.SetTokenBoundaries(retval.Tree, (IToken) retval.Start, (IToken) retval.Stop);
        }
        catch (RecognitionException re)
        {
            ReportError(re);
            Recover(input,re);
    	retval.Tree = (CommonTree)adaptor.ErrorNode(input, (IToken) retval.Start, input.LT(-1), re);
        }
        return retval;

    }
    #endregion

    #region wildcardQuery

    /// <summary>
    /// Same steps as prefixQuery, with the operators T__25 to T__26 ('=~' or '?') and a
    /// WildcardQuery as the result.
    /// </summary>
    public QueryParser.wildcardQuery_return wildcardQuery()
    {
    	QueryParser.wildcardQuery_return retval = new QueryParser.wildcardQuery_return();
    	retval.Start = input.LT(1);
    	CommonTree root_0 = null;

    	IToken set21 = null;
    	QueryParser.fieldName_return fieldName20 = default(QueryParser.fieldName_return);

    	QueryParser.fieldValue_return fieldValue22 = default(QueryParser.fieldValue_return);


    	CommonTree set21_tree=null;

        try
        {
        	root_0 = (CommonTree)adaptor.GetNilNode();

        	PushFollow(FOLLOW_fieldName_in_wildcardQuery228);
        	fieldName20 = fieldName();
        	state.followingStackPointer--;
        	adaptor.AddChild(root_0, fieldName20.Tree);

        	set21=(IToken)input.LT(1);
        	if ((input.LA(1) >= T__25 && input.LA(1) <= T__26))
        	{
        	    input.Consume();
        	    set21_tree = (CommonTree)adaptor.Create(set21);
        	    adaptor.AddChild(root_0, set21_tree);
        	    state.errorRecovery = false;
        	}
        	else
        	{
        	    MismatchedSetException mse = new MismatchedSetException(null, input);
        	    throw mse;
        	}

        	PushFollow(FOLLOW_fieldValue_in_wildcardQuery236);
        	fieldValue22 = fieldValue();
        	state.followingStackPointer--;
        	adaptor.AddChild(root_0, fieldValue22.Tree);

        	string fieldText = fieldName20 != null ? input.ToString((IToken)fieldName20.Start, (IToken)fieldName20.Stop) : null;
        	string valueText = fieldValue22 != null ? input.ToString((IToken)fieldValue22.Start, (IToken)fieldValue22.Stop) : null;
        	// The wildcard text is converted to the sample field's type like any other value.
        	retval.value = new WildcardQuery(new Term(fieldText, ParseFieldValue(fieldText, StripQuotes(valueText))));

            retval.Stop = input.LT(-1);

            retval.Tree = (CommonTree)adaptor.RulePostProcessing(root_0);
            adaptor.SetTokenBoundaries(retval.Tree, (IToken) retval.Start, (IToken) retval.Stop);
        }
        catch (RecognitionException re)
        {
            ReportError(re);
            Recover(input,re);
    	retval.Tree = (CommonTree)adaptor.ErrorNode(input, (IToken) retval.Start, input.LT(-1), re);
        }
        return retval;

    }
    #endregion

    #region regexQuery

    /// <summary>
    /// Same steps as prefixQuery, with the operators T__27 to T__28 ('-?' or '?-') and a RegexQuery
    /// as the result.
    /// </summary>
    public QueryParser.regexQuery_return regexQuery()
    {
    	QueryParser.regexQuery_return retval = new QueryParser.regexQuery_return();
    	retval.Start = input.LT(1);
    	CommonTree root_0 = null;

    	IToken set24 = null;
    	QueryParser.fieldName_return fieldName23 = default(QueryParser.fieldName_return);

    	QueryParser.fieldValue_return fieldValue25 = default(QueryParser.fieldValue_return);


    	CommonTree set24_tree=null;

        try
        {
        	root_0 = (CommonTree)adaptor.GetNilNode();

        	PushFollow(FOLLOW_fieldName_in_regexQuery259);
        	fieldName23 = fieldName();
        	state.followingStackPointer--;
        	adaptor.AddChild(root_0, fieldName23.Tree);

        	set24=(IToken)input.LT(1);
        	if ((input.LA(1) >= T__27 && input.LA(1) <= T__28))
        	{
        	    input.Consume();
        	    set24_tree = (CommonTree)adaptor.Create(set24);
        	    adaptor.AddChild(root_0, set24_tree);
        	    state.errorRecovery = false;
        	}
        	else
        	{
        	    MismatchedSetException mse = new MismatchedSetException(null, input);
        	    throw mse;
        	}

        	PushFollow(FOLLOW_fieldValue_in_regexQuery267);
        	fieldValue25 = fieldValue();
        	state.followingStackPointer--;
        	adaptor.AddChild(root_0, fieldValue25.Tree);

        	string fieldText = fieldName23 != null ? input.ToString((IToken)fieldName23.Start, (IToken)fieldName23.Stop) : null;
        	string valueText = fieldValue25 != null ? input.ToString((IToken)fieldValue25.Start, (IToken)fieldValue25.Stop) : null;
        	// The pattern text goes through ParseFieldValue like any other value, so it takes the
        	// sample field's type.
        	retval.value = new RegexQuery(new Term(fieldText, ParseFieldValue(fieldText, StripQuotes(valueText))));

            retval.Stop = input.LT(-1);

            retval.Tree = (CommonTree)adaptor.RulePostProcessing(root_0);
            adaptor.SetTokenBoundaries(retval.Tree, (IToken) retval.Start, (IToken) retval.Stop);
        }
        catch (RecognitionException re)
        {
            ReportError(re);
            Recover(input,re);
    	retval.Tree = (CommonTree)adaptor.ErrorNode(input, (IToken) retval.Start, input.LT(-1), re);
        }
        return retval;

    }
    #endregion

    #region query

    /// <summary>
    /// Parses one booleanQuery, then any number of operator-and-booleanQuery pairs, combining them
    /// strictly from left to right with no precedence between AND and OR.
    /// </summary>
    public QueryParser.query_return query()
    {
    	QueryParser.query_return retval = new QueryParser.query_return();
    	retval.Start = input.LT(1);
    	CommonTree root_0 = null;

    	QueryParser.booleanQuery_return booleanQuery26 = default(QueryParser.booleanQuery_return);

    	QueryParser.booleanQuery_return booleanQuery28 = default(QueryParser.booleanQuery_return);

    	QueryParser.isAnd_return isAnd27 = default(QueryParser.isAnd_return);



        try
        {
        	root_0 = (CommonTree)adaptor.GetNilNode();

        	PushFollow(FOLLOW_booleanQuery_in_query292);
        	booleanQuery26 = booleanQuery();
        	state.followingStackPointer--;
        	adaptor.AddChild(root_0, booleanQuery26.Tree);
        	// The first operand starts the running result; it is null if that operand failed.
        	retval.value = booleanQuery26!=null?booleanQuery26.value:null;

        	while (true)
        	{
        	    int alt2 = 2;
        	    int LA2_0 = input.LA(1);

        	    // The loop continues only while the next token is one of the six AND/OR tokens
        	    // T__31 to T__36; anything else, such as ')' or the end of input, ends the query.
        	    if (((LA2_0 >= T__31 && LA2_0 <= T__36)))
        	    {
        	        alt2 = 1;
        	    }

        	    if (alt2 != 1)
        	    {
        	        break;
        	    }

        	    PushFollow(FOLLOW_isAnd_in_query297);
        	    isAnd27 = isAnd();
        	    state.followingStackPointer--;
        	    adaptor.AddChild(root_0, isAnd27.Tree);

        	    PushFollow(FOLLOW_booleanQuery_in_query303);
        	    booleanQuery28 = booleanQuery();
        	    state.followingStackPointer--;
        	    adaptor.AddChild(root_0, booleanQuery28.Tree);

        	    // The Query & or | operator is applied to the running result and the next operand,
        	    // so a OR b AND c gives (a | b) & c.
        	    if(isAnd27!=null?isAnd27.value:false){retval.value = retval.value & (booleanQuery28!=null?booleanQuery28.value:null);}else{retval.value = retval.value | (booleanQuery28!=null?booleanQuery28.value:null);}
        	}

            retval.Stop = input.LT(-1);

            retval.Tree = (CommonTree)adaptor.RulePostProcessing(root_0);
            adaptor.SetTokenBoundaries(retval.Tree, (IToken) retval.Start, (IToken) retval.Stop);
        }
        catch (RecognitionException re)
        {
            ReportError(re);
            Recover(input,re);
    	retval.Tree = (CommonTree)adaptor.ErrorNode(input, (IToken) retval.Start, input.LT(-1), re);
        }
        return retval;

    }
    #endregion

    #region booleanQuery

    /// <summary>
    /// An optional negation token followed by one commonQuery; only a single negation token is
    /// consumed here.
    /// </summary>
    public QueryParser.booleanQuery_return booleanQuery()
    {
    	QueryParser.booleanQuery_return retval = new QueryParser.booleanQuery_return();
    	retval.Start = input.LT(1);
    	CommonTree root_0 = null;

    	QueryParser.isNot_return isNot29 = default(QueryParser.isNot_return);

    	QueryParser.commonQuery_return commonQuery30 = default(QueryParser.commonQuery_return);



        try
        {
        	root_0 = (CommonTree)adaptor.GetNilNode();

        	int alt3 = 2;
        	int LA3_0 = input.LA(1);

        	// A token from T__37 to T__39 alone selects the optional isNot step; otherwise parsing
        	// goes straight to commonQuery.
        	if (((LA3_0 >= T__37 && LA3_0 <= T__39)))
        	{
        	    alt3 = 1;
        	}

        	if (alt3 == 1)
        	{
        	    PushFollow(FOLLOW_isNot_in_booleanQuery331);
        	    isNot29 = isNot();
        	    state.followingStackPointer--;
        	    adaptor.AddChild(root_0, isNot29.Tree);
        	}

        	PushFollow(FOLLOW_commonQuery_in_booleanQuery334);
        	commonQuery30 = commonQuery();
        	state.followingStackPointer--;
        	adaptor.AddChild(root_0, commonQuery30.Tree);

        	// With a negation the operand is inverted with the Query ! operator; otherwise it
        	// passes through unchanged.
        	if(isNot29!=null?isNot29.value:false){retval.value = !(commonQuery30!=null?commonQuery30.value:null);}else{retval.value = commonQuery30!=null?commonQuery30.value:null;}

            retval.Stop = input.LT(-1);

            retval.Tree = (CommonTree)adaptor.RulePostProcessing(root_0);
            adaptor.SetTokenBoundaries(retval.Tree, (IToken) retval.Start, (IToken) retval.Stop);
        }
        catch (RecognitionException re)
        {
            ReportError(re);
            Recover(input,re);
    	retval.Tree = (CommonTree)adaptor.ErrorNode(input, (IToken) retval.Start, input.LT(-1), re);
        }
        return retval;

    }
    #endregion

    #region commonQuery

    /// <summary>
    /// Picks one of seven alternatives through dfa4 and returns the chosen sub-rule's value;
    /// alternative 7 calls query() between parentheses, which is how nested groups are parsed.
    /// </summary>
    public QueryParser.commonQuery_return commonQuery()
    {
    	QueryParser.commonQuery_return retval = new QueryParser.commonQuery_return();
    	retval.Start = input.LT(1);
    	CommonTree root_0 = null;

    	IToken char_literal38 = null;
    	IToken char_literal40 = null;
    	QueryParser.termQuery_return termQuery31 = default(QueryParser.termQuery_return);

    	QueryParser.prefixQuery_return prefixQuery32 = default(QueryParser.prefixQuery_return);

    	QueryParser.postfixQuery_return postfixQuery33 = default(QueryParser.postfixQuery_return);

    	QueryParser.wildcardQuery_return wildcardQuery34 = default(QueryParser.wildcardQuery_return);

    	QueryParser.rangeQuery_return rangeQuery35 = default(QueryParser.rangeQuery_return);

    	QueryParser.regexQuery_return regexQuery36 = default(QueryParser.regexQuery_return);

    	QueryParser.query_return query37 = default(QueryParser.query_return);


    	CommonTree char_literal38_tree=null;
    	CommonTree char_literal40_tree=null;

        try
        {
            int alt4 = 7;
            // Predict reads ahead and returns the alternative number; when no alternative fits it
            // throws, which lands in the catch below before any tree is built.
            alt4 = dfa4.Predict(input);
            switch (alt4)
            {
                case 1 :
                    {
                    	root_0 = (CommonTree)adaptor.GetNilNode();

                    	PushFollow(FOLLOW_termQuery_in_commonQuery355);
                    	termQuery31 = termQuery();
                    	state.followingStackPointer--;
                    	adaptor.AddChild(root_0, termQuery31.Tree);
                    	// Each case copies the sub-rule's value, which is null if that sub-rule
                    	// failed.
                    	retval.value = termQuery31!=null?termQuery31.value:null;
                    }
                    break;
                case 2 :
                    {
                    	root_0 = (CommonTree)adaptor.GetNilNode();

                    	PushFollow(FOLLOW_prefixQuery_in_commonQuery362);
                    	prefixQuery32 = prefixQuery();
                    	state.followingStackPointer--;
                    	adaptor.AddChild(root_0, prefixQuery32.Tree);
                    	retval.value = prefixQuery32!=null?prefixQuery32.value:null;
                    }
                    break;
                case 3 :
                    {
                    	root_0 = (CommonTree)adaptor.GetNilNode();

                    	PushFollow(FOLLOW_postfixQuery_in_commonQuery369);
                    	postfixQuery33 = postfixQuery();
                    	state.followingStackPointer--;
                    	adaptor.AddChild(root_0, postfixQuery33.Tree);
                    	retval.value = postfixQuery33!=null?postfixQuery33.value:null;
                    }
                    break;
                case 4 :
                    {
                    	root_0 = (CommonTree)adaptor.GetNilNode();

                    	PushFollow(FOLLOW_wildcardQuery_in_commonQuery376);
                    	wildcardQuery34 = wildcardQuery();
                    	state.followingStackPointer--;
                    	adaptor.AddChild(root_0, wildcardQuery34.Tree);
                    	retval.value = wildcardQuery34!=null?wildcardQuery34.value:null;
                    }
                    break;
                case 5 :
                    {
                    	root_0 = (CommonTree)adaptor.GetNilNode();

                    	PushFollow(FOLLOW_rangeQuery_in_commonQuery383);
                    	rangeQuery35 = rangeQuery();
                    	state.followingStackPointer--;
                    	adaptor.AddChild(root_0, rangeQuery35.Tree);
                    	retval.value = rangeQuery35!=null?rangeQuery35.value:null;
                    }
                    break;
                case 6 :
                    {
                    	root_0 = (CommonTree)adaptor.GetNilNode();

                    	PushFollow(FOLLOW_regexQuery_in_commonQuery390);
                    	regexQuery36 = regexQuery();
                    	state.followingStackPointer--;
                    	adaptor.AddChild(root_0, regexQuery36.Tree);
                    	retval.value = regexQuery36!=null?regexQuery36.value:null;
                    }
                    break;
                case 7 :
                    {
                    	root_0 = (CommonTree)adaptor.GetNilNode();

                    	// The parentheses only group: their tokens are kept in the tree but add
                    	// nothing to the value.
                    	char_literal38=(IToken)Match(input,T__29,FOLLOW_29_in_commonQuery397);
                    	char_literal38_tree = (CommonTree)adaptor.Create(char_literal38);
                    	adaptor.AddChild(root_0, char_literal38_tree);

                    	PushFollow(FOLLOW_query_in_commonQuery399);
                    	query37 = query();
                    	state.followingStackPointer--;
                    	adaptor.AddChild(root_0, query37.Tree);

                    	char_literal40=(IToken)Match(input,T__30,FOLLOW_30_in_commonQuery401);
                    	char_literal40_tree = (CommonTree)adaptor.Create(char_literal40);
                    	adaptor.AddChild(root_0, char_literal40_tree);

                    	// The group's value is the inner query's result, so (a OR b) AND c gives
                    	// (a | b) & c.
                    	retval.value = query37!=null?query37.value:null;
                    }
                    break;

            }
            retval.Stop = input.LT(-1);

            retval.Tree = (CommonTree)adaptor.RulePostProcessing(root_0);
            adaptor.SetTokenBoundaries(retval.Tree, (IToken) retval.Start, (IToken) retval.Stop);
        }
        catch (RecognitionException re)
        {
            ReportError(re);
            Recover(input,re);
    	retval.Tree = (CommonTree)adaptor.ErrorNode(input, (IToken) retval.Start, input.LT(-1), re);
        }
        return retval;

    }
    #endregion

    #region isAnd

    /// <summary>
    /// Consumes one AND/OR token; AND in any case, &amp;&amp; or &amp; set value true, while ||, OR
    /// and | leave it false.
    /// </summary>
    public QueryParser.isAnd_return isAnd()
    {
    	QueryParser.isAnd_return retval = new QueryParser.isAnd_return();
    	retval.Start = input.LT(1);
    	CommonTree root_0 = null;

    	IToken set41 = null;

    	CommonTree set41_tree = null;

        try
        {
        	root_0 = (CommonTree)adaptor.GetNilNode();

        	set41=(IToken)input.LT(1);
        	if ((input.LA(1) >= T__31 && input.LA(1) <= T__36))
        	{
        	    input.Consume();
        	    set41_tree = (CommonTree)adaptor.Create(set41);
        	    adaptor.AddChild(root_0, set41_tree);
        	    state.errorRecovery = false;
        	}
        	else
        	{
        	    MismatchedSetException mse = new MismatchedSetException(null, input);
        	    throw mse;
        	}

        	// The text of the single consumed token, from Start to the last consumed token.
        	string text = input.ToString((IToken)retval.Start, input.LT(-1));
        	// "and" and "And" also count as AND, because this comparison ignores case using the
        	// invariant culture.
        	if(text.Equals("AND", StringComparison.InvariantCultureIgnoreCase) || text == "&&" || text == "&"){retval.value = true;}else { retval.value = false; }

            retval.Stop = input.LT(-1);

            retval.Tree = (CommonTree)adaptor.RulePostProcessing(root_0);
            adaptor.SetTokenBoundaries(retval.Tree, (IToken) retval.Start, (IToken) retval.Stop);
        }
        catch (RecognitionException re)
        {
            ReportError(re);
            Recover(input,re);
    	retval.Tree = (CommonTree)adaptor.ErrorNode(input, (IToken) retval.Start, input.LT(-1), re);
        }
        return retval;

    }
    #endregion

    #region isNot

    /// <summary>
    /// Consumes one negation token; '!', '&amp;not' and NOT in any case set value true.
    /// </summary>
    public QueryParser.isNot_return isNot()
    {
    	QueryParser.isNot_return retval = new QueryParser.isNot_return();
    	retval.Start = input.LT(1);
    	CommonTree root_0 = null;

    	IToken set42 = null;

    	CommonTree set42_tree = null;

        try
        {
        	root_0 = (CommonTree)adaptor.GetNilNode();

        	set42=(IToken)input.LT(1);
        	if ((input.LA(1) >= T__37 && input.LA(1) <= T__39))
        	{
        	    input.Consume();
        	    set42_tree = (CommonTree)adaptor.Create(set42);
        	    adaptor.AddChild(root_0, set42_tree);
        	    state.errorRecovery = false;
        	}
        	else
        	{
        	    MismatchedSetException mse = new MismatchedSetException(null, input);
        	    throw mse;
        	}

        	string text = input.ToString((IToken)retval.Start, input.LT(-1));
        	// NOT is compared ignoring case; '!' and '&not' must match exactly.
        	if(text == "!" || text == "&not" || text.Equals("NOT", StringComparison.InvariantCultureIgnoreCase)){retval.value = true;}else {retval.value = false;}

            retval.Stop = input.LT(-1);

            retval.Tree = (CommonTree)adaptor.RulePostProcessing(root_0);
            adaptor.SetTokenBoundaries(retval.Tree, (IToken) retval.Start, (IToken) retval.Stop);
        }
        catch (RecognitionException re)
        {
            ReportError(re);
            Recover(input,re);
    	retval.Tree = (CommonTree)adaptor.ErrorNode(input, (IToken) retval.Start, input.LT(-1), re);
        }
        return retval;

    }
    #endregion

    #endregion

    #region Follow sets

    /// <summary>
    /// Each follow set marks, as bits indexed by token type, which tokens may come after one
    /// element of a rule; Match and Recover use them to resume after an error.
    /// </summary>
    public static readonly BitSet FOLLOW_set_in_fieldName51 = new BitSet(new ulong[]{0x72UL});
    public static readonly BitSet FOLLOW_CRITICAL_in_fieldValue67 = new BitSet(new ulong[]{0x2UL});
    public static readonly BitSet FOLLOW_fieldName_in_termQuery82 = new BitSet(new ulong[]{0x3800UL});
    public static readonly BitSet FOLLOW_set_in_termQuery84 = new BitSet(new ulong[]{0x80UL});
    public static readonly BitSet FOLLOW_fieldValue_in_termQuery92 = new BitSet(new ulong[]{0x2UL});
    public static readonly BitSet FOLLOW_fieldName_in_rangeQuery115 = new BitSet(new ulong[]{0x3C000UL});
    public static readonly BitSet FOLLOW_set_in_rangeQuery117 = new BitSet(new ulong[]{0x40000UL});
    public static readonly BitSet FOLLOW_18_in_rangeQuery127 = new BitSet(new ulong[]{0x80UL});
    public static readonly BitSet FOLLOW_fieldValue_in_rangeQuery133 = new BitSet(new ulong[]{0x80000UL});
    public static readonly BitSet FOLLOW_19_in_rangeQuery135 = new BitSet(new ulong[]{0x80UL});
    public static readonly BitSet FOLLOW_fieldValue_in_rangeQuery141 = new BitSet(new ulong[]{0x100000UL});
    public static readonly BitSet FOLLOW_20_in_rangeQuery143 = new BitSet(new ulong[]{0x2UL});
    public static readonly BitSet FOLLOW_fieldName_in_prefixQuery166 = new BitSet(new ulong[]{0x600000UL});
    public static readonly BitSet FOLLOW_set_in_prefixQuery168 = new BitSet(new ulong[]{0x80UL});
    public static readonly BitSet FOLLOW_fieldValue_in_prefixQuery174 = new BitSet(new ulong[]{0x2UL});
    public static readonly BitSet FOLLOW_fieldName_in_postfixQuery197 = new BitSet(new ulong[]{0x1800000UL});
    public static readonly BitSet FOLLOW_set_in_postfixQuery199 = new BitSet(new ulong[]{0x80UL});
    public static readonly BitSet FOLLOW_fieldValue_in_postfixQuery205 = new BitSet(new ulong[]{0x2UL});
    public static readonly BitSet FOLLOW_fieldName_in_wildcardQuery228 = new BitSet(new ulong[]{0x6000000UL});
    public static readonly BitSet FOLLOW_set_in_wildcardQuery230 = new BitSet(new ulong[]{0x80UL});
    public static readonly BitSet FOLLOW_fieldValue_in_wildcardQuery236 = new BitSet(new ulong[]{0x2UL});
    public static readonly BitSet FOLLOW_fieldName_in_regexQuery259 = new BitSet(new ulong[]{0x18000000UL});
    public static readonly BitSet FOLLOW_set_in_regexQuery261 = new BitSet(new ulong[]{0x80UL});
    public static readonly BitSet FOLLOW_fieldValue_in_regexQuery267 = new BitSet(new ulong[]{0x2UL});
    public static readonly BitSet FOLLOW_booleanQuery_in_query292 = new BitSet(new ulong[]{0x1F80000002UL});
    public static readonly BitSet FOLLOW_isAnd_in_query297 = new BitSet(new ulong[]{0xE020000070UL});
    public static readonly BitSet FOLLOW_booleanQuery_in_query303 = new BitSet(new ulong[]{0x1F80000002UL});
    public static readonly BitSet FOLLOW_isNot_in_booleanQuery331 = new BitSet(new ulong[]{0xE020000070UL});
    public static readonly BitSet FOLLOW_commonQuery_in_booleanQuery334 = new BitSet(new ulong[]{0x2UL});
    public static readonly BitSet FOLLOW_termQuery_in_commonQuery355 = new BitSet(new ulong[]{0x2UL});
    public static readonly BitSet FOLLOW_prefixQuery_in_commonQuery362 = new BitSet(new ulong[]{0x2UL});
    public static readonly BitSet FOLLOW_postfixQuery_in_commonQuery369 = new BitSet(new ulong[]{0x2UL});
    public static readonly BitSet FOLLOW_wildcardQuery_in_commonQuery376 = new BitSet(new ulong[]{0x2UL});
    public static readonly BitSet FOLLOW_rangeQuery_in_commonQuery383 = new BitSet(new ulong[]{0x2UL});
    public static readonly BitSet FOLLOW_regexQuery_in_commonQuery390 = new BitSet(new ulong[]{0x2UL});
    public static readonly BitSet FOLLOW_29_in_commonQuery397 = new BitSet(new ulong[]{0xE020000070UL});
    public static readonly BitSet FOLLOW_query_in_commonQuery399 = new BitSet(new ulong[]{0x40000000UL});
    public static readonly BitSet FOLLOW_30_in_commonQuery401 = new BitSet(new ulong[]{0x2UL});
    public static readonly BitSet FOLLOW_set_in_isAnd420 = new BitSet(new ulong[]{0x2UL});
    public static readonly BitSet FOLLOW_set_in_isNot453 = new BitSet(new ulong[]{0x2UL});

    #endregion
}
}
