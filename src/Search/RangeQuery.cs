using System;

namespace Zendarel.Search
{
    [Serializable]
    public class RangeQuery : Query
    {
        private const bool _DEFAULT_COORD_DISABLED = true;

        /// <summary>
        /// 默认查询长度
        /// </summary>
        private const int _INFINITY = int.MaxValue;

        #region fields

        private Term _minTerm;
        private Term _maxTerm;
        private int _length;
        private bool _asc;

        #endregion

        #region properties

        /// minimum term of the range
        internal Term MinTerm { get { return _minTerm; } }

        /// maximum term of the range
        internal Term MaxTerm { get { return _maxTerm; } }

        /// length to query
        internal int Length { get { return _length; } }

        /// asc or desc order
        internal bool Asc { get { return _asc; } }

        #endregion

        #region constructor

        /// <summary>
        /// constructor function
        /// </summary>
        /// <param name="min">minimum term</param>
        /// <param name="max">max term</param>
        /// <param name="length">get the tophits</param>
        /// <param name="boost">the sppcial boost of the query</param>
        public RangeQuery(Term min, Term max, int length, float boost)
            : this(min, max, length, true, boost)
        {

        }

        /// <summary>
        /// default length query
        /// </summary>
        /// <param name="min">minimum term</param>
        /// <param name="max">maximum term</param>
        /// <param name="asc">asc order or desc</param>
        /// <param name="boost">the boost of the query</param>
        public RangeQuery(Term min, Term max, bool asc, float boost)
            : this(min, max, RangeQuery._INFINITY, asc, boost)
        {

        }

        /// <summary>
        /// a query with boost, default length
        /// </summary>
        /// <param name="min">minimum term</param>
        /// <param name="max">maximum term</param>
        /// <param name="boost">the boost of query</param>
        public RangeQuery(Term min, Term max, float boost)
            : this(min, max, RangeQuery._INFINITY, true, boost)
        {

        }

        /// <summary>
        /// constructor function
        /// </summary>
        /// <param name="min">minimum term</param>
        /// <param name="max">maximum term</param>
        /// <param name="length">get the tophits</param>
        /// <param name="asc">asc order or desc</param>
        /// <param name="boost">the boost of the query</param>
        public RangeQuery(Term min, Term max, int length, bool asc, float boost)
            : base(boost)
        {
            // The bounds are kept exactly as passed, without reordering or validation.
            _minTerm = min;
            _maxTerm = max;
            _length = length;
            _asc = asc;
        }

        /// <summary>
        /// constructor function without any parameters except the range
        /// </summary>
        /// <param name="min">minimum term</param>
        /// <param name="max">maximum term</param>
        public RangeQuery(Term min, Term max)
            : this(min, max, 1f)
        {

        }

        #endregion

        internal override Query Clone()
        {
            // The clone shares the same Term instances as this query.
            return new RangeQuery(this.MinTerm, this.MaxTerm, this.Length, this.Asc, this.Boost);
        }

        /// <summary>
        /// determine whether the specific object equals to the current range
        /// </summary>
        /// <param name="obj">the object to compare</param>
        /// <returns>whether equals or not</returns>
        public override bool Equals(object obj)
        {
            if (obj is RangeQuery)
            {
                RangeQuery other = obj as RangeQuery;
                // Boost is not compared, so queries differing only in boost are equal. Both terms
                // of this query must be non-null, since Equals is called on them.
                return (this._minTerm.Equals(other._minTerm) &&
                    this._maxTerm.Equals(other._maxTerm) &&
                    (this._asc.Equals(other._asc)) &&
                    this._length.Equals(other._length));
            }
            // A null or any other query type is never equal.
            return false;
        }

        /// <summary>
        /// get the hash code of the current object
        /// </summary>
        /// <returns>hascode of the object</returns>
        public override int GetHashCode()
        {
            // Built from the same four fields Equals compares, leaving out Boost, so equal queries
            // get equal hash codes.
            string tempStr = string.Format("{0}|{1}|{2}|{3}", _minTerm.GetHashCode(), _maxTerm.GetHashCode(), _asc, _length);
            return tempStr.GetHashCode();
        }

        /// <summary>
        /// get the string value of current object
        /// </summary>
        /// <returns>stringvalue</returns>
        public override string ToString()
        {
            // Only the minimum term's field name is printed, so the text shows a single field
            // ranging from the minimum value to the maximum value, then the length, order and boost.
            return string.Format("{0}IN(\"{1}\" From \"{2}\" To \"{3}\" Length {4} Asc {5})^{6}", IsNOT ? "!" : "", _minTerm.FieldName, _minTerm.Value, _maxTerm.Value, _length, _asc, Boost);
        }
    }
}
