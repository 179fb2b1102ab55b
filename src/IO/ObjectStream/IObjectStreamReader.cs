namespace Zendarel.IO.ObjectStream
{
    /// <summary>
    /// Reads length-prefixed object records one after another.
    /// </summary>
    internal interface IObjectStreamReader
    {
        byte[] Buffer { get; }
        int Length { get; }

        bool Peek();
        object Read();
        object[] ReadToEnd();
        void Close();
    }
}
