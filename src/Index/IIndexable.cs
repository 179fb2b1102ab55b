namespace Zendarel.Index
{
    /// <summary>
    /// The document counts and id range of an index.
    /// </summary>
    public interface IIndexable
    {
        int DocCount { get; }
        int Seed { get; }
        int MinDocId { get; }
        int MaxDocId { get; }
    }
}
