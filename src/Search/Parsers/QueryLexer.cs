/*
 * Turns query text into tokens for a parser. The ANTLR runtime's token loop calls mTokens for each
 * token. mTokens asks the DFA7 prediction tables which of 36 rules applies at the current
 * position, then runs that rule method. The rule method consumes characters and records the
 * token's type and channel in the shared recognizer state. The static constructor unpacks the
 * tables once, and they are shared by every instance. Each constructor that takes a stream builds
 * its own DFA7 over those tables through InitializeCyclicDFAs, and mTokens needs that DFA in place
 * before it runs.
 */
namespace Zendarel.Search.Parsers {
    using Antlr.Runtime;
    
    
    /// <summary>
    /// Rule methods named mX produce the token type held in the constant X. Literal rules mT__11 to
    /// mT__39 each match one fixed text or character. The named rules match character classes:
    /// letters, CJK ideographs, digits, punctuation symbols, quotes, quoted runs and whitespace.
    /// </summary>
    public class QueryLexer : Lexer {
        
        /// <summary>
        /// Token type numbers shared with any parser built on the same vocabulary. Types 4 to 10
        /// belong to the named rules, and 11 to 39 to the literal rules. Changing a value here
        /// changes what the parser receives.
        /// </summary>
        public const int T__29 = 29;
        
        public const int T__28 = 28;
        
        public const int T__27 = 27;
        
        public const int NBR = 5;
        
        public const int SYMBOL = 6;
        
        public const int T__26 = 26;
        
        public const int T__25 = 25;
        
        public const int T__24 = 24;
        
        public const int T__23 = 23;
        
        public const int T__22 = 22;
        
        public const int T__21 = 21;
        
        public const int T__20 = 20;
        
        /// <summary>
        /// The runtime's end-of-input marker. Lookahead returns -1 past the last character, and the
        /// character tests below rely on it falling outside every range they accept.
        /// </summary>
        public const int EOF = -1;
        
        public const int CRITICAL = 7;
        
        public const int T__30 = 30;
        
        public const int T__19 = 19;

        public const int T__31 = 31;
        
        /// <summary>
        /// Type of a lone double-quote token. mCRITICAL also calls mQUOTE to match its opening and
        /// closing delimiters.
        /// </summary>
        public const int QUOTE = 9;
        
        public const int T__32 = 32;
        
        public const int T__16 = 16;
        
        public const int T__33 = 33;
        
        /// <summary>
        /// Whitespace tokens get this type but are sent on the hidden channel by mWS, so a parser
        /// reading the default channel does not see them.
        /// </summary>
        public const int WS = 10;
        
        public const int T__15 = 15;
        
        public const int T__34 = 34;
        
        public const int T__18 = 18;
        
        public const int T__35 = 35;
        
        public const int T__17 = 17;
        
        public const int T__36 = 36;
        
        public const int T__12 = 12;
        
        public const int T__37 = 37;
        
        public const int T__11 = 11;
        
        public const int T__38 = 38;
        
        public const int T__14 = 14;
        
        public const int T__39 = 39;
        
        public const int T__13 = 13;
        
        public const int EN = 4;
        
        public const int CN = 8;
        
        private const string DFA7_eotS = "";
        
        private const string DFA7_eofS = "|\uFFFF";
        
        private const string DFA7_minS = "";
        
        private const string DFA7_maxS = "";
        
        private const string DFA7_acceptS = "";
        
        private const string DFA7_specialS = "";

