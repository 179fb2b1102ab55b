using System;
using System.IO;
using System.Collections.Concurrent;
using Zendarel.Helpers;

namespace Zendarel.SpaceManagement
{
    #region space manager

    /// <summary>
    /// Blocks are handed out as streams and taken back by position and size, so a caller must keep
    /// both to free a block later.
    /// </summary>
    interface ISpaceManager : IDisposable
    {
        /// <summary>
        /// 块分配策略
        /// 该方法首先遍历所有空闲块，查找最合适的块
        /// 如果存在最合适的块，分配该块
        /// 如果最合适的块大于所需大小，则拆分该块
        /// 如果maxSize小于现有空闲块大小，则从文件尾分配一个新块
        /// 如果没有空闲块，则从文件尾分配一个新块
        /// </summary>
        /// <param name="size">分配大小</param>
        /// <param name="maxSize">最大分配大小</param>
        /// <returns>一个流，表示分配到的块，用户可基于该流进行读写等操作</returns>
        ISpaceBlock Alloc(long size, long maxSize = 0);

        /// <summary>
        /// 回收指定大小的空间
        /// 考虑相邻空闲块的合并
        /// </summary>
        /// <param name="pos">要回收的空间的位置</param>
        /// <param name="size">要回收的空间大小</param>
        void Free(long pos, long size);

        /// <summary>
        /// 获取根块对象
        /// </summary>
        ISpaceBlock RootBlock { get; }
    }

    /// <summary>
    /// Capacity bounds what the block can hold, while Size records how much of it holds data. Reads
    /// and writes go through Stream.
    /// </summary>
    interface ISpaceBlock
    {
        /// <summary>
        /// 可用容量，可存储的大小
        /// </summary>
        int Capacity { get; }

        /// <summary>
        /// 实际存储的大小
        /// 当流的长度小于实际存储长度时，采用0填充
        /// 当流的长度大于实际存储长度时，仅存储前一部分
        /// </summary>
        int Size { get; set; }

        /// <summary>
        /// 块基于的数据流对象
        /// </summary>
        Stream Stream { get; }
    }

    /// <summary>
    /// Base class for managers. It adds no behaviour, so each implementation supplies allocation,
    /// freeing, the root block and disposal itself.
    /// </summary>
    abstract class AbstractSpaceManager : ISpaceManager
    {
        public abstract ISpaceBlock Alloc(long size, long maxSize = 0);

        public abstract void Free(long pos, long size);

        public abstract ISpaceBlock RootBlock { get; }

        public abstract void Dispose();
    }

    /// <summary>
    /// Base class for blocks, with no behaviour of its own.
    /// </summary>
    abstract class AbstractSpaceBlock : ISpaceBlock
    {
        public abstract int Capacity { get; }

        public abstract int Size { get; set; }

        public abstract Stream Stream{ get; }
    }
    #endregion
}
