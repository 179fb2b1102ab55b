/*
 * Runs several hit scorers one after another over the same hits and query, so each later scorer
 * works on whatever the earlier ones left in the hits.
 */
using System;

namespace Zendarel.Search
{
    /// <summary>
    /// 多重搜索得分
    /// </summary>
    [Serializable]
    public class MultiScorer : IHitsScorer
    {
        IHitsScorer[] scorers;

        public MultiScorer(params IHitsScorer[] scorers)
        {
            this.scorers = scorers;
        }

        /// <summary>
        /// 使用多种算法对搜索结果进行得分处理
        /// </summary>
        /// <param name="hits"></param>
        /// <param name="query"></param>
        public void Score(Hits hits, Query query)
        {
            foreach (IHitsScorer scorer in scorers)
            {
                scorer.Score(hits, query);
            }
        }

        public override string ToString()
        {
            // Joins each inner scorer's own ToString with commas; for example, two scorers A and B
            // give "MultiScorer(A, B)".
            return string.Format("MultiScorer({0})", string.Join<IHitsScorer>(", ", scorers));
        }
    }
}
