/*
 * Interface for the in-memory postings of one segment. Unlike the block store, it takes whole
 * documents through Add and can drop one keyword's list through Delete(fieldname, keyword);
 * AppendData and SelectIndex work with IndexDocInfo lists.
 */
using System.Collections.Generic;
using Zendarel.Documents;
using Zendarel.IO;

namespace Zendarel.Index.Accessors
{
    /// <summary>
    /// The in-memory postings of a segment, keyword by keyword for each Index field.
    /// </summary>
    internal interface IBufferedIndexAccessor
    {
        IIndexAccessor OwnerIndexAccessor { set; }
        List<string> FieldNames { get; }
        List<string> AllKeys { get; }

        void New(IDirectory dir);
        void Open(IDirectory dir);
        void Add(Document doc);
        void Delete(Document doc);
        void Delete(string fieldname, string keyword);
        void AppendData(string fieldname, string keyword, List<IndexDocInfo> docList);
        /// <summary>
        /// Returns ICollection&lt;string&gt;, where IBHSIndexAccessor.GetKeys returns the untyped
        /// ICollection.
        /// </summary>
        ICollection<string> GetKeys(string fieldname);
        List<IndexDocInfo> SelectIndex(string fieldname, string keyword);
        List<IndexDocInfo> SelectIndex(string fieldname, string keyword, int length);
        void Flush();
        void Close();
        void Analyse();
    }
}
