namespace Zendarel.Search
{
    /// <summary>
    /// Texts of the search exceptions.
    /// </summary>
    internal static class Resources
    {
        internal const string InvalidHitDoc = "the hitdoc is not a MultiSearchHitDoc type";
    }
}
