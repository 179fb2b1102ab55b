/*
 * Declares the reads a searcher makes on an index, on top of the counts and id range of
 * IIndexable. The keyword lookups return keywords only, while SelectIndex and SelectSequence
 * return IndexDocInfo and SequenceDocInfo entries for one field.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using Zendarel.Documents;

namespace Zendarel.Index
{
    /// <summary>
    /// The reads a searcher makes on an index: keywords, postings, sort sequences and documents.
    /// </summary>
    public interface IQueriable : IIndexable
    {
        List<string> SelectPrefixKeyword(string prefix);
        List<string> SelectPostfixKeyword(string postfix);
        List<string> SelectWildcardKeyword(string wildcard);
        List<string> SelectRegexKeyword(string pattern, RegexOptions options);
        List<IndexDocInfo> SelectIndex(string fieldname, string keyword, int length);
        List<SequenceDocInfo> SelectSequence(string fieldname, object min, object max, bool asc, int length);
        SequenceDocInfo SelectSequence(string fieldname, int docId);
        Document SelectDoc();
        Document SelectDoc(int docId);
        /// <summary>
        /// The formatter is a System.Runtime.Serialization.IFormatter.
        /// </summary>
        Document SelectDoc(int docId, IFormatter formatter);
    }
}
