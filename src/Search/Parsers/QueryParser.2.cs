/*
 * Parses a stream of tokens from a field-based search syntax into a Query object, and builds a
 * CommonTree of the input along the way, on top of the ANTLR runtime parser. Parsing starts at
 * query, which reads booleanQuery operands, and each booleanQuery wraps one commonQuery. A
 * commonQuery is a term, prefix, postfix, wildcard, range or regex query, or a nested query. Each
 * leaf reads a field name and a value token, trims one character from each end of the value text,
 * converts it to the runtime type of the same-named field in SampleDoc, and wraps it in a Term.
 * SampleDoc must be set before parsing, while Analyzer is optional and changes only term queries.
 * Recognition errors are reported and recovered inside each rule, which leaves that rule's value
 * at its default.
 */
namespace Zendarel.Search.Parsers
{
	#pragma warning disable 168, 219
	#pragma warning disable 162

	using System;
	using Antlr.Runtime;
	using IList 		= System.Collections.IList;
	using ArrayList 	= System.Collections.ArrayList;
	using Stack 		= Antlr.Runtime.Collections.StackList;

	using IDictionary	= System.Collections.IDictionary;
	using Hashtable 	= System.Collections.Hashtable;

	using Antlr.Runtime.Tree;

	using Query = Zendarel.Search.Query;
	using TermQuery = Zendarel.Search.TermQuery;
	using Term = Zendarel.Search.Term;
	using RangeQuery = Zendarel.Search.RangeQuery;
	using PrefixQuery = Zendarel.Search.PrefixQuery;
	using PostfixQuery = Zendarel.Search.PostfixQuery;
	using WildcardQuery = Zendarel.Search.WildcardQuery;
	using RegexQuery = Zendarel.Search.RegexQuery;
	using Document = Zendarel.Documents.Document;
	using Field = Zendarel.Documents.Field;
	using ObjectConverter = Zendarel.Helpers.ObjectConverter;
	using IAnalyzer = Zendarel.Analysis.IAnalyzer;
	using ITokenStream = Zendarel.Analysis.ITokenStream;
	using Token = Zendarel.Analysis.Token;

	/// <summary>
	/// Recursive-descent parser in which each grammar rule is a public method that returns a scope
	/// object. The scope carries the rule's first and last tokens, its subtree and, for most rules,
	/// a computed value. The rules call each other through that scope, and the parent reads the
	/// child's Start/Stop tokens to get the child's source text.
	/// </summary>
	public class QueryParser : Parser
	{
		/// <summary>
		/// Token type numbers. Rule methods compare input.LA(1) against contiguous ranges of these
		/// numbers, so renumbering a type changes which tokens each set test accepts.
		/// </summary>
		public const int T__29 = 29;
		public const int T__28 = 28;
		public const int NBR = 5;
		public const int T__27 = 27;
		public const int SYMBOL = 6;
		public const int T__26 = 26;
		public const int T__25 = 25;
		public const int T__24 = 24;
		public const int T__23 = 23;
		public const int T__22 = 22;
		public const int T__21 = 21;
		public const int T__20 = 20;
		public const int CRITICAL = 7;
		/// <summary>
		/// Token type the runtime reports at end of input. Because it is negative, it falls outside
		/// every set range tested by the rules.
		/// </summary>
		public const int EOF = -1;
		public const int T__30 = 30;
		public const int T__19 = 19;
		public const int QUOTE = 9;
		public const int T__31 = 31;
		public const int T__32 = 32;
		public const int WS = 10;
		public const int T__33 = 33;
		public const int T__16 = 16;
		public const int T__34 = 34;
		public const int T__15 = 15;
		public const int T__35 = 35;
		public const int T__18 = 18;
		public const int T__36 = 36;
		public const int T__17 = 17;
		public const int T__37 = 37;
		public const int T__12 = 12;
		public const int T__38 = 38;
		public const int T__11 = 11;
		public const int T__39 = 39;
		public const int T__14 = 14;
		public const int T__13 = 13;
		public const int EN = 4;
		public const int CN = 8;

		/// <summary>
		/// Display names indexed by token type, exposed through TokenNames so the runtime can name
		/// tokens in error messages. An entry's position must equal the type number it describes.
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
			"\"&\"", 
			"\"|\"", 
			"\"!\"", 
			"\":\"", 
			"\"<\"", 
			"\"~=\"", 
			"\">\"", 
			"\"\\\\\"", 
			"\"..\"", 
			"\"^..\"", 
			"\"..^\"", 
			"\"*..\"", 
			"\"..*\"", 
			"\"~..\"", 
			"\"..~\"", 
			"\"(\"", 
			"\")\"", 
			"\"and\"", 
			"\"or\"", 
			"\"ve\"", 
			"\"not\"", 
			"\"no\""
		};

		#region Members

		/// <summary>
		/// Creates, links and post-processes every tree node built by the rules. Each rule casts
		/// what this adaptor returns to CommonTree.
		/// </summary>
		protected ITreeAdaptor adaptor;

		#endregion

		/// <summary>
		/// Starts with fresh recognizer state, so nothing carries over from any other parser.
		/// </summary>
		public QueryParser(Antlr.Runtime.ITokenStream input)
			: this(input, new RecognizerSharedState())
		{
		}

		/// <summary>
		/// Lets several recognizers share one RecognizerSharedState, for example to continue
		/// error-recovery bookkeeping across them.
		/// </summary>
		public QueryParser(Antlr.Runtime.ITokenStream input, RecognizerSharedState state)
			: base(input, state)
		{
			// The prediction DFA must exist before commonQuery runs, because commonQuery calls
			// dfa4.Predict on every invocation.
			InitializeCyclicDFAs();
			// The default adaptor produces CommonTree nodes, which matches the casts made in every
			// rule.
			this.adaptor = new CommonTreeAdaptor();
		}

		/// <summary>
		/// Replacing the adaptor is allowed, but every rule casts Nil, Create, ErrorNode and
		/// RulePostProcessing results to CommonTree. An adaptor that returns another node type
		/// makes parsing throw InvalidCastException.
		/// </summary>
		public ITreeAdaptor TreeAdaptor
		{
			get { return this.adaptor; }
			set { this.adaptor = value; }
		}

		/// <summary>
		/// Returns the shared static name table, so every parser instance reports the same names.
		/// </summary>
		override public string[] TokenNames
		{
			get { return QueryParser.tokenNames; }
		}

		override public string GrammarFileName
		{
			get { return "..\\com\\english\\search\\parsers\\QueryParser.g"; }
		}

		/// <summary>
		/// Supplies the value type of each field. ParseValue reads the type of this document's
		/// field value, not the query text, to decide how a value string is converted.
		/// </summary>
		private Document m_SampleDoc;

		/// <summary>
		/// Must be assigned before any rule that builds a Term runs, or ParseValue dereferences
		/// null.
		/// </summary>
		public Document SampleDoc
		{
			get { return m_SampleDoc; }
			set { m_SampleDoc = value; }
		}

