/*
 * Interface for one index segment that joins five sub-accessors: documents, sequences, BHS
 * postings, buffered postings and keywords. A segment is built with New, either empty over a
 * document id range or from existing sub-accessors plus a list of deleted ids, or it is loaded
 * with Open; Close(bool) takes a flag for the directory as well. The Select members read keywords
 * by prefix, postfix, wildcard or regex, sequence entries by value, range, direction or id,
 * postings by keyword, and stored documents by id.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using Zendarel.Documents;
using Zendarel.IO;

namespace Zendarel.Index.Accessors
{
    /// <summary>
    /// One index segment: documents, sequences, buffered and BHS postings and keywords in one directory.
    /// </summary>
    internal interface IIndexAccessor
    {
        IDocumentAccessor DocAccesser { get; }
        ISequenceAccessor SeqAccesser { get; }
        IBHSIndexAccessor BHSIdxAccesser { get; }
        IBufferedIndexAccessor BufIdxAccesser { get; }
        IKeyIndexAccessor KeyAccesser { get; }
        /// <summary>
        /// DumpSize and DumpDocs are set-only, so nothing can read them back through this
        /// interface.
        /// </summary>
        int DumpSize { set; }
        int DumpDocs { set; }
        int DocCount { get; }
        int Capacity { get; }
        int Seed { get; }
        int MinDocId { get; }
        int MaxDocId { get; }
        bool IsFull { get; }
        List<int> Deletes { get; }
        List<string> IndexFieldNames { get; }
        List<string> SortFieldNames { get; }

        void New(IDirectory dir, int minDocId, int maxDocId);
        void New(IDirectory dir, IDocumentAccessor da, IBufferedIndexAccessor ba, IBHSIndexAccessor ia, ISequenceAccessor sa, IKeyIndexAccessor ka, List<int> deletes);
        void Open(IDirectory dir);
        void Add(Document doc);
        void Delete(int docId);
        void Undelete(int docId);
        void UndeleteAll();
        void Optimize();
        void Analyse();
        void Flush();
        void Close();
        void Close(bool closeDir);

        List<string> SelectPrefixKeyword(string prefix);
        List<string> SelectPostfixKeyword(string postfix);
        List<string> SelectWildcardKeyword(string wildcard);
        List<string> SelectRegexKeyword(string pattern);
        List<string> SelectRegexKeyword(string pattern, RegexOptions options);
        List<string> GetKeywords();
        List<SequenceDocInfo> SelectSequence(string fieldname, object value);
        List<SequenceDocInfo> SelectSequence(string fieldname, object min, object max);
        /// <summary>
        /// The fullest SelectSequence range overload takes a value range, a direction flag and a
        /// length; the shorter overloads name subsets of these.
        /// </summary>
        List<SequenceDocInfo> SelectSequence(string fieldname, object min, object max, bool asc, int length);
        List<SequenceDocInfo> SelectSequence(string fieldname, object min, object max, bool asc);
        List<SequenceDocInfo> SelectSequence(string fieldname, object min, object max, int length);
        List<SequenceDocInfo> SelectSequence(string fieldname, params int[] docIds);
        SequenceDocInfo SelectSequence(string fieldname, int docId);
        List<IndexDocInfo> SelectIndex(string fieldname, string keyword);
        List<IndexDocInfo> SelectIndex(string fieldname, string keyword, int length);
        Document SelectDoc();
        Document SelectDoc(int docId);
        Document SelectDoc(int docId, IFormatter formatter);
    }
}