        /// <summary>
        /// Runs once per type, before any instance exists, so every DFA7 created later can copy
        /// finished arrays.
        /// </summary>
        static QueryLexer() {
            eoP53YVgQa1lbB0Xy6.eGujxxQN0KjsXHehk2.BxbonfBzpPCFR();
            // One packed row per DFA state, listing that state's outgoing edges. Some rows are
            // empty strings and unpack to empty arrays.
            DFA7_transitionS = new string[]{eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(9584), eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(9816), eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(9832), "", eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(9848), eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(9856), "", "", "", eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(9864), eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(9880), eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(9896), eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(9904), eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(9912), eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(9920), "", "", eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(9928), eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(9936), "", eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(9944), eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(9952), "", "", eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(9960), eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(9968), "", "", "", "", eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(9976), "", eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(9992), eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(10008), eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(10024), eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(10040), eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(10056), eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(10064), eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(10072), eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(10080), eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(10088), eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(10096), eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(10104), eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(10112), eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(10120), eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(10128), eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(10136), eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(10144), eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(10152), eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(10168), eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(10184), eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(10192), "", "", "", "", "", "", eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(10200), eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(10208), eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(10216), eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(10224), eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(10232), eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(10240), eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(10248), eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(10256), eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(10264), eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(10272), eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(10280), eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(10296), "", "", eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(10312), eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(10328), eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(10344), eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(10352), eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(10360), eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(10368), eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(10376), eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(10384), eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(10392), eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(10400), eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(10408), eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(10416), "", "", "", "", eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(10424), eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(10432), eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(10440), eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(10448), eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(10456), eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(10464), eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(10472), eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(10480), eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(10488), eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(10504), eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(10520), eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(10528), eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(10536), eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(10552), eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(10560), eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(10576), eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(10584), eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(10592), "", "", eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(10600), eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(10616), "", eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(10632), "", eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(10648), eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(10664), eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(10672), "", "", "", "", eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(10680), eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(10696), "", ""};
            // DFA.UnpackEncodedString expands run-length pairs of count and value into a flat
            // short array. The eot, eof, accept and special arrays each get one entry per DFA
            // state.
            DFA7_eot = Antlr.Runtime.DFA.UnpackEncodedString(eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(10712));
            DFA7_eof = Antlr.Runtime.DFA.UnpackEncodedString(eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(10924));
            // min and max give, for each state, the lowest and highest input character that has an
            // edge. Prediction compares the lookahead against this range before it indexes the
            // transition row.
            DFA7_min = Antlr.Runtime.DFA.UnpackEncodedStringToUnsignedChars(eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(10932));
            DFA7_max = Antlr.Runtime.DFA.UnpackEncodedStringToUnsignedChars(eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(11312));
            // accept holds the predicted alternative, 1 to 36, for final states. special marks the
            // states whose next step is decided by DFA7_SpecialStateTransition rather than by a
            // table lookup.
            DFA7_accept = Antlr.Runtime.DFA.UnpackEncodedString(eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(11692));
            DFA7_special = Antlr.Runtime.DFA.UnpackEncodedString(eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(11900));
            // The transition rows are built after DFA7_transitionS is filled, because ConvertAll
            // reads that array.
            DFA7_transition = System.Array.ConvertAll(DFA7_transitionS, Antlr.Runtime.DFA.UnpackEncodedString);
        }
        
        /// <summary>
        /// Packed source for DFA7_transition. Only the static constructor reads it.
        /// </summary>
        private static readonly string[] DFA7_transitionS;
        
        private static readonly short[] DFA7_eot;
        
        private static readonly short[] DFA7_eof;
        
        private static readonly char[] DFA7_min;
        
        private static readonly char[] DFA7_max;
        
        private static readonly short[] DFA7_accept;
        
        private static readonly short[] DFA7_special;
        
        /// <summary>
        /// Jagged table: the row is the DFA state, and the column is the lookahead character minus
        /// that state's min entry.
        /// </summary>
        private static readonly short[][] DFA7_transition;
        
        /// <summary>
        /// Per-instance predictor used by mTokens. It stays null until InitializeCyclicDFAs runs.
        /// </summary>
        protected DFA7 dfa7;

        /// <summary>
        /// The base lexer gets no input stream here, so a character stream must be supplied through
        /// the base class before tokens are requested.
        /// </summary>
        public QueryLexer() {
            eoP53YVgQa1lbB0Xy6.eGujxxQN0KjsXHehk2.BxbonfBzpPCFR();
            InitializeCyclicDFAs();
        }

        /// <summary>
        /// Chains to the two-argument constructor with a null shared state. That constructor has
        /// already built dfa7 by the time this body runs.
        /// </summary>
        public QueryLexer(ICharStream input)
                : this(input, null) {
            eoP53YVgQa1lbB0Xy6.eGujxxQN0KjsXHehk2.BxbonfBzpPCFR();
        }

        /// <summary>
        /// The shared state holds the type and channel fields that every rule method writes.
        /// Passing null lets the base class create one.
        /// </summary>
        public QueryLexer(ICharStream input, RecognizerSharedState state)
                : base(input, state) {
            eoP53YVgQa1lbB0Xy6.eGujxxQN0KjsXHehk2.BxbonfBzpPCFR();
            InitializeCyclicDFAs();
        }
        
        public override string GrammarFileName {
            get {
                string a = eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(9136);
                return a;
            }
        }

