/*
 * Declares the sorted value lists kept for a segment's Sort fields, whose entries are
 * SequenceDocInfo values ordered by field value and then by document id. Whole documents go in and
 * out through Add and Delete, while AppendData adds one ready-made entry to one named field.
 */
using System.Collections.Generic;
using Zendarel.Documents;
using Zendarel.IO;

namespace Zendarel.Index.Accessors
{
    /// <summary>
    /// The sorted value lists of a segment's Sort fields.
    /// </summary>
    internal interface ISequenceAccessor
    {
        IIndexAccessor OwnerIndexAccessor { set; }
        List<string> FieldNames { get; }

        void New(IDirectory dir);
        void Open(IDirectory dir);
        void Add(Document doc);
        void Delete(Document doc);
        void AppendData(string fieldname, SequenceDocInfo seqInfo);
        int GetSequenceCount(string fieldname);
        /// <summary>
        /// Reaches an entry by its place in a field's list, with GetSequenceCount giving that
        /// list's length.
        /// </summary>
        SequenceDocInfo SelectSequenceByIndex(int index, string fieldname);
        /// <summary>
        /// Under SequenceDocInfo.CompareTo, a probe made from the value alone has DocId -1 and so
        /// compares equal to every entry of that value.
        /// </summary>
        List<SequenceDocInfo> SelectSequence(string fieldname, object value);
        List<SequenceDocInfo> SelectSequence(string fieldname, object min, object max);
        List<SequenceDocInfo> SelectSequence(string fieldname, object min, object max, bool asc, int length);
        List<SequenceDocInfo> SelectSequence(string fieldname, object min, object max, bool asc);
        List<SequenceDocInfo> SelectSequence(string fieldname, object min, object max, int length);
        /// <summary>
        /// Because the ids are params, a caller may pass none, one or several ids.
        /// </summary>
        List<SequenceDocInfo> SelectSequence(string fieldname, params int[] docIds);
        SequenceDocInfo SelectSequence(string fieldname, int docId);
        void Flush();
        void Close();
        void Analyse();
    }
}
