namespace Zendarel.IO.ObjectStream
{
    /// <summary>
    /// Appends length-prefixed object records.
    /// </summary>
    internal interface IObjectStreamWriter
    {
        byte[] Buffer { get; }
        int Length { get; }

        void Clear();
        int Write(object value);
        void Flush();
        void Close();
    }
}