        // $ANTLR start T__11
        public void mT__11() {
            // Literal rule pattern: match the text, then record the type and channel. If Match
            // throws, state.type and state.channel keep their previous values and the exception
            // goes to the caller.
            try {
                // Held in a local and copied to state only after a successful match.
                int type = T__11;
                // Default channel, so a parser sees this token. Only mWS changes its channel.
                int channel = Antlr.Runtime.TokenChannels.Default;
                {
                    // Matches the whole literal from the string table character by character. The
                    // first differing character makes the base Match throw a
                    // MismatchedTokenException.
                    Match(eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(9324));
                }
                // After mTokens returns, the base lexer's token loop reads state.type and
                // state.channel to build the emitted token.
                state.type = type;
                state.channel = channel;
            }
            finally {
            }
        }

        // $ANTLR end T__11

        // $ANTLR start T__12
        public void mT__12() {
            try {
                int type = T__12;
                int channel = Antlr.Runtime.TokenChannels.Default;
                {
                    // Same pattern as mT__11 with a different literal text.
                    Match(eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(9332));
                }
                state.type = type;
                state.channel = channel;
            }
            finally {
            }
        }

        // $ANTLR end T__12

        // $ANTLR start T__13
        public void mT__13() {
            try {
                int type = T__13;
                int channel = Antlr.Runtime.TokenChannels.Default;
                {
                    // Match(int) compares a single character code. 61 is '=' in ASCII, so exactly
                    // one character is consumed.
                    Match(61);
                }
                state.type = type;
                state.channel = channel;
            }
            finally {
            }
        }

        // $ANTLR end T__13

        // $ANTLR start T__14
        public void mT__14() {
            try {
                int type = T__14;
                int channel = Antlr.Runtime.TokenChannels.Default;
                {
                    // Literal text from the string table. Any mismatch throws before the type is
                    // recorded.
                    Match(eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(9340));
                }
                state.type = type;
                state.channel = channel;
            }
            finally {
            }
        }

        // $ANTLR end T__14

        // $ANTLR start T__15
        public void mT__15() {
            try {
                int type = T__15;
                int channel = Antlr.Runtime.TokenChannels.Default;
                {
                    // Literal text from the string table. Any mismatch throws before the type is
                    // recorded.
                    Match(eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(9348));
                }
                state.type = type;
                state.channel = channel;
            }
            finally {
            }
        }

        // $ANTLR end T__15

        // $ANTLR start T__16
        public void mT__16() {
            try {
                int type = T__16;
                int channel = Antlr.Runtime.TokenChannels.Default;
                {
                    // Literal text from the string table. Any mismatch throws before the type is
                    // recorded.
                    Match(eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(9356));
                }
                state.type = type;
                state.channel = channel;
            }
            finally {
            }
        }

        // $ANTLR end T__16

        // $ANTLR start T__17
        public void mT__17() {
            try {
                int type = T__17;
                int channel = Antlr.Runtime.TokenChannels.Default;
                {
                    // Literal text from the string table. Any mismatch throws before the type is
                    // recorded.
                    Match(eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(9374));
                }
                state.type = type;
                state.channel = channel;
            }
            finally {
            }
        }

        // $ANTLR end T__17

        // $ANTLR start T__18
        public void mT__18() {
            try {
                int type = T__18;
                int channel = Antlr.Runtime.TokenChannels.Default;
                {
                    // Single character code 91, which is '['.
                    Match(91);
                }
                state.type = type;
                state.channel = channel;
            }
            finally {
            }
        }

        // $ANTLR end T__18

        // $ANTLR start T__19
        public void mT__19() {
            try {
                int type = T__19;
                int channel = Antlr.Runtime.TokenChannels.Default;
                {
                    // Single character code 44, which is ','.
                    Match(44);
                }
                state.type = type;
                state.channel = channel;
            }
            finally {
            }
        }

        // $ANTLR end T__19

        // $ANTLR start T__20
        public void mT__20() {
            try {
                int type = T__20;
                int channel = Antlr.Runtime.TokenChannels.Default;
                {
                    // Single character code 93, which is ']'.
                    Match(93);
                }
                state.type = type;
                state.channel = channel;
            }
            finally {
            }
        }

        // $ANTLR end T__20

        // $ANTLR start T__21
        public void mT__21() {
            try {
                int type = T__21;
                int channel = Antlr.Runtime.TokenChannels.Default;
                {
                    // Literal text from the string table, matched in full or the rule throws.
                    Match(eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(9392));
                }
                state.type = type;
                state.channel = channel;
            }
            finally {
            }
        }

        // $ANTLR end T__21

        // $ANTLR start T__22
        public void mT__22() {
            try {
                int type = T__22;
                int channel = Antlr.Runtime.TokenChannels.Default;
                {
                    // Literal text from the string table, matched in full or the rule throws.
                    Match(eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(9408));
                }
                state.type = type;
                state.channel = channel;
            }
            finally {
            }
        }

