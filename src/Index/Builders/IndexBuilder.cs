using System.Collections;
using Zendarel.Analysis.Analyzers;
using Zendarel.Documents;
using Zendarel.Index.Formatters;

namespace Zendarel.Index.Builders
{
    /// <summary>
    /// Creates an IndexManager with the standard analyzer and the document, index-info and sequence formatters.
    /// </summary>
    public static class IndexBuilder
    {
        /// <param name="wordDict">The word dictionary of the analyzer, e.g. from DictionaryHelper.</param>
        public static IndexManager Create(IDictionary wordDict)
        {
            StandardAnalyzer analyzer = new StandardAnalyzer();
            analyzer.WordDict = wordDict;
            return new IndexManager(analyzer, DocumentFormatterFactory.CreateDocumentFormatter(),
                new IndexDocInfoFormatter(), new SequenceDocInfoFormatter());
        }
    }
}
