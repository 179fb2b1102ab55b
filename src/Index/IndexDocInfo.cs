/*
 * Records one document's id, its boost and the positions found in it, and orders instances by
 * document id.
 */
using System;
using System.Collections.Generic;

namespace Zendarel.Index
{
    [Serializable()]
    public sealed class IndexDocInfo : IComparable
    {
        private int _DocId;
        private float _Boost;
        private IList<Position> _PositionList;

        public int DocId { get { return _DocId; } }
        public float Boost { get { return _Boost; } }
        /// <summary>
        /// Returns the internal list itself, so adding to it changes this object.
        /// </summary>
        public IList<Position> Positions { get { return _PositionList; } }

        public IndexDocInfo(int docId, float boost)
        {
            _Boost = 1.0F;
            _DocId = docId;
            _Boost = boost;
            _PositionList = new List<Position>();
        }

        /// <summary>
        /// Uses a default boost of 1.0.
        /// </summary>
        public IndexDocInfo(int docId)
            : this(docId, 1.0F)
        {

        }

        /// <summary>
        /// Compares by DocId only. A null argument, or one that is not an IndexDocInfo, throws
        /// NullReferenceException.
        /// </summary>
        public int CompareTo(object obj)
        {
            return this.DocId.CompareTo((obj as IndexDocInfo).DocId);
        }
    }
}