        // $ANTLR end T__22

        // $ANTLR start T__23
        public void mT__23() {
            try {
                int type = T__23;
                int channel = Antlr.Runtime.TokenChannels.Default;
                {
                    // Literal text from the string table, matched in full or the rule throws.
                    Match(eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(9424));
                }
                state.type = type;
                state.channel = channel;
            }
            finally {
            }
        }

        // $ANTLR end T__23

        // $ANTLR start T__24
        public void mT__24() {
            try {
                int type = T__24;
                int channel = Antlr.Runtime.TokenChannels.Default;
                {
                    // Literal text from the string table, matched in full or the rule throws.
                    Match(eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(9442));
                }
                state.type = type;
                state.channel = channel;
            }
            finally {
            }
        }

        // $ANTLR end T__24

        // $ANTLR start T__25
        public void mT__25() {
            try {
                int type = T__25;
                int channel = Antlr.Runtime.TokenChannels.Default;
                {
                    // Literal text from the string table, matched in full or the rule throws.
                    Match(eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(9460));
                }
                state.type = type;
                state.channel = channel;
            }
            finally {
            }
        }

        // $ANTLR end T__25

        // $ANTLR start T__26
        public void mT__26() {
            try {
                int type = T__26;
                int channel = Antlr.Runtime.TokenChannels.Default;
                {
                    // Literal text from the string table, matched in full or the rule throws.
                    Match(eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(9480));
                }
                state.type = type;
                state.channel = channel;
            }
            finally {
            }
        }

        // $ANTLR end T__26

        // $ANTLR start T__27
        public void mT__27() {
            try {
                int type = T__27;
                int channel = Antlr.Runtime.TokenChannels.Default;
                {
                    // Literal text from the string table, matched in full or the rule throws.
                    Match(eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(9500));
                }
                state.type = type;
                state.channel = channel;
            }
            finally {
            }
        }

        // $ANTLR end T__27

        // $ANTLR start T__28
        public void mT__28() {
            try {
                int type = T__28;
                int channel = Antlr.Runtime.TokenChannels.Default;
                {
                    // Literal text from the string table, matched in full or the rule throws.
                    Match(eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(9514));
                }
                state.type = type;
                state.channel = channel;
            }
            finally {
            }
        }

        // $ANTLR end T__28

        // $ANTLR start T__29
        public void mT__29() {
            try {
                int type = T__29;
                int channel = Antlr.Runtime.TokenChannels.Default;
                {
                    // Single character code 40, which is '('.
                    Match(40);
                }
                state.type = type;
                state.channel = channel;
            }
            finally {
            }
        }

        // $ANTLR end T__29

        // $ANTLR start T__30
        public void mT__30() {
            try {
                int type = T__30;
                int channel = Antlr.Runtime.TokenChannels.Default;
                {
                    // Single character code 41, which is ')'.
                    Match(41);
                }
                state.type = type;
                state.channel = channel;
            }
            finally {
            }
        }

        // $ANTLR end T__30

        // $ANTLR start T__31
        public void mT__31() {
            try {
                int type = T__31;
                int channel = Antlr.Runtime.TokenChannels.Default;
                {
                    // Literal text from the string table, matched in full or the rule throws.
                    Match(eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(9528));
                }
                state.type = type;
                state.channel = channel;
            }
            finally {
            }
        }

        // $ANTLR end T__31

        // $ANTLR start T__32
        public void mT__32() {
            try {
                int type = T__32;
                int channel = Antlr.Runtime.TokenChannels.Default;
                {
                    // Literal text from the string table, matched in full or the rule throws.
                    Match(eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(9538));
                }
                state.type = type;
                state.channel = channel;
            }
            finally {
            }
        }

        // $ANTLR end T__32

        // $ANTLR start T__33
        public void mT__33() {
            try {
                int type = T__33;
                int channel = Antlr.Runtime.TokenChannels.Default;
                {
                    // Single character code 38, which is '&'.
                    Match(38);
                }
                state.type = type;
                state.channel = channel;
            }
            finally {
            }
        }

        // $ANTLR end T__33

        // $ANTLR start T__34
        public void mT__34() {
            try {
                int type = T__34;
                int channel = Antlr.Runtime.TokenChannels.Default;
                {
                    // Literal text from the string table, matched in full or the rule throws.
                    Match(eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(9548));
                }
                state.type = type;
                state.channel = channel;
            }
            finally {
            }
        }

