using System;

namespace Zendarel.Search
{
    /// <summary>
    /// Scores each hit that has no score yet (0) as its boost times the query's boost times the
    /// number of its matched positions (at least 1). A hit that already has a score keeps it, so the
    /// products and sums of an AND or OR merge survive when the merged hits are scored again.
    /// </summary>
    [Serializable]
    public class DefaultScorer : IHitsScorer
    {
        public void Score(Hits hits, Query query)
        {
            foreach (HitDoc hit in hits.HitDocs)
            {
                if (hit.Score == 0f)
                {
                    hit.Score = hit.Boost * query.Boost * Math.Max(1, hit.Positions.Count);
                }
            }
        }
    }
}
