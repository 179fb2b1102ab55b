namespace Zendarel.Search
{
    /// <summary>
    /// Removes hits in place.
    /// </summary>
    public interface IHitsFilter
    {
        void Filter(Hits hits);
    }
}
