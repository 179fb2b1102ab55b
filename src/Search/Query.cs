using System;
using Zendarel.Analysis;

namespace Zendarel.Search
{
    /// <summary>
    /// Query 是搜索API中基础的查询类，通常情况下不会直接使用它，而是使用其派生类：
    /// BooleanQuery(布尔查询)
    /// WildcardQuery(通配符查询)
    /// PhraseQuery(短语搜索) 
    /// PrefixQuery(前缀搜索) 
    /// FuzzyQuery(模糊搜索) 
    /// MultiPhraseQuery(多义短语搜索) 
    /// RangeQuery(范围搜索)
    /// </summary>
    [Serializable]
    public abstract class Query
    {
        /// <summary>
        /// Set only by the constructor, so a query's boost never changes after creation.
        /// </summary>
        private float _boost;

        /// <summary>
        /// the bost boost of the query
        /// </summary>
        public float Boost { get { return _boost; } }

        /// <summary>
        /// true when the query stands for the documents it does not match
        /// </summary>
        public bool IsNOT { get; internal set; }

        /// <summary>
        /// no query; the operators treat it as absent
        /// </summary>
        public static readonly Query Empty = null;

        /// <summary>
        /// constructor function
        /// </summary>
        /// <param name="boost"></param>
        public Query(float boost)
        {
            _boost = boost;
        }

        #region virtual methods

        /// <summary>
        /// clone the object
        /// </summary>
        /// <returns>cloned object</returns>
        internal abstract Query Clone();

        /// <summary>
        /// Abstract, so every query type must supply its own equality, hash code and text form.
        /// </summary>
        public abstract override bool Equals(object obj);

        public abstract override int GetHashCode();

        public abstract override string ToString();

        #endregion

        #region operators

        public static Query operator &(Query a, Query b)
        {
            return a == null ? b : b == null ? a : new BooleanQuery(a, b, QueryOperationType.AND);
        }

        public static Query operator |(Query a, Query b)
        {
            return a == null ? b : b == null ? a : new BooleanQuery(a, b, QueryOperationType.OR);
        }

        public static Query operator !(Query a)
        {
            Query result = a.Clone();
            result.IsNOT = !a.IsNOT;
            return result;
        }

        #endregion
    }
}
