namespace Zendarel.IO
{
    /// <summary>
    /// A place in a LogicStream: the block that holds it and the offset inside that block.
    /// </summary>
    internal struct LogicStreamBlockPosition
    {
        public int BlockIndex;
        public int Position;
    }
}