        // $ANTLR end T__34

        // $ANTLR start T__35
        public void mT__35() {
            try {
                int type = T__35;
                int channel = Antlr.Runtime.TokenChannels.Default;
                {
                    // Literal text from the string table, matched in full or the rule throws.
                    Match(eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(9556));
                }
                state.type = type;
                state.channel = channel;
            }
            finally {
            }
        }

        // $ANTLR end T__35

        // $ANTLR start T__36
        public void mT__36() {
            try {
                int type = T__36;
                int channel = Antlr.Runtime.TokenChannels.Default;
                {
                    // Single character code 124, which is '|'.
                    Match(124);
                }
                state.type = type;
                state.channel = channel;
            }
            finally {
            }
        }

        // $ANTLR end T__36

        // $ANTLR start T__37
        public void mT__37() {
            try {
                int type = T__37;
                int channel = Antlr.Runtime.TokenChannels.Default;
                {
                    // The argument is the constant T__33, whose value is 33. Match(int) treats it
                    // as a character code, so this matches the single character '!', not a token
                    // of type 33.
                    Match(T__33);
                }
                state.type = type;
                state.channel = channel;
            }
            finally {
            }
        }

        // $ANTLR end T__37

        // $ANTLR start T__38
        public void mT__38() {
            try {
                int type = T__38;
                int channel = Antlr.Runtime.TokenChannels.Default;
                {
                    // Literal text from the string table, matched in full or the rule throws.
                    Match(eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(9564));
                }
                state.type = type;
                state.channel = channel;
            }
            finally {
            }
        }

        // $ANTLR end T__38

        // $ANTLR start T__39
        public void mT__39() {
            try {
                int type = T__39;
                int channel = Antlr.Runtime.TokenChannels.Default;
                {
                    // Literal text from the string table, matched in full or the rule throws.
                    Match(eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(9574));
                }
                state.type = type;
                state.channel = channel;
            }
            finally {
            }
        }

        // $ANTLR end T__39

        // $ANTLR start EN
        public void mEN() {
            try {
                int type = EN;
                int channel = Antlr.Runtime.TokenChannels.Default;
                // Counts consumed letters so the loop can require at least one.
                int cnt11 = 0;
                {
                    // Greedy loop over ASCII letters only, so accented or other non-ASCII letters
                    // end the run. For "abc1" it consumes a, b and c, then stops at '1' with a
                    // three-letter token.
                    for (; ; ) {
                        int alt11 = 2;
                        int LA11_0 = input.LA(1);
                        bool isLetter = ((LA11_0 >= 'A' && LA11_0 <= 'Z') || (LA11_0 >= 'a' && LA11_0 <= 'z'));
                        if (isLetter) {
                            alt11 = 1;
                        }
                        // With no letter consumed yet, the rule cannot produce an empty token, so
                        // it throws EarlyExitException. Once it has one or more, it just ends the
                        // token at the current position.
                        if (alt11 != 1) {
                            if (cnt11 >= 1)
                                break;
                            EarlyExitException eee11 =
                                new EarlyExitException(1, input);
                            throw eee11;
                        }
                        // Repeats the letter test as a set match. On success it consumes one
                        // character; otherwise Recover runs before the exception is rethrown.
                        if ((input.LA(1) >= 'A' && input.LA(1) <= 'Z') || (input.LA(1) >= 'a' && input.LA(1) <= 'z')) {
                            input.Consume();
                        }
                        else {
                            MismatchedSetException mse = new MismatchedSetException(null, input);
                            Recover(mse);
                            throw mse;
                        }
                        cnt11++;
                    }
                }
                state.type = type;
                state.channel = channel;
            }
            finally {
            }
        }

        // $ANTLR end EN

        // $ANTLR start CN
        public void mCN() {
            try {
                int type = CN;
                int channel = Antlr.Runtime.TokenChannels.Default;
                // Counts consumed ideographs so the loop can require at least one.
                int cnt12 = 0;
                {
                    for (; ; ) {
                        int alt12 = 2;
                        int LA12_0 = input.LA(1);
                        // Code points U+4E00 through U+9FA5, inside the CJK Unified Ideographs
                        // block. Characters above U+9FA5, and CJK punctuation, end the run.
                        bool isHanzi = (LA12_0 >= '\u4E00' && LA12_0 <= '\u9FA5');
                        if (isHanzi) {
                            alt12 = 1;
                        }
                        if (alt12 != 1) {
                            if (cnt12 >= 1)
                                break;
                            EarlyExitException eee12 =
                                new EarlyExitException(2, input);
                            throw eee12;
                        }
                        // MatchRange consumes the character, or throws MismatchedRangeException if
                        // it falls outside the range.
                        MatchRange('\u4E00', '\u9FA5');
                        cnt12++;
                    }
                }
                state.type = type;
                state.channel = channel;
            }
            finally {
            }
        }

