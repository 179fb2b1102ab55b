/*
 * Checks that the standard analyzer splits mixed Chinese and Latin text into dictionary words,
 * lower-cased Latin words and digit runs, each tagged with the character offset where it starts.
 * It also checks that the analyzer's regex filter and dictionary filter drop matching tokens.
 * Create builds an analyzer from a word list beside the test binaries with the Latin preprocessor
 * and a chosen direction. Words drains a token stream into "keyword@start" strings so one
 * assertion covers both text and offsets.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using Xunit;
using Zendarel.Analysis;
using Zendarel.Analysis.Analyzers;
using Zendarel.Analysis.WordPreprocessors;
using Zendarel.Helpers;

namespace Zendarel.Tests.Analysis
{
    public class AnalyzerTests
    {
        static StandardAnalyzer Create(WordProcessType type)
        {
            StandardAnalyzer analyzer = new StandardAnalyzer();
            // The word list is read from the build output folder, so words.txt has to be copied
            // there with the tests.
            analyzer.WordDict = DictionaryHelper.Open(Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "Analysis", "words.txt"), Encoding.UTF8);
            analyzer.WordPreproc = new LatinPreprocessor();
            analyzer.WordProcType = type;
            return analyzer;
        }

        static List<string> Words(IAnalyzer analyzer, string text)
        {
            List<string> words = new List<string>();
            // The using block disposes the stream once Next has returned false.
            using (ITokenStream stream = analyzer.GetTokenStream(text))
                while (stream.Next())
                    words.Add(stream.Current.Keyword + "@" + stream.Current.Start);
            return words;
        }

        [Theory]
        [InlineData(WordProcessType.Forward)]
        [InlineData(WordProcessType.Backward)]
        [InlineData(WordProcessType.Both)]
        public void MixedTextGivesDictionaryWordsLatinWordsAndNumbers(WordProcessType type)
        {
            // Offsets count characters of the input: "天安门" ends at 6 and ", " fills 7 and 8, so
            // "iPhone" starts at 9 and comes back lower-cased; forward, backward and both
            // directions must all give this same split.
            Assert.Equal(new[] { "我@0", "爱@1", "北京@2", "天安门@4", "iphone@9", "15@16", "于@19", "10@20", "月@22", "1@23", "日@24", "上市@25" },
                Words(Create(type), "我爱北京天安门, iPhone 15 于10月1日上市"));
        }

        [Fact]
        public void FiltersDropMatchingWords()
        {
            StandardAnalyzer analyzer = Create(WordProcessType.Forward);
            // The regex drops "15" because it is all digits, and the filter dictionary drops "爱";
            // kept tokens keep their original offsets, so "iphone" still reports 5.
            analyzer.FilterExpr = @"^\d+$";
            analyzer.FilterDict = new System.Collections.Hashtable { { "爱", null } };
            Assert.Equal(new[] { "我@0", "北京@2", "iphone@5" }, Words(analyzer, "我爱北京 iPhone 15"));
        }
    }
}
