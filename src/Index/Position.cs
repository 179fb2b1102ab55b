/*
 * Immutable record of where a term occurs: start, length, offset and field index, with -1 meaning
 * not set. Only HitsCode can change after construction.
 */
using System;

namespace Zendarel.Index
{
    [Serializable]
    public sealed class Position : IComparable
    {
        int mStart = -1;
        int mLength = -1;
        int mOffset = -1;
        int mIndex = -1;
        int mHitsCode = -1;

        public int Start
        {
            get { return mStart; }
        }
        public int Length
        {
            get { return mLength; }
        }
        public int FieldIndex
        {
            get { return mIndex; }
        }
        public int Offset
        {
            get { return mOffset; }
        }


        public int HitsCode
        {
            get { return mHitsCode; }
            set { mHitsCode = value; }
        }

        public Position(int start, int length, int offset, int fieldIndex)
        {
            mStart = start;
            mLength = length;
            mOffset = offset;
            mIndex = fieldIndex;
        }

        /// <summary>
        /// Leaves Offset at -1, so Position(4, 3, 1) has start 4, length 3, field 1 and no offset.
        /// </summary>
        public Position(int start, int length, int fieldindex)
            : this(start, length, -1, fieldindex)
        {
        }

        public Position(int fieldIndex)
            : this(-1, -1, -1, fieldIndex)
        {
        }

        /// <summary>
        /// HitsCode takes no part in equality, so two positions that differ only there are equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            Position pos = obj as Position;
            if (pos != null)
            {
                return (FieldIndex == pos.FieldIndex && Start == pos.Start && Length == pos.Length && Offset == pos.Offset);
            }
            return false;
        }
        public override int GetHashCode()
        {
            // Built from the same four fields as Equals, so equal positions hash alike.
            return string.Format("{0}{1}{2}{3}", FieldIndex, Start, Length, Offset).GetHashCode();
        }

        #region IComparable Members
        /// <summary>
        /// Orders by Start alone, so positions in different fields or with different lengths can
        /// compare as 0 without being Equal.
        /// </summary>
        public int CompareTo(object obj)
        {
            return mStart.CompareTo((obj as Position).mStart);
        }
        #endregion
    }
}
