namespace BRIDAVAN.Products.SpiderStudio.DML
{
    /// <summary>
    /// Where a script writes its progress; the host shows the lines.
    /// </summary>
    public interface ILogger
    {
        void Log(string message, LogType type);

        void ClearAll();
    }
}