		/// <summary>
		/// Optional tokenizer for term-query values. No other query kind reads it.
		/// </summary>
		private IAnalyzer m_Analyzer;

		/// <summary>
		/// When this is null, CreateTermQuery uses the whole trimmed value as one term. When it is
		/// set, the value is split into tokens that are ANDed together.
		/// </summary>
		public IAnalyzer Analyzer
		{
			get { return m_Analyzer; }
			set { m_Analyzer = value; }
		}


		/// <summary>
		/// Removes exactly one character from each end of the text without checking which
		/// characters they are. The input needs at least two characters: a one-character string
		/// gives Substring(1, -1) and a null string dereferences null, and both throw.
		/// </summary>
		private string TrimMacro(string input)
		{
			// Worked example: a five-character input yields Substring(1, 3), which is the middle
			// three characters. A two-character input yields an empty string.
			string result = input.Substring(1, input.Length - 2);

			return result;
		}


		/// <summary>
		/// Converts the value text of one field to the CLR type of that field's value in SampleDoc,
		/// so the Term compares like with like. For example, when the sample field holds an int,
		/// the text is handed to ObjectConverter with typeof(int).
		/// </summary>
		private object ParseValue(string fieldName, string fieldValue)
		{
			// The lookup is by the exact name text that the fieldName rule produced.
			Field field = SampleDoc.GetField(fieldName);
			// The type comes from the runtime value, so a field whose Value is null throws here
			// when GetType is called. Conversion failures come from ObjectConverter and are not
			// RecognitionExceptions, so the rule methods' catch blocks do not handle them.
			object result = ObjectConverter.ParseValue(field.Value.GetType(), fieldValue);

			return result;
		}


		/// <summary>
		/// Builds the Query for a term rule from raw field name and value text. With an Analyzer,
		/// every emitted token becomes its own TermQuery on the same field, and the TermQueries are
		/// combined with Query's &amp; operator. Without one, the whole trimmed value becomes a
		/// single TermQuery.
		/// </summary>
		private Query CreateTermQuery(string fieldName, string fieldValue)
		{
			// The trim happens here, once. The caller passes untrimmed token text, unlike the
			// other query rules, which trim before they call ParseValue.
			fieldValue = TrimMacro(fieldValue);

			// Starting value for the & fold. If the analyzer emits no tokens, this is also the
			// result.
			Query result = Query.Empty;

			if (Analyzer != null)
			{
				// The using block disposes the token stream even when ParseValue throws partway
				// through the tokens.
				using (ITokenStream stream = Analyzer.GetTokenStream(fieldValue)) 
				{
					while (stream.Next())
					{
						Token token = stream.Current;
						// Each token's Keyword, not the original value text, is what gets
						// type-converted and matched.
						string text = token.Keyword;

						// Accumulates left to right. For tokens t1 and t2 the result is (Empty &
						// term(t1)) & term(t2), with the meaning of & given by Query's operator.
						result &= new TermQuery(new Term(fieldName, ParseValue(fieldName, text)));
					}
				}
			}
			else
			{
				// The full trimmed value is converted in one piece, with no tokenizing.
				result = new TermQuery(new Term(fieldName, ParseValue(fieldName, fieldValue)));
			}

			return result;
		}

		// $ANTLR start "fieldName"
		public QueryParser.fieldName_return fieldName()
		{
			// Matches a field name as one or more consecutive tokens whose types lie between EN
			// and SYMBOL. Callers take the name from the text spanning Start to Stop, so a
			// multi-token name reaches ParseValue as the text of all those tokens joined.
			QueryParser.fieldName_return retval = new QueryParser.fieldName_return();
			// Start and Stop mark the token span of the rule. Callers read them to recover the
			// source text, and SetTokenBoundaries records them on the tree.
			retval.Start = input.LT(1);

			CommonTree root_0 = null;

			IToken set1 = null;

			CommonTree set1_tree=null;

			try 
			{
				{
				// A nil root collects the children. RulePostProcessing later collapses it when it
				// holds a single child.
				root_0 = (CommonTree)adaptor.Nil();

				// Counts matched tokens so the loop can tell an empty name, which is an error,
				// from the normal end of a name.
				int cnt1 = 0;
				bool loop1 = true;
				do 
				{
					// Alternative 2 means stop. It stays selected unless the lookahead token type
					// is in the name range.
					int alt1 = 2;
					int LA1_0 = input.LA(1);

					// Worked example: with the token types EN, SYMBOL, then CRITICAL, the loop
					// matches two tokens, and on the third pass alt1 stays 2, so the loop ends
					// with cnt1 equal to 2.
					if ( ((LA1_0 >= EN && LA1_0 <= SYMBOL)) )
					{
						alt1 = 1;
					}


					switch (alt1) 
					{
					case 1:
						{
						set1 = (IToken)input.LT(1);
						// The range is tested again at the point of consumption. A mismatch raises
						// MismatchedSetException, which the catch below handles.
						if ( (input.LA(1) >= EN && input.LA(1) <= SYMBOL) ) 
						{
							input.Consume();
							adaptor.AddChild(root_0, (CommonTree)adaptor.Create(set1));
							// Consuming a good token ends error-recovery mode, so later syntax
							// errors are reported again instead of being suppressed.
							state.errorRecovery = false;
						}
						else 
						{
							MismatchedSetException mse = new MismatchedSetException(null, input);
							throw mse;
						}


						}
						break;

					default:
						// Once at least one token has matched, any other lookahead simply ends the
						// name.
						if ( cnt1 >= 1 )
						{
							loop1 = false;
							break;
						}
						// Zero name tokens is a syntax error, thrown as EarlyExitException and
						// caught in this same method.
						EarlyExitException eee1 = new EarlyExitException(1, input);
						throw eee1;
					}
					cnt1++;
				} while (loop1);


				// LT(-1) is the last consumed token, which makes it the inclusive end of the
				// rule's span.
				retval.Stop = input.LT(-1);

				// Turns the nil-rooted child list into the rule's final subtree, then records the
				// token range it covers.
				retval.Tree = (CommonTree)adaptor.RulePostProcessing(root_0);
				adaptor.SetTokenBoundaries(retval.Tree, (IToken) retval.Start, (IToken) retval.Stop);

				}

			}
			catch (RecognitionException re) 
			{
				// Only RecognitionException is caught. The error is reported, input is
				// resynchronised using the follow sets pushed by the callers, and an error node
				// replaces the tree. The scope is still returned, so the caller continues with
				// whatever Start/Stop span it holds.
				ReportError(re);
				Recover(input,re);
				retval.Tree = (CommonTree)adaptor.ErrorNode(input, (IToken) retval.Start, input.LT(-1), re);
			}
			finally 
			{
			}
			// Always a non-null scope, even after an error, so callers can read Start and Stop
			// without a null check.
			return retval;
		}
		// $ANTLR end "fieldName"

