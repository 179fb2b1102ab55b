/*
 * Holds, for one term of the inverted index, a document id, a boost and a list of term positions,
 * and orders instances by DocId alone.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Zendarel.Index
{
    /// <summary>
    /// Inverted index term document info.
    /// </summary>
    [Serializable]
    public sealed class IndexDocInfo : IComparable
    {
        public int DocId
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
        }

        public float Boost
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
        }

        public IList<Position> Positions
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IndexDocInfo(int docId, float boost)
        {
            DocId = docId;
            Boost = boost;
            Positions = new List<Position>();
        }

        /// <summary>
        /// Uses a neutral boost of 1 and starts with an empty position list.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public IndexDocInfo(int docId)
            : this(docId, 1f)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int CompareTo(object obj)
        {
            // Boost and Positions play no part in the comparison. An argument that is not an
            // IndexDocInfo casts to null and makes the DocId access throw.
            return DocId.CompareTo((obj as IndexDocInfo).DocId);
        }
    }
}
