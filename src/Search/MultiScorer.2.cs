/*
 * Applies several hit scorers to one set of hits and one query. It calls each scorer in the order
 * given to the constructor, so later scorers see what earlier ones left.
 */
namespace Zendarel.Search
{
    using System;
    /// <summary>
    /// 多搜索器
    /// </summary>
    [Serializable]
    public class MultiScorer : IHitsScorer
    {
        private IHitsScorer[] scorers;
        /// <summary>
        /// 多搜索器构造函数
        /// </summary>
        /// <param name="scorers">搜索器</param>
        public MultiScorer(params IHitsScorer[] scorers)
        {
            this.scorers = scorers;
        }

        public void Score(Hits hits, Query query)
        {
            foreach (IHitsScorer s in this.scorers)
            {
                s.Score(hits, query);
            }
        }
    }
}