		// $ANTLR start "fieldValue"
		public QueryParser.fieldValue_return fieldValue()
		{
			// Matches exactly one CRITICAL token. Its text, edges included, becomes the value
			// string that the query rules later trim and convert.
			QueryParser.fieldValue_return retval = new QueryParser.fieldValue_return();
			retval.Start = input.LT(1);

			CommonTree root_0 = null;

			IToken CRITICAL2 = null;

			CommonTree CRITICAL2_tree=null;

			try 
			{
				{
				root_0 = (CommonTree)adaptor.Nil();

				// Match either consumes a CRITICAL token or enters the runtime's mismatch
				// recovery, which can throw a RecognitionException that is caught below.
				CRITICAL2=(IToken)Match(input,CRITICAL,FOLLOW_CRITICAL_in_fieldValue67); 
				CRITICAL2_tree = (CommonTree)adaptor.Create(CRITICAL2);
				adaptor.AddChild(root_0, CRITICAL2_tree);


				retval.Stop = input.LT(-1);

				retval.Tree = (CommonTree)adaptor.RulePostProcessing(root_0);
				adaptor.SetTokenBoundaries(retval.Tree, (IToken) retval.Start, (IToken) retval.Stop);

				}

			}
			catch (RecognitionException re) 
			{
				ReportError(re);
				Recover(input,re);
				retval.Tree = (CommonTree)adaptor.ErrorNode(input, (IToken) retval.Start, input.LT(-1), re);
			}
			finally 
			{
			}
			return retval;
		}
		// $ANTLR end "fieldValue"

		// $ANTLR start "termQuery"
		public QueryParser.termQuery_return termQuery()
		{
			// Term rule: a field name, one operator token whose type is in the T__11 to T__13
			// range, then a value. The operator token is added to the tree but plays no part in
			// building the Query.
			QueryParser.termQuery_return retval = new QueryParser.termQuery_return();
			retval.Start = input.LT(1);

			CommonTree root_0 = null;

			IToken char_literal4 = null;
			QueryParser.fieldName_return fieldName3 = default(QueryParser.fieldName_return);

			QueryParser.fieldValue_return fieldValue5 = default(QueryParser.fieldValue_return);


			CommonTree char_literal4_tree=null;

			try 
			{
				{
				root_0 = (CommonTree)adaptor.Nil();

				// The follow set pushed here tells recovery which tokens may come after the field
				// name, in case fieldName fails.
				PushFollow(FOLLOW_fieldName_in_termQuery82);
				fieldName3 = fieldName();
				PopFollow();

				adaptor.AddChild(root_0, fieldName3.Tree);
				char_literal4=(IToken)input.LT(1);
				// Accepts any of the three contiguous operator types with a single range test.
				if ( (input.LA(1) >= T__11 && input.LA(1) <= T__13) ) 
				{
					input.Consume();
					adaptor.AddChild(root_0, (CommonTree)adaptor.Create(char_literal4));
					state.errorRecovery = false;
				}
				else 
				{
					MismatchedSetException mse = new MismatchedSetException(null, input);
					throw mse;
				}

				// Pushing and popping follow sets must stay paired around every sub-rule call,
				// because recovery reads the whole stack of follow sets.
				PushFollow(FOLLOW_fieldValue_in_termQuery92);
				fieldValue5 = fieldValue();
				PopFollow();

				adaptor.AddChild(root_0, fieldValue5.Tree);
				// The field name and the value text go in untrimmed. CreateTermQuery trims the
				// value and decides, based on Analyzer, between one term and an AND of several
				// terms.
				retval.value = CreateTermQuery(((fieldName3 != null) ? input.ToString((IToken) fieldName3.Start,(IToken) fieldName3.Stop) : null), ((fieldValue5 != null) ? input.ToString((IToken) fieldValue5.Start,(IToken) fieldValue5.Stop) : null));

				retval.Stop = input.LT(-1);

				retval.Tree = (CommonTree)adaptor.RulePostProcessing(root_0);
				adaptor.SetTokenBoundaries(retval.Tree, (IToken) retval.Start, (IToken) retval.Stop);

				}

			}
			catch (RecognitionException re) 
			{
				ReportError(re);
				Recover(input,re);
				retval.Tree = (CommonTree)adaptor.ErrorNode(input, (IToken) retval.Start, input.LT(-1), re);
			}
			finally 
			{
			}
			return retval;
		}
		// $ANTLR end "termQuery"

		// $ANTLR start "rangeQuery"
		public QueryParser.rangeQuery_return rangeQuery()
		{
			// Range rule: a field name, one operator token of type T__14 to T__17, then token 18,
			// a lower value, token 19, an upper value and token 20. Both values are trimmed and
			// converted against the same field's type.
			QueryParser.rangeQuery_return retval = new QueryParser.rangeQuery_return();
			retval.Start = input.LT(1);

			CommonTree root_0 = null;

			IToken set7 = null;
			IToken string_literal8 = null;
			IToken string_literal10 = null;
			IToken string_literal12 = null;
			QueryParser.fieldValue_return fieldValue9 = default(QueryParser.fieldValue_return);

			QueryParser.fieldValue_return fieldValue11 = default(QueryParser.fieldValue_return);

			QueryParser.fieldName_return fieldName6 = default(QueryParser.fieldName_return);


			CommonTree set7_tree=null;
			CommonTree string_literal8_tree=null;
			CommonTree string_literal10_tree=null;
			CommonTree string_literal12_tree=null;

			try 
			{
				{
				root_0 = (CommonTree)adaptor.Nil();

				PushFollow(FOLLOW_fieldName_in_rangeQuery115);
				fieldName6 = fieldName();
				PopFollow();

				adaptor.AddChild(root_0, fieldName6.Tree);
				set7 = (IToken)input.LT(1);
				// Consumed only for the tree. The RangeQuery built below is the same whichever of
				// these four types matched.
				if ( (input.LA(1) >= T__14 && input.LA(1) <= T__17) ) 
				{
					input.Consume();
					adaptor.AddChild(root_0, (CommonTree)adaptor.Create(set7));
					state.errorRecovery = false;
				}
				else 
				{
					MismatchedSetException mse = new MismatchedSetException(null, input);
					throw mse;
				}

				// The fixed literal tokens 18, 19 and 20 frame the two values. A missing one sends
				// Match into recovery.
				string_literal8=(IToken)Match(input,18,FOLLOW_18_in_rangeQuery127); 
				string_literal8_tree = (CommonTree)adaptor.Create(string_literal8);
				adaptor.AddChild(root_0, string_literal8_tree);

				PushFollow(FOLLOW_fieldValue_in_rangeQuery133);
				fieldValue9 = fieldValue();
				PopFollow();

				adaptor.AddChild(root_0, fieldValue9.Tree);
				string_literal10=(IToken)Match(input,19,FOLLOW_19_in_rangeQuery135); 
				string_literal10_tree = (CommonTree)adaptor.Create(string_literal10);
				adaptor.AddChild(root_0, string_literal10_tree);

				PushFollow(FOLLOW_fieldValue_in_rangeQuery141);
				fieldValue11 = fieldValue();
				PopFollow();

				adaptor.AddChild(root_0, fieldValue11.Tree);
				string_literal12=(IToken)Match(input,20,FOLLOW_20_in_rangeQuery143); 
				string_literal12_tree = (CommonTree)adaptor.Create(string_literal12);
				adaptor.AddChild(root_0, string_literal12_tree);

				// Builds two Terms on the same field, the first from the first value and the
				// second from the second value, and passes them to RangeQuery in that order. The
				// field name text is rebuilt from the token span at each use.
				retval.value = new RangeQuery(new Term(((fieldName6 != null) ? input.ToString((IToken) fieldName6.Start,(IToken) fieldName6.Stop) : null), ParseValue(((fieldName6 != null) ? input.ToString((IToken) fieldName6.Start,(IToken) fieldName6.Stop) : null), TrimMacro(((fieldValue9 != null) ? input.ToString((IToken) fieldValue9.Start,(IToken) fieldValue9.Stop) : null)))), new Term(((fieldName6 != null) ? input.ToString((IToken) fieldName6.Start,(IToken) fieldName6.Stop) : null), ParseValue(((fieldName6 != null) ? input.ToString((IToken) fieldName6.Start,(IToken) fieldName6.Stop) : null), TrimMacro(((fieldValue11 != null) ? input.ToString((IToken) fieldValue11.Start,(IToken) fieldValue11.Stop) : null)))));

				retval.Stop = input.LT(-1);

				retval.Tree = (CommonTree)adaptor.RulePostProcessing(root_0);
				adaptor.SetTokenBoundaries(retval.Tree, (IToken) retval.Start, (IToken) retval.Stop);

				}

			}
			catch (RecognitionException re) 
			{
				ReportError(re);
				Recover(input,re);
				retval.Tree = (CommonTree)adaptor.ErrorNode(input, (IToken) retval.Start, input.LT(-1), re);
			}
			finally 
			{
			}
			return retval;
		}
		// $ANTLR end "rangeQuery"

