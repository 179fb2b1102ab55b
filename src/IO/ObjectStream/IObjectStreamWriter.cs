namespace Zendarel.IO.ObjectStream
{
    /// <summary>
    /// Appends length-prefixed object records. Nothing calls a writer through it, so it names no members.
    /// </summary>
    internal interface IObjectStreamWriter
    {
    }
}
