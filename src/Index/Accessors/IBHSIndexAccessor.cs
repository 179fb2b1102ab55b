/*
 * Interface for the block-stored postings of one segment, keyed by field name and keyword: Add
 * takes decoded document lists and AppendData takes raw space blocks, while SelectIndex and
 * SelectIndexBlocks read them back in those same two forms.
 */
using System.Collections;
using System.Collections.Generic;
using Zendarel.Documents;
using Zendarel.IO;
using Zendarel.SpaceManagement;

namespace Zendarel.Index.Accessors
{
    /// <summary>
    /// The postings of a segment that Dump moved out of the buffer into block storage.
    /// </summary>
    internal interface IBHSIndexAccessor
    {
        /// <summary>
        /// Set-only back reference to the owning IIndexAccessor.
        /// </summary>
        IIndexAccessor OwnerIndexAccessor { set; }
        List<string> FieldNames { get; }
        List<string> AllKeys { get; }

        void New(IDirectory dir);
        void Open(IDirectory dir);
        void Add(string fieldname, string keyword, List<IndexDocInfo> docList);
        void AppendData(string fieldname, string keyword, List<ISpaceBlock> blocks);
        void Delete(Document doc);
        ICollection GetKeys(string fieldname);
        List<IndexDocInfo> SelectIndex(string fieldname, string keyword);
        List<IndexDocInfo> SelectIndex(string fieldname, string keyword, int length);
        List<ISpaceBlock> SelectIndexBlocks(string fieldname, string keyword);
        void Flush();
        void Close();
        void Analyse();
    }
}