		// $ANTLR start "prefixQuery"
		public QueryParser.prefixQuery_return prefixQuery()
		{
			// Prefix rule: a field name, one operator token of type T__21 or T__22, then a single
			// value. The trimmed and converted value is wrapped in a PrefixQuery.
			QueryParser.prefixQuery_return retval = new QueryParser.prefixQuery_return();
			retval.Start = input.LT(1);

			CommonTree root_0 = null;

			IToken set14 = null;
			QueryParser.fieldValue_return fieldValue15 = default(QueryParser.fieldValue_return);

			QueryParser.fieldName_return fieldName13 = default(QueryParser.fieldName_return);


			CommonTree set14_tree=null;

			try 
			{
				{
				root_0 = (CommonTree)adaptor.Nil();

				PushFollow(FOLLOW_fieldName_in_prefixQuery166);
				fieldName13 = fieldName();
				PopFollow();

				adaptor.AddChild(root_0, fieldName13.Tree);
				set14 = (IToken)input.LT(1);
				if ( (input.LA(1) >= T__21 && input.LA(1) <= T__22) ) 
				{
					input.Consume();
					adaptor.AddChild(root_0, (CommonTree)adaptor.Create(set14));
					state.errorRecovery = false;
				}
				else 
				{
					MismatchedSetException mse = new MismatchedSetException(null, input);
					throw mse;
				}

				PushFollow(FOLLOW_fieldValue_in_prefixQuery174);
				fieldValue15 = fieldValue();
				PopFollow();

				adaptor.AddChild(root_0, fieldValue15.Tree);
				// Conversion uses the field's sample type exactly as a term query does, but
				// Analyzer is never consulted, so the value stays one unsplit term.
				retval.value = new PrefixQuery(new Term(((fieldName13 != null) ? input.ToString((IToken) fieldName13.Start,(IToken) fieldName13.Stop) : null), ParseValue(((fieldName13 != null) ? input.ToString((IToken) fieldName13.Start,(IToken) fieldName13.Stop) : null), TrimMacro(((fieldValue15 != null) ? input.ToString((IToken) fieldValue15.Start,(IToken) fieldValue15.Stop) : null)))));

				retval.Stop = input.LT(-1);

				retval.Tree = (CommonTree)adaptor.RulePostProcessing(root_0);
				adaptor.SetTokenBoundaries(retval.Tree, (IToken) retval.Start, (IToken) retval.Stop);

				}

			}
			catch (RecognitionException re) 
			{
				ReportError(re);
				Recover(input,re);
				retval.Tree = (CommonTree)adaptor.ErrorNode(input, (IToken) retval.Start, input.LT(-1), re);
			}
			finally 
			{
			}
			return retval;
		}
		// $ANTLR end "prefixQuery"

		// $ANTLR start "postfixQuery"
		public QueryParser.postfixQuery_return postfixQuery()
		{
			// Postfix rule: the same shape as prefixQuery, but with operator types T__23 to T__24
			// and a PostfixQuery result.
			QueryParser.postfixQuery_return retval = new QueryParser.postfixQuery_return();
			retval.Start = input.LT(1);

			CommonTree root_0 = null;

			IToken set18 = null;
			QueryParser.fieldValue_return fieldValue19 = default(QueryParser.fieldValue_return);

			QueryParser.fieldName_return fieldName17 = default(QueryParser.fieldName_return);


			CommonTree set18_tree=null;

			try 
			{
				{
				root_0 = (CommonTree)adaptor.Nil();

				PushFollow(FOLLOW_fieldName_in_postfixQuery197);
				fieldName17 = fieldName();
				PopFollow();

				adaptor.AddChild(root_0, fieldName17.Tree);
				set18 = (IToken)input.LT(1);
				if ( (input.LA(1) >= T__23 && input.LA(1) <= T__24) ) 
				{
					input.Consume();
					adaptor.AddChild(root_0, (CommonTree)adaptor.Create(set18));
					state.errorRecovery = false;
				}
				else 
				{
					MismatchedSetException mse = new MismatchedSetException(null, input);
					throw mse;
				}

				PushFollow(FOLLOW_fieldValue_in_postfixQuery205);
				fieldValue19 = fieldValue();
				PopFollow();

				adaptor.AddChild(root_0, fieldValue19.Tree);
				// The value is trimmed, converted to the field's sample type and wrapped in a
				// single Term. No analyzer is involved.
				retval.value = new PostfixQuery(new Term(((fieldName17 != null) ? input.ToString((IToken) fieldName17.Start,(IToken) fieldName17.Stop) : null), ParseValue(((fieldName17 != null) ? input.ToString((IToken) fieldName17.Start,(IToken) fieldName17.Stop) : null), TrimMacro(((fieldValue19 != null) ? input.ToString((IToken) fieldValue19.Start,(IToken) fieldValue19.Stop) : null)))));

				retval.Stop = input.LT(-1);

				retval.Tree = (CommonTree)adaptor.RulePostProcessing(root_0);
				adaptor.SetTokenBoundaries(retval.Tree, (IToken) retval.Start, (IToken) retval.Stop);

				}

			}
			catch (RecognitionException re) 
			{
				ReportError(re);
				Recover(input,re);
				retval.Tree = (CommonTree)adaptor.ErrorNode(input, (IToken) retval.Start, input.LT(-1), re);
			}
			finally 
			{
			}
			return retval;
		}
		// $ANTLR end "postfixQuery"

