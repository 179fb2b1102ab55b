/*
 * Holds the parts of one search: a Lucene query, scorer, filter and sorter objects, and a result
 * count. The constructor stores them as given, and each has a read-write property. Equals and
 * GetHashCode compare and hash these five values, so two instances built from equal parts count as
 * the same search. Because both methods read the current values, changing a property changes the
 * equality and hash code.
 */
using System;
using Spider.BLL;
using Lucene.Net.Search;
using Zendarel.QDPublish.Utility;
using Zendarel.QDPublish.Book;
using Zendarel.QDPublish.Reader;

namespace Zendarel.Search
{
    /// <summary>
    /// 搜索信息类。
    /// </summary>
    public class SearchInfo
    {
        //========================================
        // 变量定义
        //========================================
        private Query _Query;                   // 查询对象
        private IHitsScorer _Scorer;            // 评分对象
        private IHitsFilter _Filter;            // 过滤器对象
        private IHitsSorter _Sorter;            // 排名器对象
        private int _ResultCount;               // 结果数量

        //========================================
        // 构造函数
        //========================================
        /// <summary>
        /// 构造函数。
        /// </summary>
        /// <param name="query">查询对象。</param>
        /// <param name="scorer">评分对象。</param>
        /// <param name="filter">过滤器对象。</param>
        /// <param name="sorter">排名器对象。</param>
        /// <param name="resultCount">结果数量。</param>
        public SearchInfo(Query query, IHitsScorer scorer, IHitsFilter filter,
            IHitsSorter sorter, int resultCount)
        {
            // Arguments are stored with no null or range checks; Equals and GetHashCode treat null
            // parts explicitly.
            this._Query = query;
            this._Scorer = scorer;
            this._Filter = filter;
            this._Sorter = sorter;
            this._ResultCount = resultCount;
        }

        public override bool Equals(object obj)
        {
            // The is test is false for null as well as for other types, so null yields false here.
            if (!(obj is SearchInfo))
            {
                return false;
            }
            SearchInfo si = obj as SearchInfo;

            // Two null parts match and a null part never matches a non-null one; otherwise the
            // part's own Equals decides.
            return ((this.Query == null ? si.Query == null : si.Query != null && this.Query.Equals(si.Query)) &&
                (this.Scorer == null ? si.Scorer == null : si.Scorer != null && this.Scorer.Equals(si.Scorer)) &&
                (this.Filter == null ? si.Filter == null : si.Filter != null && this.Filter.Equals(si.Filter)) &&
                (this.Sorter == null ? si.Sorter == null : si.Sorter != null && this.Sorter.Equals(si.Sorter)) &&
                (this.ResultCount == si.ResultCount));
        }

        public override int GetHashCode()
        {
            // Joins each part's hash as decimal text, writing "0" for null. For example, query
            // hash 12, scorer null, filter 3, sorter null and count 4 give "120304", whose string
            // hash is returned.
            string s = string.Format("{0}{1}{2}{3}{4}",
                _Query == null ? "0" : _Query.GetHashCode().ToString(),
                _Scorer == null ? "0" : _Scorer.GetHashCode().ToString(),
                _Filter == null ? "0" : _Filter.GetHashCode().ToString(),
                _Sorter == null ? "0" : _Sorter.GetHashCode().ToString(),
                _ResultCount.GetHashCode());
            return s.GetHashCode();
        }

        //========================================
        // 属性
        //========================================
        public Query Query
        {
            get { return this._Query; }
            set { this._Query = value; }
        }
        
        public IHitsScorer Scorer
        {
            get { return this._Scorer; }
            set { this._Scorer = value; }
        }

        public IHitsFilter Filter
        {
            get { return this._Filter; }
            set { this._Filter = value; }
        }

        public IHitsSorter Sorter
        {
            get { return this._Sorter; }
            set { this._Sorter = value; }
        }

        public int ResultCount
        {
            get { return this._ResultCount; }
            set { this._ResultCount = value; }
        }
    }
}
