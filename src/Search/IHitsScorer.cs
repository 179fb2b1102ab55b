namespace Zendarel.Search
{
    /// <summary>
    /// Sets the score of each hit found for a query.
    /// </summary>
    public interface IHitsScorer
    {
        void Score(Hits hits, Query query);
    }
}