		// $ANTLR start "wildcardQuery"
		public QueryParser.wildcardQuery_return wildcardQuery()
		{
			// Wildcard rule: a field name, an operator of type T__25 or T__26, then one value,
			// producing a WildcardQuery.
			QueryParser.wildcardQuery_return retval = new QueryParser.wildcardQuery_return();
			retval.Start = input.LT(1);

			CommonTree root_0 = null;

			IToken set22 = null;
			QueryParser.fieldValue_return fieldValue23 = default(QueryParser.fieldValue_return);

			QueryParser.fieldName_return fieldName21 = default(QueryParser.fieldName_return);


			CommonTree set22_tree=null;

			try 
			{
				{
				root_0 = (CommonTree)adaptor.Nil();

				PushFollow(FOLLOW_fieldName_in_wildcardQuery228);
				fieldName21 = fieldName();
				PopFollow();

				adaptor.AddChild(root_0, fieldName21.Tree);
				set22 = (IToken)input.LT(1);
				if ( (input.LA(1) >= T__25 && input.LA(1) <= T__26) ) 
				{
					input.Consume();
					adaptor.AddChild(root_0, (CommonTree)adaptor.Create(set22));
					state.errorRecovery = false;
				}
				else 
				{
					MismatchedSetException mse = new MismatchedSetException(null, input);
					throw mse;
				}

				PushFollow(FOLLOW_fieldValue_in_wildcardQuery236);
				fieldValue23 = fieldValue();
				PopFollow();

				adaptor.AddChild(root_0, fieldValue23.Tree);
				// The wildcard pattern text goes through ParseValue like any other value. The
				// field's sample type therefore decides what object the pattern becomes inside the
				// Term.
				retval.value = new WildcardQuery(new Term(((fieldName21 != null) ? input.ToString((IToken) fieldName21.Start,(IToken) fieldName21.Stop) : null), ParseValue(((fieldName21 != null) ? input.ToString((IToken) fieldName21.Start,(IToken) fieldName21.Stop) : null), TrimMacro(((fieldValue23 != null) ? input.ToString((IToken) fieldValue23.Start,(IToken) fieldValue23.Stop) : null)))));

				retval.Stop = input.LT(-1);

				retval.Tree = (CommonTree)adaptor.RulePostProcessing(root_0);
				adaptor.SetTokenBoundaries(retval.Tree, (IToken) retval.Start, (IToken) retval.Stop);

				}

			}
			catch (RecognitionException re) 
			{
				ReportError(re);
				Recover(input,re);
				retval.Tree = (CommonTree)adaptor.ErrorNode(input, (IToken) retval.Start, input.LT(-1), re);
			}
			finally 
			{
			}
			return retval;
		}
		// $ANTLR end "wildcardQuery"

		// $ANTLR start "regexQuery"
		public QueryParser.regexQuery_return regexQuery()
		{
			// Regex rule: a field name, an operator of type T__27 or T__28, then one value,
			// producing a RegexQuery.
			QueryParser.regexQuery_return retval = new QueryParser.regexQuery_return();
			retval.Start = input.LT(1);

			CommonTree root_0 = null;

			IToken set26 = null;
			QueryParser.fieldValue_return fieldValue27 = default(QueryParser.fieldValue_return);

			QueryParser.fieldName_return fieldName25 = default(QueryParser.fieldName_return);


			CommonTree set26_tree=null;

			try 
			{
				{
				root_0 = (CommonTree)adaptor.Nil();

				PushFollow(FOLLOW_fieldName_in_regexQuery259);
				fieldName25 = fieldName();
				PopFollow();

				adaptor.AddChild(root_0, fieldName25.Tree);
				set26 = (IToken)input.LT(1);
				if ( (input.LA(1) >= T__27 && input.LA(1) <= T__28) ) 
				{
					input.Consume();
					adaptor.AddChild(root_0, (CommonTree)adaptor.Create(set26));
					state.errorRecovery = false;
				}
				else 
				{
					MismatchedSetException mse = new MismatchedSetException(null, input);
					throw mse;
				}

				PushFollow(FOLLOW_fieldValue_in_regexQuery267);
				fieldValue27 = fieldValue();
				PopFollow();

				adaptor.AddChild(root_0, fieldValue27.Tree);
				// The pattern is trimmed and type-converted in the same way as the other
				// single-value rules.
				retval.value = new RegexQuery(new Term(((fieldName25 != null) ? input.ToString((IToken) fieldName25.Start,(IToken) fieldName25.Stop) : null), ParseValue(((fieldName25 != null) ? input.ToString((IToken) fieldName25.Start,(IToken) fieldName25.Stop) : null), TrimMacro(((fieldValue27 != null) ? input.ToString((IToken) fieldValue27.Start,(IToken) fieldValue27.Stop) : null)))));

				retval.Stop = input.LT(-1);

				retval.Tree = (CommonTree)adaptor.RulePostProcessing(root_0);
				adaptor.SetTokenBoundaries(retval.Tree, (IToken) retval.Start, (IToken) retval.Stop);

				}

			}
			catch (RecognitionException re) 
			{
				ReportError(re);
				Recover(input,re);
				retval.Tree = (CommonTree)adaptor.ErrorNode(input, (IToken) retval.Start, input.LT(-1), re);
			}
			finally 
			{
			}
			return retval;
		}
		// $ANTLR end "regexQuery"

