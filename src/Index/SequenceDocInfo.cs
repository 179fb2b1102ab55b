using System;
using System.Collections;

namespace Zendarel.Index
{
    /// <summary>
    /// One entry of a sort field's sequence: the field value, the document id and its boost.
    /// </summary>
    [Serializable()]
    public sealed class SequenceDocInfo : IComparable
    {
        private object _Value;
        private int _DocId;
        private float _Boost;

        public object Value { get { return _Value; } }
        public int DocId { get { return _DocId; } }
        public float Boost { get { return _Boost; } }

        public SequenceDocInfo(object value, int docId, float boost)
        {
            _Value = value;
            _DocId = docId;
            _Boost = boost;
        }

        public SequenceDocInfo(object value, int docId)
            : this(value, docId, 1.0F)
        {
        }

        /// <summary>
        /// A probe without a document id (-1), used to find every entry of one value.
        /// </summary>
        public SequenceDocInfo(object value)
            : this(value, -1)
        {
        }

        /// <summary>
        /// Orders by Value, then by DocId. A probe whose DocId is -1 equals every entry of its value.
        /// </summary>
        public int CompareTo(object obj)
        {
            SequenceDocInfo other = obj as SequenceDocInfo;
            int result = Comparer.Default.Compare(_Value, other._Value);
            if (result != 0 || _DocId == -1 || other._DocId == -1)
            {
                return result;
            }
            return _DocId.CompareTo(other._DocId);
        }
    }
}