        // $ANTLR end CN

        // $ANTLR start NBR
        public void mNBR() {
            try {
                int type = NBR;
                int channel = Antlr.Runtime.TokenChannels.Default;
                // Counts consumed digits so the loop can require at least one.
                int cnt13 = 0;
                {
                    for (; ; ) {
                        int alt13 = 2;
                        int LA13_0 = input.LA(1);
                        // ASCII digits only. No sign, decimal point or exponent is part of this
                        // token, so in "12.5" this rule consumes "12" and stops at '.'.
                        bool isDigit = (LA13_0 >= '0' && LA13_0 <= '9');
                        if (isDigit) {
                            alt13 = 1;
                        }
                        // An empty run throws EarlyExitException. A run of one or more digits ends
                        // normally.
                        if (alt13 != 1) {
                            if (cnt13 >= 1)
                                break;
                            EarlyExitException eee13 =
                                new EarlyExitException(3, input);
                            throw eee13;
                        }
                        MatchRange('0', '9');
                        cnt13++;
                    }
                }
                state.type = type;
                state.channel = channel;
            }
            finally {
            }
        }

        // $ANTLR end NBR

        // $ANTLR start SYMBOL
        public void mSYMBOL() {
            try {
                int type = SYMBOL;
                int channel = Antlr.Runtime.TokenChannels.Default;
                // Counts consumed symbol characters so the loop can require at least one.
                int cnt14 = 0;
                {
                    for (; ; ) {
                        int alt14 = 2;
                        int LA14_0 = input.LA(1);
                        // The range '-' to '.' covers just those two characters, so the class is
                        // '-', '.', ':' and '_'. For "-_:x" the rule consumes three characters and
                        // stops at 'x'.
                        bool isSymbol = ((LA14_0 >= '-' && LA14_0 <= '.') || LA14_0 == ':' || LA14_0 == '_');
                        if (isSymbol) {
                            alt14 = 1;
                        }
                        if (alt14 != 1) {
                            if (cnt14 >= 1)
                                break;
                            EarlyExitException eee14 =
                                new EarlyExitException(4, input);
                            throw eee14;
                        }
                        // Repeats the class test as a set match before consuming. Otherwise it
                        // calls Recover and throws MismatchedSetException.
                        if ((input.LA(1) >= '-' && input.LA(1) <= '.') || input.LA(1) == ':' || input.LA(1) == '_') {
                            input.Consume();
                        }
                        else {
                            MismatchedSetException mse = new MismatchedSetException(null, input);
                            Recover(mse);
                            throw mse;
                        }
                        cnt14++;
                    }
                }
                state.type = type;
                state.channel = channel;
            }
            finally {
            }
        }

        // $ANTLR end SYMBOL

        // $ANTLR start QUOTE
        public void mQUOTE() {
            try {
                int type = QUOTE;
                int channel = Antlr.Runtime.TokenChannels.Default;
                {
                    // The argument is the constant T__34, whose value is 34, and Match(int) treats
                    // it as character code 34, the double quote. This is the character that
                    // mCRITICAL's body test excludes.
                    Match(T__34);
                }
                state.type = type;
                state.channel = channel;
            }
            finally {
            }
        }

        // $ANTLR end QUOTE

        // $ANTLR start CRITICAL
        public void mCRITICAL() {
            try {
                int type = CRITICAL;
                int channel = Antlr.Runtime.TokenChannels.Default;
                // Counts body characters. A pair of quotes with nothing between them throws
                // EarlyExitException instead of producing a token.
                int cnt15 = 0;
                {
                    // Opening delimiter, matched through the QUOTE rule method. That method also
                    // writes state.type, but the assignments at the end of this method overwrite
                    // it.
                    this.mQUOTE();
                    for (; ; ) {
                        int alt15 = 2;
                        int LA15_0 = input.LA(1);
                        // Every character except the double quote, including line breaks. There is
                        // no escape for an inner quote. For "\"a b\"" the body consumes 'a', ' '
                        // and 'b'.
                        bool isNotQuote = ((LA15_0 >= 0 && LA15_0 <= '!') || (LA15_0 >= '#' && LA15_0 <= '\uFFFF'));
                        if (isNotQuote) {
                            alt15 = 1;
                        }
                        // Reaching a double quote, or end of input (-1 fails the >= 0 test), ends
                        // the body once it has at least one character.
                        if (alt15 != 1) {
                            if (cnt15 >= 1)
                                break;
                            EarlyExitException eee15 =
                                new EarlyExitException(5, input);
                            throw eee15;
                        }
                        // Set match over the same class as the lookahead test. It consumes the
                        // character, or calls Recover and throws.
                        if ((input.LA(1) >= 0 && input.LA(1) <= '!') || (input.LA(1) >= '#' && input.LA(1) <= '\uFFFF')) {
                            input.Consume();
                        }
                        else {
                            MismatchedSetException mse = new MismatchedSetException(null, input);
                            Recover(mse);
                            throw mse;
                        }
                        cnt15++;
                    }
                    // Closing delimiter. If the input ended before a closing quote, this Match
                    // throws, so an unterminated quoted run never becomes a token.
                    this.mQUOTE();
                }
                state.type = type;
                state.channel = channel;
            }
            finally {
            }
        }