		// $ANTLR start "query"
		public QueryParser.query_return query()
		{
			// Entry rule for a whole expression: one booleanQuery, then zero or more operator and
			// booleanQuery pairs, folded left to right with no precedence between AND and OR.
			// Worked example: A or B and C gives (A | B) & C, not A | (B & C).
			QueryParser.query_return retval = new QueryParser.query_return();
			retval.Start = input.LT(1);

			CommonTree root_0 = null;

			QueryParser.booleanQuery_return booleanQuery28 = default(QueryParser.booleanQuery_return);

			QueryParser.booleanQuery_return booleanQuery29 = default(QueryParser.booleanQuery_return);

			QueryParser.isAnd_return isAnd30 = default(QueryParser.isAnd_return);



			try 
			{
				{
				root_0 = (CommonTree)adaptor.Nil();

				PushFollow(FOLLOW_booleanQuery_in_query292);
				booleanQuery28 = booleanQuery();
				PopFollow();

				adaptor.AddChild(root_0, booleanQuery28.Tree);
				// The first operand seeds the accumulator. If that operand failed recognition, the
				// seed is null.
				retval.value = ((booleanQuery28 != null) ? booleanQuery28.value : default(Query));
				bool loop2 = true;
				do 
				{
					int alt2 = 2;
					int LA2_0 = input.LA(1);

					// The loop continues only while the next token is one of the isAnd operator
					// types. Any other token, such as end of input or a closing token in a nested
					// query, ends the expression.
					if ( ((LA2_0 >= T__31 && LA2_0 <= T__36)) )
					{
						alt2 = 1;
					}


					switch (alt2) 
					{
					case 1:
						{
						PushFollow(FOLLOW_isAnd_in_query297);
						isAnd30 = isAnd();
						PopFollow();

						adaptor.AddChild(root_0, isAnd30.Tree);
						PushFollow(FOLLOW_booleanQuery_in_query303);
						booleanQuery29 = booleanQuery();
						PopFollow();

						adaptor.AddChild(root_0, booleanQuery29.Tree);
						// isAnd decides by the text of the operator. Any operator that is not AND
						// is treated as OR.
						if (((isAnd30 != null) ? isAnd30.value : default(bool)))
						{
							// Combines with Query's & and | operators. The left side is everything
							// folded so far.
							retval.value = retval.value & ((booleanQuery29 != null) ? booleanQuery29.value : default(Query));
						}
						else
						{
							retval.value = retval.value | ((booleanQuery29 != null) ? booleanQuery29.value : default(Query));
						}

						}
						break;

					default:
						// Leaves the lookahead token unconsumed for the caller. For a nested
						// query, that caller is commonQuery, which then expects token 30.
						loop2 = false;
						break;
					}
				} while (loop2);


				retval.Stop = input.LT(-1);

				retval.Tree = (CommonTree)adaptor.RulePostProcessing(root_0);
				adaptor.SetTokenBoundaries(retval.Tree, (IToken) retval.Start, (IToken) retval.Stop);

				}

			}
			catch (RecognitionException re) 
			{
				ReportError(re);
				Recover(input,re);
				retval.Tree = (CommonTree)adaptor.ErrorNode(input, (IToken) retval.Start, input.LT(-1), re);
			}
			finally 
			{
			}
			return retval;
		}
		// $ANTLR end "query"

		// $ANTLR start "booleanQuery"
		public QueryParser.booleanQuery_return booleanQuery()
		{
			// An optional negation token, followed by exactly one commonQuery. The result is the
			// commonQuery value, negated with Query's ! operator when isNot reports true.
			QueryParser.booleanQuery_return retval = new QueryParser.booleanQuery_return();
			retval.Start = input.LT(1);

			CommonTree root_0 = null;

			QueryParser.isNot_return isNot31 = default(QueryParser.isNot_return);

			QueryParser.commonQuery_return commonQuery32 = default(QueryParser.commonQuery_return);



			try 
			{
				{
				root_0 = (CommonTree)adaptor.Nil();

				int alt3 = 2;
				int LA3_0 = input.LA(1);

				// Negation is optional. When the next token is not in the T__37 to T__39 range,
				// isNot is never called and isNot31 stays null.
				if ( ((LA3_0 >= T__37 && LA3_0 <= T__39)) )
				{
					alt3 = 1;
				}
				switch (alt3) 
				{
				case 1:
					{
					PushFollow(FOLLOW_isNot_in_booleanQuery331);
					isNot31 = isNot();
					PopFollow();

					adaptor.AddChild(root_0, isNot31.Tree);

					}
					break;

				}

				PushFollow(FOLLOW_commonQuery_in_booleanQuery334);
				commonQuery32 = commonQuery();
				PopFollow();

				adaptor.AddChild(root_0, commonQuery32.Tree);
				// A null isNot31 counts as false, so an operand with no negation token passes
				// through unchanged.
				if (((isNot31 != null) ? isNot31.value : default(bool)))
				{
					// Applies Query's unary ! to the operand. A doubled negation token is not
					// accepted here, because booleanQuery reads at most one.
					retval.value = !((commonQuery32 != null) ? commonQuery32.value : default(Query));
				}
				else
				{
					retval.value = ((commonQuery32 != null) ? commonQuery32.value : default(Query));
				}

				retval.Stop = input.LT(-1);

				retval.Tree = (CommonTree)adaptor.RulePostProcessing(root_0);
				adaptor.SetTokenBoundaries(retval.Tree, (IToken) retval.Start, (IToken) retval.Stop);

				}

			}
			catch (RecognitionException re) 
			{
				ReportError(re);
				Recover(input,re);
				retval.Tree = (CommonTree)adaptor.ErrorNode(input, (IToken) retval.Start, input.LT(-1), re);
			}
			finally 
			{
			}
			return retval;
		}
		// $ANTLR end "booleanQuery"

