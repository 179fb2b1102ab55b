namespace BRIDAVAN.Products.SpiderStudio.DML
{
    /// <summary>
    /// Kind of a line a script hands to its ILogger.
    /// </summary>
    public enum LogType
    {
        Info
    }
}
