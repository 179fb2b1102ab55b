namespace BRIDAVAN.Products.SpiderStudio.DML
{
    /// <summary>
    /// The host's store for a script's results. SpiderDMLCore holds one and calls nothing on it.
    /// </summary>
    public interface IResultManager
    {
    }
}
