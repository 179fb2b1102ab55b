namespace Zendarel.Index
{
    /// <summary>
    /// Marks an index that documents are added to.
    /// </summary>
    public interface IIndexer
    {
    }
}