        // $ANTLR end CRITICAL

        // $ANTLR start WS
        public void mWS() {
            try {
                int type = WS;
                int channel = Antlr.Runtime.TokenChannels.Default;
                // Counts whitespace characters so the loop can require at least one.
                int cnt16 = 0;
                {
                    for (; ; ) {
                        int alt16 = 2;
                        int LA16_0 = input.LA(1);
                        // Tab and line feed (9–10), form feed and carriage return (12–13), and
                        // space. Vertical tab (11) and non-ASCII spaces are not included.
                        bool isWhitespace = ((LA16_0 >= '\t' && LA16_0 <= '\n') || (LA16_0 >= '\f' && LA16_0 <= '\r') || LA16_0 == ' ');
                        if (isWhitespace) {
                            alt16 = 1;
                        }
                        // An empty run throws EarlyExitException. Otherwise the run of one or more
                        // whitespace characters becomes a single token.
                        if (alt16 != 1) {
                            if (cnt16 >= 1)
                                break;
                            EarlyExitException eee16 =
                                new EarlyExitException(6, input);
                            throw eee16;
                        }
                        // Set match over the same whitespace class. It consumes the character, or
                        // calls Recover and throws MismatchedSetException.
                        if ((input.LA(1) >= '\t' && input.LA(1) <= '\n') || (input.LA(1) >= '\f' && input.LA(1) <= '\r') || input.LA(1) == ' ') {
                            input.Consume();
                        }
                        else {
                            MismatchedSetException mse = new MismatchedSetException(null, input);
                            Recover(mse);
                            throw mse;
                        }
                        cnt16++;
                    }
                    // Set after the loop, so it applies only when at least one character matched.
                    // Moving the token to the hidden channel keeps it in the token stream but away
                    // from a parser reading the default channel.
                    channel = Antlr.Runtime.TokenChannels.Hidden;
                }
                state.type = type;
                state.channel = channel;
            }
            finally {
            }
        }

        // $ANTLR end WS

