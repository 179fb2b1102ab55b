using System.Collections.Generic;
using System.IO;

namespace Zendarel.SpaceManagement
{
    /// <summary>
    /// Hands out blocks inside one stream and takes them back by block or by position. BoundTag,
    /// BitTag and SimpleTag implement it; enumerating a manager visits its used blocks.
    /// </summary>
    interface ISpaceManager : IEnumerable<ISpaceBlock>
    {
        bool CanRead { get; }
        bool CanSeek { get; }
        bool CanWrite { get; }
        long StreamLength { get; }

        ISpaceBlock Allocate(int size);
        ISpaceBlock GetBlock(long position);
        void Release(ISpaceBlock block);
        void Release(long position);

        void Flush();
        void Clear();
        void Close();

        ISpaceManager Clone();
        ISpaceManager Clone(string filename);
        ISpaceManager Clone(Stream newStream);
    }

    /// <summary>
    /// A block of a space manager, found again by its Position. Header.Capacity bounds what the
    /// block can hold, while Header.Size records how much of it holds data.
    /// </summary>
    public interface ISpaceBlock
    {
        ISpaceBlockHead Header { get; }
        long Position { get; }

        byte[] GetData();
        byte[] GetData(int index);
        byte[] GetData(int index, int length);

        void SetData(byte[] data);
        void SetData(byte[] data, int index);
        void SetData(byte[] data, int sourceIndex, int index, int length);

        void Flush();
    }

    public interface ISpaceBlockHead
    {
        bool Used { get; }

        /// <summary>
        /// Bytes the block takes in the stream, its header included.
        /// </summary>
        long BlockSize { get; }

        /// <summary>
        /// 可用容量，可存储的大小
        /// </summary>
        int Capacity { get; }

        /// <summary>
        /// 实际存储的大小
        /// </summary>
        int Size { get; }
    }
}