		// $ANTLR start "commonQuery"
		public QueryParser.commonQuery_return commonQuery()
		{
			// Chooses among seven alternatives: six kinds of field query, or a nested query
			// between tokens 29 and 30. The operator after the field name is what separates the
			// kinds, so the choice needs more than one token of lookahead and is made by the DFA.
			QueryParser.commonQuery_return retval = new QueryParser.commonQuery_return();
			retval.Start = input.LT(1);

			CommonTree root_0 = null;

			IToken char_literal39 = null;
			IToken char_literal41 = null;
			QueryParser.termQuery_return termQuery33 = default(QueryParser.termQuery_return);

			QueryParser.prefixQuery_return prefixQuery34 = default(QueryParser.prefixQuery_return);

			QueryParser.postfixQuery_return postfixQuery35 = default(QueryParser.postfixQuery_return);

			QueryParser.wildcardQuery_return wildcardQuery36 = default(QueryParser.wildcardQuery_return);

			QueryParser.rangeQuery_return rangeQuery37 = default(QueryParser.rangeQuery_return);

			QueryParser.regexQuery_return regexQuery38 = default(QueryParser.regexQuery_return);

			QueryParser.query_return query40 = default(QueryParser.query_return);


			CommonTree char_literal39_tree=null;
			CommonTree char_literal41_tree=null;

			try 
			{
				int alt4 = 7;
				// Predict looks ahead without consuming anything. If no alternative fits, it
				// throws, and the catch below handles that like any other RecognitionException.
				alt4 = dfa4.Predict(input);
				switch (alt4) 
				{
				case 1:
					{
					root_0 = (CommonTree)adaptor.Nil();

					PushFollow(FOLLOW_termQuery_in_commonQuery355);
					termQuery33 = termQuery();
					PopFollow();

					adaptor.AddChild(root_0, termQuery33.Tree);
					retval.value = ((termQuery33 != null) ? termQuery33.value : default(Query));

					}
					break;
				case 2:
					{
					root_0 = (CommonTree)adaptor.Nil();

					PushFollow(FOLLOW_prefixQuery_in_commonQuery362);
					prefixQuery34 = prefixQuery();
					PopFollow();

					adaptor.AddChild(root_0, prefixQuery34.Tree);
					retval.value = ((prefixQuery34 != null) ? prefixQuery34.value : default(Query));

					}
					break;
				case 3:
					{
					root_0 = (CommonTree)adaptor.Nil();

					PushFollow(FOLLOW_postfixQuery_in_commonQuery369);
					postfixQuery35 = postfixQuery();
					PopFollow();

					adaptor.AddChild(root_0, postfixQuery35.Tree);
					retval.value = ((postfixQuery35 != null) ? postfixQuery35.value : default(Query));

					}
					break;
				case 4:
					{
					root_0 = (CommonTree)adaptor.Nil();

					PushFollow(FOLLOW_wildcardQuery_in_commonQuery376);
					wildcardQuery36 = wildcardQuery();
					PopFollow();

					adaptor.AddChild(root_0, wildcardQuery36.Tree);
					retval.value = ((wildcardQuery36 != null) ? wildcardQuery36.value : default(Query));

					}
					break;
				case 5:
					{
					root_0 = (CommonTree)adaptor.Nil();

					PushFollow(FOLLOW_rangeQuery_in_commonQuery383);
					rangeQuery37 = rangeQuery();
					PopFollow();

					adaptor.AddChild(root_0, rangeQuery37.Tree);
					retval.value = ((rangeQuery37 != null) ? rangeQuery37.value : default(Query));

					}
					break;
				case 6:
					{
					root_0 = (CommonTree)adaptor.Nil();

					PushFollow(FOLLOW_regexQuery_in_commonQuery390);
					regexQuery38 = regexQuery();
					PopFollow();

					adaptor.AddChild(root_0, regexQuery38.Tree);
					retval.value = ((regexQuery38 != null) ? regexQuery38.value : default(Query));

					}
					break;
				case 7:
					{
					root_0 = (CommonTree)adaptor.Nil();

					// The bracketed form recurses into query, so bracketed groups are how an
					// expression gets grouping other than the left-to-right fold.
					char_literal39=(IToken)Match(input,29,FOLLOW_29_in_commonQuery397); 
					char_literal39_tree = (CommonTree)adaptor.Create(char_literal39);
					adaptor.AddChild(root_0, char_literal39_tree);

					PushFollow(FOLLOW_query_in_commonQuery399);
					query40 = query();
					PopFollow();

					adaptor.AddChild(root_0, query40.Tree);
					char_literal41=(IToken)Match(input,30,FOLLOW_30_in_commonQuery401); 
					char_literal41_tree = (CommonTree)adaptor.Create(char_literal41);
					adaptor.AddChild(root_0, char_literal41_tree);

					// The nested expression's value passes up unchanged. Brackets only affect
					// grouping.
					retval.value = ((query40 != null) ? query40.value : default(Query));

					}
					break;

				}
				// Every alternative reaches this point after setting root_0, so the
				// post-processing is shared by all of them.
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
			finally 
			{
			}
			return retval;
		}
		// $ANTLR end "commonQuery"

		// $ANTLR start "isAnd"
		public QueryParser.isAnd_return isAnd()
		{
			// Matches one operator token of type T__31 to T__36 and reports true only when its
			// text is and in any letter case, or exactly an ampersand. Any other matched operator
			// text yields false.
			QueryParser.isAnd_return retval = new QueryParser.isAnd_return();
			retval.Start = input.LT(1);

			CommonTree root_0 = null;

			IToken set42 = null;

			CommonTree set42_tree=null;

			try 
			{
				{
				root_0 = (CommonTree)adaptor.Nil();

				set42 = (IToken)input.LT(1);
				// Every type in this range is accepted here. Deciding what the operator means is
				// left to the text check that follows.
				if ( (input.LA(1) >= T__31 && input.LA(1) <= T__36) ) 
				{
					input.Consume();
					adaptor.AddChild(root_0, (CommonTree)adaptor.Create(set42));
					state.errorRecovery = false;
				}
				else 
				{
					MismatchedSetException mse = new MismatchedSetException(null, input);
					throw mse;
				}

				// Compares the text of the one consumed token. The word comparison ignores case,
				// so AND and And count, while the symbol comparison is an exact ordinal match.
				if ( input.ToString((IToken) retval.Start,input.LT(-1)).Equals("and", System.StringComparison.InvariantCultureIgnoreCase) || input.ToString((IToken) retval.Start,input.LT(-1)) == "&" )
				{
					retval.value = true;
				}
				else
				{
					retval.value = false;
				}

				retval.Stop = input.LT(-1);

				retval.Tree = (CommonTree)adaptor.RulePostProcessing(root_0);
				adaptor.SetTokenBoundaries(retval.Tree, (IToken) retval.Start, (IToken) retval.Stop);

				}

			}
			catch (RecognitionException re) 
			{
				ReportError(re);
				Recover(input,re);
				retval.Tree = (CommonTree)adaptor.ErrorNode(input, (IToken) retval.Start, input.LT(-1), re);
			}
			finally 
			{
			}
			return retval;
		}
		// $ANTLR end "isAnd"

		// $ANTLR start "isNot"
		public QueryParser.isNot_return isNot()
		{
			// Matches one negation-range token of type T__37 to T__39 and reports true when its
			// text is exactly an exclamation mark or not in any letter case. Any other matched
			// text gives false, so the operand is not negated.
			QueryParser.isNot_return retval = new QueryParser.isNot_return();
			retval.Start = input.LT(1);

			CommonTree root_0 = null;

			IToken set43 = null;

			CommonTree set43_tree=null;

			try 
			{
				{
				root_0 = (CommonTree)adaptor.Nil();

				set43 = (IToken)input.LT(1);
				if ( (input.LA(1) >= T__37 && input.LA(1) <= T__39) ) 
				{
					input.Consume();
					adaptor.AddChild(root_0, (CommonTree)adaptor.Create(set43));
					state.errorRecovery = false;
				}
				else 
				{
					MismatchedSetException mse = new MismatchedSetException(null, input);
					throw mse;
				}

				// The symbol must match exactly, while the word match is case-insensitive.
				if ( input.ToString((IToken) retval.Start,input.LT(-1)) == "!" || input.ToString((IToken) retval.Start,input.LT(-1)).Equals("not", System.StringComparison.InvariantCultureIgnoreCase) )
				{
					retval.value = true;
				}
				else
				{
					retval.value = false;
				}

				retval.Stop = input.LT(-1);

				retval.Tree = (CommonTree)adaptor.RulePostProcessing(root_0);
				adaptor.SetTokenBoundaries(retval.Tree, (IToken) retval.Start, (IToken) retval.Stop);

				}

			}
			catch (RecognitionException re) 
			{
				ReportError(re);
				Recover(input,re);
				retval.Tree = (CommonTree)adaptor.ErrorNode(input, (IToken) retval.Start, input.LT(-1), re);
			}
			finally 
			{
			}
			return retval;
		}
		// $ANTLR end "isNot"

		#region Fields

		protected QueryParser.DFA4 dfa4;

		#endregion Fields

		#region Init code
		/// <summary>
		/// Called once from the constructor. commonQuery depends on dfa4 being set.
		/// </summary>
		private void InitializeCyclicDFAs()
		{
			// The DFA keeps a reference back to this parser, so prediction reads this parser's
			// current input.
			this.dfa4 = new QueryParser.DFA4(this);
		}
		#endregion Init code

		#region Return scopes

		/// <summary>
		/// Return scopes: each one carries the rule's Start/Stop tokens through its base class, the
		/// rule's subtree and, where the rule computes one, a value. Callers read the value field
		/// directly. After a recognition error it keeps its default: null for Query, false for
		/// bool.
		/// </summary>
		public class fieldName_return : ParserRuleReturnScope<IToken>, IAstRuleReturnScope
		{
			private CommonTree tree;

			public object Tree
			{
				get { return tree; }
				// The object-typed setter satisfies IAstRuleReturnScope but casts to CommonTree,
				// so assigning any other node type throws.
				set { tree = (CommonTree) value; }
			}
		}

		public class fieldValue_return : ParserRuleReturnScope<IToken>, IAstRuleReturnScope
		{
			private CommonTree tree;

			public object Tree
			{
				get { return tree; }
				set { tree = (CommonTree) value; }
			}
		}

		/// <summary>
		/// value holds the TermQuery, or the AND of several TermQuerys, built by CreateTermQuery.
		/// </summary>
		public class termQuery_return : ParserRuleReturnScope<IToken>, IAstRuleReturnScope
		{
			public Query value;
			private CommonTree tree;

			public object Tree
			{
				get { return tree; }
				set { tree = (CommonTree) value; }
			}
		}

		public class rangeQuery_return : ParserRuleReturnScope<IToken>, IAstRuleReturnScope
		{
			public Query value;
			private CommonTree tree;

			public object Tree
			{
				get { return tree; }
				set { tree = (CommonTree) value; }
			}
		}

		public class prefixQuery_return : ParserRuleReturnScope<IToken>, IAstRuleReturnScope
		{
			public Query value;
			private CommonTree tree;

			public object Tree
			{
				get { return tree; }
				set { tree = (CommonTree) value; }
			}
		}

		public class postfixQuery_return : ParserRuleReturnScope<IToken>, IAstRuleReturnScope
		{
			public Query value;
			private CommonTree tree;

			public object Tree
			{
				get { return tree; }
				set { tree = (CommonTree) value; }
			}
		}

		public class wildcardQuery_return : ParserRuleReturnScope<IToken>, IAstRuleReturnScope
		{
			public Query value;
			private CommonTree tree;

			public object Tree
			{
				get { return tree; }
				set { tree = (CommonTree) value; }
			}
		}

		public class regexQuery_return : ParserRuleReturnScope<IToken>, IAstRuleReturnScope
		{
			public Query value;
			private CommonTree tree;

			public object Tree
			{
				get { return tree; }
				set { tree = (CommonTree) value; }
			}
		}

		public class query_return : ParserRuleReturnScope<IToken>, IAstRuleReturnScope
		{
			public Query value;
			private CommonTree tree;

			public object Tree
			{
				get { return tree; }
				set { tree = (CommonTree) value; }
			}
		}

		public class booleanQuery_return : ParserRuleReturnScope<IToken>, IAstRuleReturnScope
		{
			public Query value;
			private CommonTree tree;

			public object Tree
			{
				get { return tree; }
				set { tree = (CommonTree) value; }
			}
		}

		public class commonQuery_return : ParserRuleReturnScope<IToken>, IAstRuleReturnScope
		{
			public Query value;
			private CommonTree tree;

			public object Tree
			{
				get { return tree; }
				set { tree = (CommonTree) value; }
			}
		}

		/// <summary>
		/// value is true when the operator text is AND, which query combines with &amp;, and false
		/// for anything else, which query combines with |.
		/// </summary>
		public class isAnd_return : ParserRuleReturnScope<IToken>, IAstRuleReturnScope
		{
			public bool value;
			private CommonTree tree;

			public object Tree
			{
				get { return tree; }
				set { tree = (CommonTree) value; }
			}
		}

		public class isNot_return : ParserRuleReturnScope<IToken>, IAstRuleReturnScope
		{
			public bool value;
			private CommonTree tree;

			public object Tree
			{
				get { return tree; }
				set { tree = (CommonTree) value; }
			}
		}

		#endregion Return scopes

		#region DFA
		/// <summary>
		/// Lookahead automaton for the seven-way choice in commonQuery. The runtime's Predict walks
		/// these tables over upcoming token types, returns an alternative number from 1 to 7, and
		/// rewinds the input afterwards.
		/// </summary>
		protected class DFA4 : DFA
		{
			private const string DFA4_eotS =
				"\x9\uffff";
			private const string DFA4_eofS =
				"\x9\uffff";
			private const string DFA4_minS =
				"\x1\xd\x1\x6\x1\xa\x1\x11\x1\x6\x2\x1e\x2\xffff";
			private const string DFA4_maxS =
				"\x1\x11\x2\x10\x1\x11\x1\x10\x2\x1e\x2\xffff";
			private const string DFA4_acceptS =
				"\x7\uffff\x1\x1\x1\x2";
			private const string DFA4_specialS =
				"\x9\uffff}>";
			private static readonly string[] DFA4_transitionS = {
							"\x1\x2\x1\xffff\x1\x1",
							"\x1\x4\x2\x3\x6\xffff\x1\x3",
							"\x1\x5\x2\xffff\x1\x6",
							"\x1\x7\x1\x8",
							"\x1\x4\x2\x3\x6\xffff\x1\x3",
							"\x1\x8",
							"\x1\x8",
							"",
							""
			};

			/// <summary>
			/// The packed strings are expanded once per type, in static initialisers, and every
			/// DFA4 instance shares the resulting arrays.
			/// </summary>
			private static readonly short[] DFA4_eot = DFA.UnpackEncodedString(DFA4_eotS);
			private static readonly short[] DFA4_eof = DFA.UnpackEncodedString(DFA4_eofS);
			private static readonly char[] DFA4_min = DFA.UnpackEncodedStringToUnsignedChars(DFA4_minS);
			private static readonly char[] DFA4_max = DFA.UnpackEncodedStringToUnsignedChars(DFA4_maxS);
			private static readonly short[] DFA4_accept = DFA.UnpackEncodedString(DFA4_acceptS);
			private static readonly short[] DFA4_special = DFA.UnpackEncodedString(DFA4_specialS);
			private static readonly short[][] DFA4_transition = System.Array.ConvertAll(DFA4_transitionS, DFA.UnpackEncodedString);

			/// <summary>
			/// decisionNumber identifies this decision in error reports. The table fields are the
			/// ones the base DFA reads during Predict.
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
			/// The rule text shown in no-viable-alternative errors that this decision raises.
			/// </summary>
			public override string Description
			{
				get { return "227:1: commonQuery returns [Query value] : ( termQuery | prefixQuery | postfixQuery | wildcardQuery | rangeQuery | regexQuery | '(' query ')' );"; }
			}
		}

		#endregion DFA

		#region Follow sets
		/// <summary>
		/// Follow sets: each bitset lists the token types that may come after one grammar element.
		/// PushFollow stacks them before sub-rule calls, and Recover uses the stack to skip tokens
		/// until it finds one that fits.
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

		#endregion Follow sets
	}
}
