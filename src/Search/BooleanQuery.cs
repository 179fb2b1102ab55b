using System;

namespace Zendarel.Search
{
    /// <summary>
    /// Two queries joined by AND or OR; built by the &amp; and | operators of <see cref="Query"/>.
    /// </summary>
    [Serializable]
    public class BooleanQuery : Query
    {
        private Query _a;
        private Query _b;
        private QueryOperationType _op;

        /// <summary>
        /// left query
        /// </summary>
        public Query A { get { return _a; } }

        /// <summary>
        /// right query
        /// </summary>
        public Query B { get { return _b; } }

        /// <summary>
        /// how A and B are joined
        /// </summary>
        public QueryOperationType OP { get { return _op; } }

        public BooleanQuery(Query a, Query b, QueryOperationType op) : this(a, b, op, 1.0f) { }

        public BooleanQuery(Query a, Query b, QueryOperationType op, float boost)
            : base(boost)
        {
            _a = a;
            _b = b;
            _op = op;
        }

        internal override Query Clone()
        {
            return new BooleanQuery(_a, _b, _op, this.Boost);
        }

        public override bool Equals(object obj)
        {
            BooleanQuery other = obj as BooleanQuery;
            return other != null && _op == other._op && _a.Equals(other._a) && _b.Equals(other._b);
        }

        public override int GetHashCode()
        {
            return string.Format("{0}|{1}|{2}", _a.GetHashCode(), _op, _b.GetHashCode()).GetHashCode();
        }

        public override string ToString()
        {
            return string.Format("{0}({1} {2} {3})^{4}", IsNOT ? "!" : "", _a, _op, _b, Boost);
        }
    }
}
