/*
 * Presents an ordered list of space blocks, obtained from an ISpaceManager at the positions
 * recorded in a LogicStreamInfo, as one seekable Stream. The constructor resolves those positions
 * into blockList. Read and Write turn the logical position into a block index and in-block offset
 * with LocateBlockPosition. ReviewBytes then gathers bytes across blocks, and WriteBytes spreads
 * them over block capacities, allocating new blocks when the list runs out. SetLength grows the
 * stream by writing zero bytes or shrinks it by cutting the block holding the new end. Access to
 * the blocks and allocation are serialized by locking the shared spaceManager object.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Collections.Generic;
using Zendarel.SpaceManagement;

namespace Zendarel.IO
{
    /// <summary>
    /// 逻辑流
    /// </summary>
    internal sealed class LogicStream : Stream
    {
        private const int _OptimizedBlockSizeFactor = 2;    //优化的增量块大小因子（当读取到LogicStream的末尾时，预留部分空间给继续写。增大因子，浪费空间，同时降低磁盘复制片的可能性）
        private const int _MaxBlockCapcity = 1024 * 1024;    //最大增长的块空间块大小

        private string filename = "";                       //filename文件名
        /// <summary>
        /// Nothing ever writes into this array, so it stays zero-filled; SetLength uses it as the
        /// source of padding bytes, at most 32768 per Write call.
        /// </summary>
        private byte[] smallBuffer = new byte[32768];       //负责小数据缓冲的缓冲区  
        
        private ISpaceManager spaceManager;                 //分配器句柄
        /// <summary>
        /// Kept in the same order as the block positions in logicStreamInfo; an index into this
        /// list is the BlockIndex that LocateBlockPosition returns.
        /// </summary>
        private List<ISpaceBlock> blockList;                //管理的数据块
        private LogicStreamInfo logicStreamInfo;            //以LogicStream格式保存的数据块
        /// <summary>
        /// Logical byte offset shared by Read, Write, Seek and SetLength; each Read or Write
        /// advances it by the number of bytes actually moved.
        /// </summary>
        private long position;                              //当前位置

        private bool closed = false;                        //流状态，true标识已经关闭

        /// <summary>
        /// 文件名
        /// </summary>
        public string FileName
        {
            get { return this.filename; }
        }

        #region Stream 重写

        /// <summary>
        /// All three capability flags turn false once closed is set, whatever the space manager
        /// reports, which Close checks with Debug.Assert.
        /// </summary>
        public override bool CanRead
        {
            get { return !closed && this.spaceManager.CanRead; }
        }

        public override bool CanSeek
        {
            get { return !closed && this.spaceManager.CanSeek; }
        }

        public override bool CanWrite
        {
            get { return !closed && this.spaceManager.CanWrite; }
        }

        public override long Length
        {
            get
            {
                if (closed) throw new IOException("LogicStream is closed.");
                // Length comes from the stream info record, not from summing block sizes; Write
                // raises it and SetLength truncation lowers it.
                return this.logicStreamInfo.Length;
            }
        }

        public override long Position
        {
            get
            {
                if (closed) throw new IOException("LogicStream is closed.");
                return this.position;
            }
            set
            {
                if (closed) throw new IOException("LogicStream is closed.");
                // Unlike Seek, the setter does no range check; a value past the data in every
                // block makes the next Read return 0.
                this.position = value;
            }
        }

        /// <summary>
        /// LogicStrem构造函数
        /// </summary>
        /// <param name="filename">文件名</param>
        /// <param name="spaceManager">空间管理器句柄</param>
        /// <param name="streamInfo">逻辑流信息</param>
        internal LogicStream(string filename, ISpaceManager spaceManager, LogicStreamInfo streamInfo)
        {
            // Block positions are resolved while holding the spaceManager lock, so other code
            // locking the same manager cannot interleave while the list is built in the info's
            // order.
            this.filename = filename;
            this.spaceManager = spaceManager;
            this.logicStreamInfo = streamInfo;
            this.blockList = new List<ISpaceBlock>();

            //强制加到全局锁，以保证该过程的原子性
            lock (spaceManager)
            {
                //从分配器中获得信息清单
                foreach (long blockPosition in logicStreamInfo)
                    this.blockList.Add(spaceManager.GetBlock(blockPosition));

                //默认的读写位置为头部
                this.position = 0;
            }
        }

        public override void Flush()
        {
            // Blocks are flushed only when a Write or SetLength has marked the info as modified,
            // and then every block in the list is flushed, not just the changed ones.
            if (this.logicStreamInfo.Modified)
            {
                //将数据块中作出修改的快写入文档
                foreach (ISpaceBlock block in this.blockList)
                    block.Flush();
            }
        }

        /// <summary>
        /// 从流的指定位置开始，读取count个字节，然后写入buffer的offset开始处
        /// </summary>
        /// <param name="buffer">缓冲区字节数组</param>
        /// <param name="offset">缓冲区的偏移量</param>
        /// <param name="count">要读取的字节数</param>
        /// <returns>返回实际读取的字节数</returns>
        public override int Read(byte[] buffer, int offset, int count)
        {
            #region Checking
            if (closed)
                throw new IOException("LogicStream is Closed.");
            if (buffer == null)
                throw new ArgumentNullException();
            if (offset < 0)
                throw new ArgumentOutOfRangeException();
            if (count < 0)
                throw new ArgumentOutOfRangeException();
            if (buffer.Length - offset < count)
                throw new ArgumentException();
            if (!CanRead)
                throw new IOException("LogicStream cannot read.");
            #endregion
            // Locating and reading happen under one lock so a Write from another thread cannot add
            // or change blocks between the two steps.
            lock (this.spaceManager)
            {
                LogicStreamBlockPosition pos = LocateBlockPosition(this.position);
                // The (-1, -1) pair means the position lies past the data in every block, reported
                // as end of stream by returning 0.
                if (pos.BlockIndex == -1 && pos.Position == -1)
                    return 0;

                // ReviewBytes may return fewer than count bytes when the blocks run out, so the
                // copy length and the position advance both use data.Length.
                byte[] data = ReviewBytes(pos, count);
                Buffer.BlockCopy(data, 0, buffer, offset, data.Length);

                this.position += data.Length;
                return data.Length;
            }

        }

        /// <summary>
        /// 设置流的当前位置
        /// </summary>
        /// <param name="offset">对象起点的字节偏移量</param>
        /// <param name="origin">用于获取新位置的参考点</param>
        /// <returns>返回流的当前位置</returns>
        public override long Seek(long offset, SeekOrigin origin)
        {
            #region 错误检查
            if (closed)
                throw new IOException("LogicStream is closed.");
            if (!CanSeek)
                throw new IOException("LogicStream cannot Seek.");
            #endregion
            // Every origin is checked against [0, Length]; End is converted to an absolute offset
            // and re-enters the Begin case, e.g. Length 500 with offset -20 seeks to 480.
            if (origin == SeekOrigin.Begin)
            {
                if (offset < 0 || offset > this.logicStreamInfo.Length)
                    throw new ArgumentOutOfRangeException("The offset must be in [0,Length].");
                this.position = offset;
            }
            else if (origin == SeekOrigin.End)
            {
                if (offset > 0 || offset < - this.logicStreamInfo.Length)
                    throw new ArgumentOutOfRangeException("The offset must be in [-Length, 0].");
                return Seek(this.logicStreamInfo.Length + offset, SeekOrigin.Begin);
            }
            else if (origin == SeekOrigin.Current)
            {
                if (this.position + offset < 0 || this.position + offset > this.logicStreamInfo.Length)
                    throw new ArgumentOutOfRangeException("Cannot Seek data on Begin or End.");
                this.position += offset;
            }
            else
                throw new ArgumentException("Format is wroing.");

            return this.position;
        }

        /// <summary>
        /// 设置当前流的长度
        /// </summary>
        /// <param name="value">流的所需长度</param>
        public override void SetLength(long value)
        {
            #region 错误检查
            if (value < 0)
                throw new ArgumentOutOfRangeException("The length's Range must be CanSeek.");
            if (closed)
                throw new IOException("LogicStream is closed.");
            if (!CanSeek)
                throw new IOException("LogicStream cannot CanSeek.");
            if (!CanWrite)
                throw new IOException("LogicStream cannot write.");
            #endregion

            // Growth calls Write while this lock is held, which works because C# Monitor locks are
            // re-entrant for the same thread.
            lock (this.spaceManager)
            {
                if (this.logicStreamInfo.Length < value)
                {
                    //添加部分为空的文件
                    long count = value - this.logicStreamInfo.Length;
                    // Position is moved to the current end so the padding is appended, then
                    // restored afterwards so the caller's position is kept.
                    long originalPosition = this.position;
                    this.position = this.logicStreamInfo.Length;

                    // Pads in chunks of the zero buffer: growing from 10,000 to 80,000 bytes
                    // writes 32768, then 32768, then 4464 bytes.
                    while (count > 0)
                    {
                        if (count >= smallBuffer.Length)
                        {
                            Write(smallBuffer, 0, smallBuffer.Length);
                            count -= smallBuffer.Length;
                        }
                        else
                        {
                            Write(smallBuffer, 0, (int)count);
                            count -= count;
                        }
                    }
                    this.position = originalPosition;
                    this.logicStreamInfo.Modified = true;
                }
                else if (value < this.logicStreamInfo.Length)
                {
                    // A position past the new end is pulled back to it so later reads and writes
                    // start inside the shortened stream.
                    if (this.position > value)
                        this.position = value;
                    
                    ISpaceBlock block = null;
                    // difference holds how many bytes of the new length are still to be placed;
                    // subtracting each whole block's size walks to the block holding the new end.
                    // With sizes 100 and 50 and a new length of 120, the first block leaves 20 and
                    // the second keeps its first 20 bytes.
                    long difference = value;
                    for (int i = 0; i < this.blockList.Count; ++i)
                    {
                        block = this.blockList[i];

                        if (block.Header.Size >= difference)
                        {
                            // Once difference is 0, every later block also passes the size test
                            // and is run through GetData(0, 0) and SetData.
                            byte[] data = block.GetData(0, (int)difference);
                            block.SetData(data);
                            this.logicStreamInfo.Length = value;
                            difference = 0;
                        }
                        else
                        {
                            difference -= block.Header.Size;
                        }
                    }
                    this.logicStreamInfo.Modified = true;
                }
            }
        }

        /// <summary>
        /// 流中写数据
        /// </summary>
        /// <param name="buffer">包含数据的缓冲区</param>
        /// <param name="offset">缓冲区中开始的字节为写入该流之处</param>
        /// <param name="count">要写入的字节数</param>
        public override void Write(byte[] buffer, int offset, int count)
        {
            #region Checking
            if (closed)
                throw new IOException("LogicStream is Closed.");
            if (buffer == null)
                throw new ArgumentNullException();
            if (offset < 0)
                throw new ArgumentOutOfRangeException();
            if (count < 0)
                throw new ArgumentOutOfRangeException();
            if (buffer.Length - offset < count)
                throw new ArgumentException();
            if (!CanWrite)
                throw new IOException("LogicStream cannot write.");
            #endregion

            lock (spaceManager)
            {
                // Uses the same lookup as Read, so a write at the very end of a block's data
                // continues inside that block while its capacity allows.
                LogicStreamBlockPosition pos = LocateBlockPosition(this.position);

                // The caller's slice is copied into its own array so WriteBytes can index from 0
                // without knowing offset.
                byte[] buf = new byte[count];
                Buffer.BlockCopy(buffer, offset, buf, 0, count);
                WriteBytes(buf, pos);

                this.position += count;
                // Length only grows: overwriting inside the stream leaves it as it is, while
                // writing past the end moves it to the new position, e.g. 20 bytes at position 90
                // of a 100-byte stream give Length 110.
                if (this.position >= this.logicStreamInfo.Length)
                    this.logicStreamInfo.Length = this.position;
            }
            // Modified is set even for a zero-byte write, so the next Flush flushes every block.
            this.logicStreamInfo.Modified = true;
        }

        #endregion

        #region Merge Section(用以`刷新`文件)

        /// <summary>
        /// 定位数据块的位置
        /// </summary>
        /// <param name="pos"></param>
        /// <returns></returns>
        private LogicStreamBlockPosition LocateBlockPosition(long pos)
        {
            LogicStreamBlockPosition result;

            // The search over the cumulative BlockOffset table picks a starting block, and the
            // entry before it seeds the running total so the scan need not begin at block 0.
            int index = Zendarel.Helpers.BinarySearchHelper.GetItemIndex(logicStreamInfo.BlockOffset, pos);
            long cumulativeTotal = (index > 0) ? logicStreamInfo.BlockOffset[index - 1] : 0;

            for (int i = index; i < this.blockList.Count; ++i)
            {
                cumulativeTotal += this.blockList[i].Header.Size;
                // The test is >=, so a position exactly at the end of a block's data maps to that
                // block with an offset equal to its size. From the start, sizes 100 and 50 with
                // pos 120 give totals 100 then 150, so BlockIndex 1 and Position 120 - (150 - 50)
                // = 20.
                if (cumulativeTotal >= pos)
                {
                    result.BlockIndex = i;
                    result.Position = (int)(pos - (cumulativeTotal - this.blockList[i].Header.Size));
                    return result;
                }
            }
            // Both fields become -1 when the running total never reaches pos, which Read treats as
            // end of data.
            result.BlockIndex = result.Position = -1;
            return result;
        }

        /// <summary>
        /// 从定位后读取count个字节的数据
        /// </summary>
        /// <param name="position">定位后的偏移量</param>
        /// <param name="count">读取的字节数</param>
        /// <returns>返回读取的数据</returns>
        private byte[] ReviewBytes(LogicStreamBlockPosition position, int count)
        {
            //当前读取的数据块
            ISpaceBlock spaceBlock = null;
            // startPos applies only to the first block and is reset to 0 after it, so later blocks
            // are read from their beginning.
            int blockIndex = position.BlockIndex, startPos = position.Position, remain = count;

            using (MemoryStream stream = new MemoryStream())
            {
                // remain is recomputed from what the memory stream already holds, so the loop
                // stops once count bytes are gathered or the last block has been read.
                while ((remain = count - (int)stream.Length) > 0 && blockIndex < this.blockList.Count)
                {
                    spaceBlock = this.blockList[blockIndex++];
                    byte[] buffer = spaceBlock.GetData(startPos, remain);
                    stream.Write(buffer, 0, buffer.Length);
                    startPos = 0;
                }
                return stream.ToArray();
            }
        }

        /// <summary>
        /// 从position开始写入count个字节的数据
        /// </summary>
        /// <param name="buffer">缓冲区</param>
        /// <param name="position">定位后的偏移量</param>
        private void WriteBytes(byte[] buffer, LogicStreamBlockPosition position)
        {
            // An empty buffer returns before touching any block, so zero-length writes never
            // allocate.
            if (buffer.Length == 0) return;

            ISpaceBlock spaceBlock = null;
            int blockIndex = position.BlockIndex;
            int startPos = position.Position;
            int startWritePos = 0;

            bool modified = false;

            while (startWritePos < buffer.Length)
            {
                if (blockIndex < this.blockList.Count)
                {
                    spaceBlock = this.blockList[blockIndex++];
                    // Each block takes what fits between startPos and its Capacity, capped by the
                    // bytes still to write; the rest flows into the next block.
                    int actualWrite = spaceBlock.Header.Capacity - startPos;
                    if (actualWrite > buffer.Length - startWritePos)
                        actualWrite = buffer.Length - startWritePos;

                    byte[] writeBuffer = new byte[actualWrite];
                    Buffer.BlockCopy(buffer, startWritePos, writeBuffer, 0, actualWrite);

                    spaceBlock.SetData(writeBuffer, startPos);

                    modified = true;
                    startPos = 0;

                    startWritePos += actualWrite;
                }
                else
                {
                    // When the list is exhausted a new block is allocated, sized at twice the
                    // current Length, at most _MaxBlockCapcity and never less than the bytes still
                    // left. Length 300 with 1000 bytes left gives 1000; Length 800,000 gives
                    // 1,048,576. The loop then comes round again and writes into the new block.
                    long createSize = this.logicStreamInfo.Length * _OptimizedBlockSizeFactor;
                    if (createSize > _MaxBlockCapcity)
                        createSize = _MaxBlockCapcity;

                    if (createSize < buffer.Length - startWritePos)
                        createSize = buffer.Length - startWritePos;

                    lock (spaceManager)
                    {
                        ISpaceBlock block = spaceManager.Allocate((int)createSize);
                        this.blockList.Add(block);
                        this.logicStreamInfo.Add(block.Position);
                        // Capacity is the running sum of all block capacities, so each BlockOffset
                        // entry added is the cumulative capacity through the new block, the table
                        // LocateBlockPosition searches.
                        this.logicStreamInfo.Capacity += block.Header.Capacity;

                        //添加的同时将头部BlockOffset的相关属性计算到BlockOffset中
                        this.logicStreamInfo.BlockOffset.Add(this.logicStreamInfo.Capacity);
                    }
                }
            }

            if (!modified) throw new Exception();
        }
        #endregion

        /// <summary>
        /// 当前实例关闭流
        /// </summary>
        public override void Close()
        {
            if (!closed)
            {
                // Flush runs only if the stream can still seek and write; afterwards Length,
                // Position, Read, Write, Seek and SetLength all throw IOException.
                if (this.CanSeek && this.CanWrite)
                    Flush();
                closed = true;

                Debug.Assert(!CanRead);
                Debug.Assert(!CanSeek);
                Debug.Assert(!CanWrite);
            }
        }
    }
}
