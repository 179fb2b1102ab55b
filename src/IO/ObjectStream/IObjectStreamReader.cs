namespace Zendarel.IO.ObjectStream
{
    /// <summary>
    /// Reads length-prefixed object records one after another. Nothing calls a reader through it, so it names no members.
    /// </summary>
    internal interface IObjectStreamReader
    {
    }
}