        public override void mTokens() {
            // The starting value is overwritten at once. Predict either returns an alternative
            // from 1 to 36 or throws NoViableAltException when no rule can start at the current
            // character.
            int alt17 = 36;
            alt17 = dfa7.Predict(input);
            // Alternatives map in order: 1–29 to mT__11 through mT__39, then 30 EN, 31 CN, 32 NBR,
            // 33 SYMBOL, 34 QUOTE, 35 CRITICAL and 36 WS. Adding or reordering rules means the
            // tables and these case numbers must change together.
            switch (alt17) {
                case 1:
                    {
                        mT__11();
                    }
                    break;
                case 2:
                    {
                        mT__12();
                    }
                    break;
                case 3:
                    {
                        mT__13();
                    }
                    break;
                case 4:
                    {
                        mT__14();
                    }
                    break;
                case 5:
                    {
                        mT__15();
                    }
                    break;
                case 6:
                    {
                        mT__16();
                    }
                    break;
                case 7:
                    {
                        mT__17();
                    }
                    break;
                case 8:
                    {
                        mT__18();
                    }
                    break;
                case 9:
                    {
                        mT__19();
                    }
                    break;
                case 10:
                    {
                        mT__20();
                    }
                    break;
                case 11:
                    {
                        mT__21();
                    }
                    break;
                case 12:
                    {
                        mT__22();
                    }
                    break;
                case 13:
                    {
                        mT__23();
                    }
                    break;
                case 14:
                    {
                        mT__24();
                    }
                    break;
                case 15:
                    {
                        mT__25();
                    }
                    break;
                case 16:
                    {
                        mT__26();
                    }
                    break;
                case 17:
                    {
                        mT__27();
                    }
                    break;
                case 18:
                    {
                        mT__28();
                    }
                    break;
                case 19:
                    {
                        mT__29();
                    }
                    break;
                case 20:
                    {
                        mT__30();
                    }
                    break;
                case 21:
                    {
                        mT__31();
                    }
                    break;
                case 22:
                    {
                        mT__32();
                    }
                    break;
                case 23:
                    {
                        mT__33();
                    }
                    break;
                case 24:
                    {
                        mT__34();
                    }
                    break;
                case 25:
                    {
                        mT__35();
                    }
                    break;
                case 26:
                    {
                        mT__36();
                    }
                    break;
                case 27:
                    {
                        mT__37();
                    }
                    break;
                case 28:
                    {
                        mT__38();
                    }
                    break;
                case 29:
                    {
                        mT__39();
                    }
                    break;
                case 30:
                    {
                        mEN();
                    }
                    break;
                case 31:
                    {
                        mCN();
                    }
                    break;
                case 32:
                    {
                        mNBR();
                    }
                    break;
                case 33:
                    {
                        mSYMBOL();
                    }
                    break;
                case 34:
                    {
                        // A lone double quote becomes its own token only when prediction picks
                        // this alternative over the quoted-run rule in the next case.
                        mQUOTE();
                    }
                    break;
                case 35:
                    {
                        mCRITICAL();
                    }
                    break;
                case 36:
                    {
                        mWS();
                    }
                    break;
            }
        }

        /// <summary>
        /// Called from the constructors that reach it. mTokens uses dfa7 without a null check, so
        /// skipping this call makes the first prediction fail.
        /// </summary>
        private void InitializeCyclicDFAs() {
            // Passes DFA7_SpecialStateTransition as the handler the DFA calls for states flagged
            // in the special table.
            this.dfa7 = new DFA7(this, DFA7_SpecialStateTransition);
        }

        /// <summary>
        /// Table-driven predictor for decision 7, the choice among the 36 token rules made in
        /// mTokens.
        /// </summary>
        protected class DFA7 : DFA {
            
            public DFA7(BaseRecognizer recognizer, SpecialStateTransitionHandler t) : base(t) {
                eoP53YVgQa1lbB0Xy6.eGujxxQN0KjsXHehk2.BxbonfBzpPCFR();
                // The recognizer reference and decision number are carried into the
                // NoViableAltException built when prediction fails.
                this.recognizer = recognizer;
                this.decisionNumber = 7;
                // Every instance points at the same static arrays. Prediction only reads them, so
                // they are not copied per lexer.
                this.eot = QueryLexer.DFA7_eot;
                this.eof = QueryLexer.DFA7_eof;
                this.min = QueryLexer.DFA7_min;
                this.max = QueryLexer.DFA7_max;
                this.accept = QueryLexer.DFA7_accept;
                this.special = QueryLexer.DFA7_special;
                this.transition = QueryLexer.DFA7_transition;
}
            
            public override string Description {
                get {
                    string a = eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(11930);
                    return a;
                }
            }
        }

        /// <summary>
        /// Handles DFA states whose next move is computed in code. Here s is the index taken from
        /// the special table, not the DFA state number.
        /// </summary>
        protected internal int DFA7_SpecialStateTransition(DFA dfa, int s, IIntStream _input) {
            IIntStream input = _input;
        	// Keeps the incoming index, because s is reassigned below and the error needs the
        	// original value.
        	int _s = s;
            switch ( s ) {
                case 0 : 
                    // Looks at the next character without consuming it. Prediction only peeks, and
                    // the chosen rule method does the consuming afterwards.
                    int LA7_51 = input.LA(1);
                    s = -1;
                    // Any character other than the double quote, including code 0, leads to state
                    // 53. A double quote or end of input (-1) leads to state 52.
                    if ((LA7_51 >= 0 && LA7_51 <= '!') || (LA7_51 >= '#' && LA7_51 <= '\uFFFF'))
                        s = 53;
                    else
                        s = 52;
                    // Both branches above assign 52 or 53, so for index 0 this return is always
                    // taken.
                    if (s >= 0)
                        return s;
                    break;
            }
            // Reached only for an index with no case. It reports the failure to the DFA, then
            // throws so that mTokens does not run any rule.
            NoViableAltException nvae =
                new NoViableAltException(dfa.Description, 7, _s, input);
            dfa.Error(nvae);
            throw nvae;
        }
    }
}
