/*
 * Interface for the stored documents of one segment: New fixes a minimum and a maximum document
 * id, documents arrive through Add or AppendData, and they come back by id through SelectDoc or
 * the indexer.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Zendarel.Documents;
using Zendarel.IO;

namespace Zendarel.Index.Accessors
{
    /// <summary>
    /// The stored documents of a segment, ordered by document id.
    /// </summary>
    internal interface IDocumentAccessor : IComparable
    {
        IIndexAccessor OwnerIndexAccessor { set; }
        int DocCount { get; }
        int MinDocId { get; }
        int MaxDocId { get; }
        int Seed { get; }
        Document this[int index] { get; }

        void New(IDirectory dir, int minDocId, int maxDocId);
        void Open(IDirectory dir);
        void Add(Document doc);
        void AppendData(Document doc);
        void SetSeed(int seed);
        void Delete(Document doc);
        Document SelectDoc(int docId);
        List<Document> SelectDoc(int[] docIds);
        /// <summary>
        /// This overload reads with the IFormatter the caller passes.
        /// </summary>
        Document SelectDoc(int docId, IFormatter formatter);
        void Flush();
        void Close();
        void Analyse();
    }
}
