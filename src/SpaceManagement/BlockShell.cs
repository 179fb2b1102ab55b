using System;

namespace Zendarel.SpaceManagement
{
    /// <summary>
    /// A block known by its position only, as ObjectConverter reads it back from bytes; its data
    /// is reached by handing the position to the space manager's GetBlock.
    /// </summary>
    internal sealed class BlockShell : ISpaceBlock
    {
        private readonly long _position;

        public BlockShell(long position)
        {
            _position = position;
        }

        public long Position
        {
            get { return _position; }
        }

        public ISpaceBlockHead Header
        {
            get { throw new NotSupportedException(); }
        }

        public byte[] GetData() { throw new NotSupportedException(); }
        public byte[] GetData(int index) { throw new NotSupportedException(); }
        public byte[] GetData(int index, int length) { throw new NotSupportedException(); }
        public void SetData(byte[] data) { throw new NotSupportedException(); }
        public void SetData(byte[] data, int index) { throw new NotSupportedException(); }
        public void SetData(byte[] data, int sourceIndex, int index, int length) { throw new NotSupportedException(); }
        public void Flush() { throw new NotSupportedException(); }
    }
}
