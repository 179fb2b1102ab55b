// Stand-in for the two classes of the string obfuscator that src/Search/Parsers/QueryLexer.cs calls.
// The lexer's strings and tables stay hidden: nothing here decodes them, every member throws.
using System;

namespace eoP53YVgQa1lbB0Xy6
{
    internal static class eGujxxQN0KjsXHehk2
    {
        internal static void BxbonfBzpPCFR()
        {
            throw new NotSupportedException(eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.Hidden);
        }
    }
}

namespace eIOTCwgtN7fvJXNYMS
{
    internal static class emYpxP33xAq8jO8oJ1
    {
        internal const string Hidden = "The query lexer's strings are hidden by an obfuscator and are not decoded: query strings are not supported, search with Query objects.";

        internal static string eopWKtZX1(int id)
        {
            throw new NotSupportedException(Hidden);
        }
    }
}
