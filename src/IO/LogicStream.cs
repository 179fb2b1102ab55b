/*
 * Presents a chain of space blocks from a space manager as one seekable byte stream. The
 * constructor loads one block for each position the stream info enumerates, and that order is the
 * logical order of the bytes. Read and Write turn the current position into a block index and an
 * in-block offset through GetPosition, then walk forward through the block list. A write that runs
 * past the last block allocates new blocks and records them in the info's position list, Capacity
 * and BlockOffset. Read, Write and SetLength lock on the space manager, and the logical Length and
 * the Modified flag are kept in the info object.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.IO;
using Zendarel.SpaceManagement;
using Zendarel.Helpers;

namespace Zendarel.IO
{
    /// <summary>
    /// 逻辑文件流对象
    /// </summary>
    internal sealed class LogicStream : Stream
    {
        #region 常数定义
        /// <summary>
        /// 增长因子
        /// </summary>
        private const int FACTOR = 2;

        /// <summary>
        /// 最大增长字节
        /// </summary>
        private const int MAX_ADDBYTE = 1048576; // 1MB。

        #endregion

        #region 成员变量
        /// <summary>
        /// Name given at construction; it is only handed back through FileName.
        /// </summary>
        private string filename;
        /// <summary>
        /// Never written after allocation, so it stays all zeros; SetLength appends it in chunks of
        /// its length (32768 bytes) when growing the stream.
        /// </summary>
        private byte[] zero_buffer = new byte[32768];
        /// <summary>
        /// Block source, and also the lock object for Read, Write and SetLength, so streams built
        /// on the same manager wait on the same monitor.
        /// </summary>
        private ISpaceManager sm = null;
        /// <summary>
        /// Blocks in logical order, loaded in Info's position order; WriteStreamBlocksContent
        /// extends this list and Info's positions in step.
        /// </summary>
        private List<ISpaceBlock> InnerList = null;
        /// <summary>
        /// Holds the logical Length, the total Capacity, the cumulative BlockOffset list and the
        /// Modified flag that Flush consults.
        /// </summary>
        private LogicStreamInfo Info;
        /// <summary>
        /// Logical read/write offset; Seek keeps it within 0..Length, but the Position setter
        /// accepts any value.
        /// </summary>
        private long position;
        /// <summary>
        /// Set by Close; afterwards the Can* properties report false, and Length, Position, Read,
        /// Write, Seek and SetLength throw IOException.
        /// </summary>
        private bool disposed = false;

        #endregion

        #region 成员属性
        /// <summary>
        /// 文件名
        /// </summary>
        public string FileName { get { return filename; } }

        /// <summary>
        /// Capabilities come from the space manager, and all three turn false once the stream is
        /// closed.
        /// </summary>
        public override bool CanRead { get { return disposed ? false : sm.CanRead; } }
        public override bool CanSeek { get { return disposed ? false : sm.CanSeek; } }
        public override bool CanWrite { get { return disposed ? false : sm.CanWrite; } }
        public override long Length
        {
            get
            {
                // 检查对象释放情况。
                if (disposed)
                    throw new IOException("The stream has been closed.");
                // Logical length, which Write raises and SetLength changes; it can differ from the
                // blocks' total capacity.
                return Info.Length;
            }
        }

        public override long Position
        {
            get
            {
                // 检查对象释放情况。
                if (disposed)
                    throw new IOException("The stream has been closed.");
                return position;
            }
            set
            {
                // 检查对象释放情况。
                if (disposed)
                    throw new IOException("The stream has been closed.");
                // Unlike Seek, no range check is made here.
                position = value;
            }
        }

        #endregion

        #region 构造函数
        /// <summary>
        /// Builds the block list under the manager's lock by asking for a block at each position
        /// Info yields, so InnerList follows Info's order; the stream starts at position 0.
        /// </summary>
        internal LogicStream(string filename, ISpaceManager spaceManager, LogicStreamInfo streamInfo)
        {
            this.filename = filename;
            this.sm = spaceManager;
            this.Info = streamInfo;
            InnerList = new List<ISpaceBlock>();
            #region 将所有空间对象读入到列表中
            lock (sm)
            {
                foreach (long pos in Info)
                {
                    InnerList.Add(sm.GetBlock( pos));
                }
                position = 0;
            }
            #endregion
        }
        #endregion
        #region Stream接口成员 说明
        /// <summary>
        /// 清除该流的所有缓冲区，并且导致任何缓冲数据被写入基础设备。
        /// </summary>
        public override void Flush()
        {
            // Every block is flushed only when Info.Modified is set, and the flag is left as it
            // is.
            if (Info.Modified) // 如果修改了
            {
                foreach (ISpaceBlock isb in InnerList)
                {
                    isb.Flush();
                }
            }
        }

        /// <summary>
        /// 从流中读取字节块并将该数据写入给定缓冲区中。
        /// </summary>
        /// <param name="buffer">包含从流中读取的字节的缓冲区</param>
        /// <param name="offset">buffer 中存储所读取数据的位置偏移量</param>
        /// <param name="count">最多读取的字节数</param>
        /// <returns>写入 buffer 中的总字节数。如果尝试读取比可读的字节数多的字节，则为零。</returns>
        public override int Read(byte[] buffer, int offset, int count)
        {
            // 检查对象释放情况。
            if (disposed)
                throw new IOException("The stream has been closed.");
            if (buffer == null)
                throw new ArgumentNullException("The buffer is null.");
            if (offset < 0)
                throw new ArgumentOutOfRangeException("The offset is negative.");
            if (count < 0)
                throw new ArgumentOutOfRangeException("The count is negative.");
            // Example: a buffer of 10 bytes with offset 4 and count 7 fails, because only 6 bytes
            // remain after the offset.
            if (buffer.Length - offset < count)
                throw new ArgumentException("The length of the buffer is large then the total size of offset and count.");
            if (CanRead == false)
                throw new IOException("The stream is not readable.");
            lock (sm)
            {
                // 根据Position得到起始空间的角标和偏移量
                LogicStreamBlockPosition lsbp = GetPosition(position);
                // GetPosition gives -1/-1 when position lies past the summed block sizes, and that
                // is read as end of stream.
                if (lsbp.BlockIndex == -1 && lsbp.Position == -1) // 说明逻辑流长度不足
                    return 0;
                // 根据给出条件的范围，取到这段内容
                byte[] content = ReadStreamBlocksContent(lsbp, count);
                // 将内容写入缓存
                Buffer.BlockCopy(content, 0, buffer, offset, content.Length);
                // 重新设定 position
                position += content.Length;
                // The result may be shorter than count when the blocks run out first; position
                // moves by the same amount.
                return content.Length;
            }
        }

        /// <summary>
        /// 设置当前流中的位置。
        /// </summary>
        /// <param name="offset">相对于 origin 参数的字节偏移量</param>
        /// <param name="origin">SeekOrigin 类型的对象，它用于获取当前流中要开始查找的参考点。</param>
        /// <returns>当前流中的新位置。</returns>
        public override long Seek(long offset, SeekOrigin origin)
        {
            // 检查对象释放情况。
            if (disposed)
                throw new IOException("The stream has been closed.");
            // 检查文件能否查找
            if (!CanSeek)
                throw new IOException("The stream is unseekable.");
            // 检查origin
            if (origin == SeekOrigin.Begin)
            {
                // 检查offset
                if (offset < 0 || offset > Info.Length)
                    throw new ArgumentOutOfRangeException("The parameter offset is out of scale.");
                // Begin accepts 0..Length inclusive, so landing exactly on Length is allowed.
                position = offset;
            }
            else if (origin == SeekOrigin.End)
            {
                // 检查offset
                if (offset > 0 || offset < -Info.Length)
                    throw new ArgumentOutOfRangeException("The parameter offset is out of scale.");
                // 检查成功，移动
                return Seek(Info.Length + offset, SeekOrigin.Begin);
            }
            else if (origin == SeekOrigin.Current)
            {
                // 检查offset
                if (position + offset < 0 || position + offset > Info.Length)
                    throw new ArgumentOutOfRangeException("The parameter offset is out of scale.");
                // Current is checked on the sum. Example: position 100 with offset -150 is
                // rejected, offset 50 with Length 120 is rejected, and offset 20 gives 120.
                position += offset;
            }
            else
            {
                // Reached only by an integer cast to SeekOrigin that is none of its values.
                throw new ArgumentException("The parameter origin is not belong to the class SeekOrigin.");
            }
            // Begin and Current return here, while End returns its recursive Begin call; for
            // example, Length 500 with offset -20 seeks to 480.
            return position;
        }

        /// <summary>
        /// 设置当前流的长度
        /// </summary>
        /// <param name="value">当前流所需的长度</param>
        public override void SetLength(long value)
        {
            // The value is checked before the disposed flag, so a closed stream given a negative
            // length throws ArgumentOutOfRangeException rather than IOException.
            if (value < 0)
                throw new ArgumentOutOfRangeException("The value setting to Length can not be negtive.");
            // 检查对象释放情况。
            if (disposed)
                throw new IOException("The stream has been closed.");
            if (!CanSeek)
                throw new IOException("The stream is unseekable.");
            if (!CanWrite)
                throw new IOException("The stream is unwritable.");
            // Growth calls Write, which takes the same lock again; Monitor locks are reentrant, so
            // the nested lock does not block.
            lock (sm)
            {
                if (Info.Length < value)
                {
                    // Zeros are appended at the old end in 32768-byte chunks and the caller's
                    // position is restored afterwards. Example: Length 10000 to 80000 adds 70000
                    // bytes as 32768, 32768 and 4464.
                    long addLength = value - Info.Length;
                    long filepos = position;
                    position = Info.Length;
                    while (addLength > 0)
                    {
                        if (addLength >= zero_buffer.Length)
                        {
                            Write(zero_buffer, 0, zero_buffer.Length);
                            addLength -= zero_buffer.Length;
                        }
                        else
                        {
                            Write(zero_buffer, 0, (int)addLength);
                            // Brings addLength to 0 so the loop ends after the final partial
                            // chunk.
                            addLength -= addLength;
                        }
                    }
                    position = filepos;
                    Info.Modified = true;
                }
                else if (value < Info.Length) // 缩小时
                {
                    // Position is clamped so it never points past the new end.
                    if (position > value) // 如果当前位置比较长，则强行缩小位置
                        position = value;

                    #region 精确定位逻辑块加以修改，删除多余的空间块
                    ISpaceBlock b = null;
                    long length = value;
                    // Walks the blocks, subtracting each block's Size from the bytes still to
                    // keep, and trims the first block that holds the cut point to the remainder.
                    // Example: sizes 100, 50, 80 with value 120 leave block 0 whole and cut block
                    // 1 to 20 bytes. Block 2 then meets Size >= 0 and is cut to 0 bytes, and all
                    // three blocks stay in InnerList and Info.
                    for (int i = 0; i < InnerList.Count; i++)
                    {
                        b = InnerList[i];
                        if (b.Header.Size >= length)
                        {
                            byte[] newdata = b.GetData(0, (int)length);
                            b.SetData(newdata);
                            // Info.Length changes only in this branch, that is, once some block
                            // reaches the cut point.
                            Info.Length = value;
                            length = 0;
                        }
                        else
                        {
                            length -= b.Header.Size;
                        }
                    }
                    #endregion
                    Info.Modified = true;
                }
            }// end of lock
        }

        /// <summary>
        /// 将字节块写入文件流
        /// </summary>
        /// <param name="buffer">此缓冲区包含要写入流的数据</param>
        /// <param name="offset">buffer 中的从零开始的字节偏移量，从此处开始将字节复制到该流</param>
        /// <param name="count">要写入当前流的字节数</param>
        public override void Write(byte[] buffer, int offset, int count)
        {
            // 检查对象释放情况。
            if (disposed)
                throw new IOException("The stream has been closed.");
            if (buffer == null)
                throw new ArgumentNullException("The buffer is null.");
            if (offset < 0)
                throw new ArgumentOutOfRangeException("The offset is negative.");
            if (count < 0)
                throw new ArgumentOutOfRangeException("The count is negative.");
            if (buffer.Length - offset < count)
                throw new ArgumentException("The length of the buffer is large then the total size of offset and count.");
            // 检查文件是否可写
            if (!CanWrite)
                throw new IOException("The stream is unwritable.");
            // The caller's range is copied into its own array first, so WriteStreamBlocksContent
            // always works from index 0.
            lock (sm)
            {
                // 根据Position得到起始空间的角标和偏移量
                LogicStreamBlockPosition lsbp = GetPosition(position);
                // 开辟相应的缓冲空间
                byte[] content = new byte[count];
                // 取出内容
                Buffer.BlockCopy(buffer, offset, content, 0, count);
                // 写入数据块
                WriteStreamBlocksContent(content, lsbp);
                // 重新设定 position
                position += count;
                // Length grows only when the write ends past it, and overwriting inside the stream
                // leaves it unchanged. Example: Length 100, position 90 and count 20 give Length
                // 110.
                if (position >= Info.Length)
                    Info.Length = position;
            }
            // 设置修改状态
            Info.Modified = true;
        }
        #endregion

        #region 内部逻辑 说明

        /// <summary>
        /// 根据流位置得到块的关系
        /// </summary>
        /// <param name="pos">流位置</param>
        /// <returns>块位置结构</returns>
        private LogicStreamBlockPosition GetPosition(long pos)
        {
            LogicStreamBlockPosition lsp;
            // The index that BinarySearchHelper returns for pos in Info.BlockOffset is where the
            // scan starts. p starts at the cumulative offset recorded before that block, or 0 for
            // the first block, so earlier blocks are not summed again.
            int index = BinarySearchHelper.GetItemIndex(Info.BlockOffset, pos);
            long p = index > 0 ? Info.BlockOffset[index - 1] : 0;
            // Sums block Sizes until the running end reaches pos. Because the test is >=, a
            // position equal to a block's end maps to that block at offset Size rather than to the
            // next block at 0. Example: for sizes 100 and 50 scanned from 0, pos 100 gives block 0
            // at offset 100, and pos 120 gives block 1 at offset 20.
            for (int i = index; i < InnerList.Count; i++)
            {
                p += InnerList[i].Header.Size;
                if (p >= pos)
                {
                    lsp.BlockIndex = i;
                    lsp.Position = (int)(pos - (p - InnerList[i].Header.Size));
                    return lsp;
                }
            }
            // Both fields are -1 when pos lies past the last block's end or the list is empty.
            lsp.BlockIndex = lsp.Position = -1;
            return lsp;
        }

        /// <summary>
        /// 读取逻辑流的数据块
        /// </summary>
        /// <param name="lsp">起始空间的节点及其便宜</param>
        /// <param name="count">长度</param>
        /// <returns>得到流中的数据</returns>
        private byte[] ReadStreamBlocksContent(LogicStreamBlockPosition lsp, int count)
        {
            ISpaceBlock block=null;
            int blockIndex = lsp.BlockIndex;
            int blockPosition = lsp.Position;
            int restCount = count; // 表示剩余长度
            using (MemoryStream ms = new MemoryStream())
            {
                // restCount is recomputed each turn from the bytes gathered so far, and the loop
                // stops once count is reached or the blocks run out. Only the first block is read
                // from lsp.Position; later blocks are read from 0. The length of what GetData
                // returns is what advances the loop.
                while ((restCount = count - (int)ms.Length) > 0 && blockIndex < InnerList.Count)
                {
                    block = InnerList[blockIndex++];
                    byte[] content = block.GetData(blockPosition, restCount);
                    ms.Write(content, 0, content.Length);
                    blockPosition = 0;
                }
                // The array can be shorter than count, and its length is what Read adds to
                // position.
                return ms.ToArray();
            }
        }

        /// <summary>
        /// 写入数据到空间块中
        /// </summary>
        /// <param name="content">内容</param>
        /// <param name="lsp">开始块位置</param>
        private void WriteStreamBlocksContent(byte[] content, LogicStreamBlockPosition lsp)
        {
            // An empty write returns before any block is touched or allocated.
            if (content.Length == 0)
                return;

            ISpaceBlock block=null;
            int blockIndex = lsp.BlockIndex;
            int blockPosition = lsp.Position;
            int cursor = 0;
            bool writed = false;
            while (cursor < content.Length)
            {
                if (blockIndex < InnerList.Count)
                {
                    block = InnerList[blockIndex++];
                    // A block is filled up to its Capacity, not its current Size, starting at
                    // blockPosition in the first block and at 0 in later ones. Example: Capacity
                    // 100, start offset 60 and 70 bytes put 40 bytes here and 30 into the next
                    // block.
                    int length = block.Header.Capacity - blockPosition;
                    if (length > content.Length - cursor)
                        length = content.Length - cursor;

                    byte[] newcontent = new byte[length];

                    Buffer.BlockCopy(content, cursor, newcontent, 0, length);

                    block.SetData(newcontent, blockPosition);
                    writed = true;
                    blockPosition = 0;
                    cursor += length;
                }
                else // 构建新块(用于文件长度不足时)
                {
                    // A new block is sized at twice the current Length, capped at MAX_ADDBYTE (1
                    // MB), but never smaller than the bytes still to write. Example: Length 300000
                    // with 50000 bytes left gives 600000, Length 0 gives the remaining byte count,
                    // and Length 2 MB with 3 MB left gives 3 MB.
                    long size = Info.Length * FACTOR; // 取得双倍
                    if (size > MAX_ADDBYTE)
                        size = MAX_ADDBYTE;

                    if (size < content.Length - cursor)
                        size = content.Length - cursor;

                    // 加锁
                    lock (sm)
                    {
                        ISpaceBlock tempblock = sm.Allocate((int)size);
                        InnerList.Add(tempblock);
                        Info.Add(tempblock.Position);
                        Info.Capacity += tempblock.Header.Capacity;
                        Info.BlockOffset.Add(Info.Capacity);
                    }
                }
            }
            if (!writed)
            {
                // Raised when the loop finished without writing into any block.
                throw new Exception();
            }
        }

        #endregion

        #region 资源释放方法 说明
        /// <summary>
        /// A second call does nothing. Flush runs only if the manager reports the stream as both
        /// seekable and writable. Setting disposed then makes every Can* property false, which the
        /// asserts check in debug builds.
        /// </summary>
        public override void Close()
        {
            // 使用disposed变量，防止用户执行两次Close方法导致错误
            if (disposed == false)
            {
                if (CanSeek && CanWrite)
                {
                    this.Flush();
                }
                disposed = true;
                Debug.Assert(CanRead == false);
                Debug.Assert(CanSeek == false);
                Debug.Assert(CanWrite == false);
            }
        }
        #endregion
    }
}
