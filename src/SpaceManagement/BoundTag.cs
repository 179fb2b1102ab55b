/*
 * Manages space inside one stream as a contiguous chain of boundary-tagged blocks, each a header
 * plus data, linked left and right in stream order. The constructor walks the stream from the
 * start, builds the chain and sorts blocks into used and free lists by their header flag. Allocate
 * picks a free block by a rotating search, splitting a large block or taking an exact fit, and
 * appends a new block to the stream when none fits. Release marks a block free and merges it with
 * free neighbours. _lastblock is a shared cursor into the chain that lookups, flushing and growth
 * all start from.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using Zendarel.Exceptions;
using Zendarel.Helpers;

namespace Zendarel.SpaceManagement
{
    /// <summary>
    /// 具边界标记的空间管理器
    /// </summary>
    sealed class BoundTag : ISpaceManager
    {
        #region IList 成员

        /// <summary>
        /// Bytes taken by each block header; a block's BlockSize includes it, so a request for n
        /// data bytes needs a block of n + 16.
        /// </summary>
        const int HEADER_LENGTH = 16;
        const int DEPTH_LENGTH = 5;

        /// <summary>
        /// Index into _freeblocks where the next allocation search starts; it moves past blocks
        /// that did not fit, so searches rotate through the free list instead of always starting at
        /// the front.
        /// </summary>
        private int _space_search_cycle = 0;
        /// <summary>
        /// Cursor into the block chain: the block most recently built, allocated or released.
        /// GetBlock moves it while searching, and Flush and EnsureCapacity follow its links to
        /// reach the ends of the chain.
        /// </summary>
        private BoundTagBlock _lastblock = null;

        /// <summary>
        /// Set by Allocate, Release and Clear; Flush writes blocks only while it is true.
        /// </summary>
        private bool _modified = false;
        private int _header_length = 0;

        private IList<ISpaceBlock> _usedblocks;
        private IList<ISpaceBlock> _freeblocks;

        private Stream _stream;

        /// <summary>
        /// 是否可读
        /// </summary>
        public bool CanRead
        {
            get
            {
                lock (this)
                    return _stream != null ? _stream.CanRead : false;
            }
        }
        /// <summary>
        /// 是否可查找
        /// </summary>
        public bool CanSeek
        {
            get
            {
                lock (this)
                    return _stream != null ? _stream.CanSeek : false;
            }
        }
        /// <summary>
        /// 是否可写
        /// </summary>
        public bool CanWrite
        {
            get
            {
                lock (this)
                    return _stream != null ? _stream.CanWrite : false;
            }
        }

        /// <summary>
        /// 获得已使用的块链接列表
        /// </summary>
        public IList<ISpaceBlock> UsedBlocks
        {
            get
            {
                lock (this)
                    return _usedblocks; ;
            }
        }

        /// <summary>
        /// 获得空闲的块链接列表
        /// </summary>
        public IList<ISpaceBlock> FreeBlocks
        {
            get
            {
                lock (this)
                    return _freeblocks;
            }
        }

        /// <summary>
        /// 获得当前保存的数据长度
        /// </summary>
        public long StreamLength
        {
            get
            {
                lock (this)
                    return _stream.Length;
            }
        }

        #endregion

        public BoundTag(Stream s)
        {
            _space_search_cycle = 0;
            _lastblock = null;

            _modified = false;
            _header_length = 0;

            _usedblocks = null;
            _freeblocks = null;

            _stream = null;

            _stream = s;
            if (!CheckFormat(s))
                throw new ArgumentException(Resource.InvalidTag);
            _usedblocks = new List<ISpaceBlock>();
            _freeblocks = new List<ISpaceBlock>();



            long i = 0;
            BoundTagBlock block;

            // Each header gives its block's BlockSize, and the next block starts right after it,
            // so headers are read back to back until the stream ends; for example, sizes 48 and 80
            // put blocks at 0 and 48, and the loop stops at 128. The walk relies on every header
            // having a positive BlockSize.
            lock (_stream)
            {
                _stream.Seek(0, SeekOrigin.Begin);
                while (i < _stream.Length)
                {
                    block = new BoundTagBlock(_stream, i);
                    block.Left = _lastblock;
                    if (_lastblock != null)
                        _lastblock.Right = block;
                    // After the loop the cursor is the last block in the stream, or null for an
                    // empty stream.
                    _lastblock = block;
                    if (!block.Header.Used)
                        _freeblocks.Add(block);
                    else
                        _usedblocks.Add(block);
                    i += block.Header.BlockSize;
                }
            }
        }

        public ISpaceBlock Allocate(int size)
        {
            lock (this)
            {
                _modified = true;
                // Pulls the rotating start index back into range, because exact-fit allocations
                // and releases can shrink the free list between searches.
                if (_freeblocks.Count > 0 && _space_search_cycle >= _freeblocks.Count)
                    _space_search_cycle = _freeblocks.Count - 1;
                int start = _space_search_cycle;
                BoundTagBlock block = null;
                while (_freeblocks.Count > 0)
                {
                    block = _freeblocks[_space_search_cycle] as BoundTagBlock;
                    // A block is split only when it is larger than the request plus header plus 32
                    // bytes; for size 100 that means larger than 148, and the block Split returns
                    // is the one handed out.
                    if (block.Header.BlockSize > size + HEADER_LENGTH + 32)
                    {
                        block = block.Split(size);
                        break;
                    }
                    else if (block.Header.BlockSize == size + HEADER_LENGTH)
                    {
                        _freeblocks.Remove(block);
                        break;
                    }
                    block = null;
                    // Advances the rotating index; once it is back where the search began, every
                    // free block has been tried.
                    _space_search_cycle = (_space_search_cycle + 1) % _freeblocks.Count;
                    if (_space_search_cycle == start)
                        break;
                }
                if (block != null)
                {
                    (block.Header as BoundTagBlockHead).Used = true;
                    _lastblock = block;
                    _usedblocks.Add(block);
                    Save();
                    return block;
                }
                else
                {
                    // With no usable block, a free block of exactly size + 16 bytes is appended
                    // and the search runs again, this time finding that exact fit. The recursive
                    // call takes the same lock again, which Monitor allows on the owning thread.
                    EnsureCapacity(size);
                    return Allocate(size);
                }
            }
        }

        public ISpaceBlock GetBlock(long position)
        {
            lock (this)
            {
                // Finds a block by its exact start position, walking from the cursor in the needed
                // direction and leaving the cursor where the walk ended. With blocks at 0, 48 and
                // 128 and the cursor at 128, position 60 walks left to 48, stops, and returns
                // null.
                if (_lastblock == null)
                    return null;
                if (_lastblock.Position == position)
                    return _lastblock;
                else if (_lastblock.Position > position)
                {
                    while (_lastblock.Left != null && _lastblock.Position > position)
                        _lastblock = _lastblock.Left;
                    if (_lastblock.Position == position)
                        return _lastblock;
                    else
                        return null;
                }
                else
                {
                    while (_lastblock.Right != null && _lastblock.Position < position)
                        _lastblock = _lastblock.Right;
                    if (_lastblock.Position == position)
                        return _lastblock;
                    else
                        return null;
                }
            }
        }

        public void Release(ISpaceBlock block)
        {
            lock (this)
            {
                _modified = true;
                // A block that is not a BoundTagBlock, or the null from Release(long) for an
                // unknown position, throws NullReferenceException at the header access.
                BoundTagBlock released = block as BoundTagBlock;
                _usedblocks.Remove(released);
                BoundTagBlockHead head = released.Header as BoundTagBlockHead;
                head.Used = false;
                // Resets the stored data length only; BlockSize is unchanged.
                head.Size = 0;
                // A free right neighbour leaves the free list and is absorbed first, so the next
                // step can absorb both blocks at once.
                if (released.Right != null && !released.Right.Header.Used)
                {
                    _freeblocks.Remove(released.Right);
                    released.Merge(released.Right);
                }
                // A free left neighbour absorbs this block and keeps its own free-list entry, so
                // the released block is not added; otherwise the released block joins the free
                // list. Either way the cursor ends on the surviving free block.
                if (released.Left != null && !released.Left.Header.Used)
                {
                    BoundTagBlock left = released.Left;
                    left.Merge(released);
                    _lastblock = left;
                }
                else
                {
                    _freeblocks.Add(released);
                    _lastblock = released;
                }
            }
        }

        public void Release(long position)
        {
            Release(GetBlock(position));
        }

        public void Flush()
        {
            lock (this)
            {
                if (_modified)
                {
                    // Flushes the stream, then rewinds from the cursor to the leftmost block and
                    // flushes each block up to the right end.
                    _stream.Flush();
                    BoundTagBlock block = _lastblock;
                    while (block != null && block.Left != null)
                        block = block.Left;
                    while (block != null)
                    {
                        block.Flush();
                        block = block.Right;
                    }
                    _modified = false;
                }
            }
        }

        void Save()
        {
        }

        /// <summary>
        /// 清空空间管理器
        /// </summary>
        public void Clear()
        {
            lock (this)
            {
                // Truncating to zero drops every block, so the next Allocate starts by appending a
                // new block.
                _stream.SetLength(0);
                _lastblock = null;
                _freeblocks.Clear();
                _usedblocks.Clear();
                _modified = true;
            }
        }

        /// <summary>
        /// 关闭
        /// </summary>
        public void Close()
        {
            lock (this)
            {
                // Flushes only when the stream can still seek and write; the lists are emptied and
                // the stream is closed either way.
                if (_stream.CanSeek && _stream.CanWrite)
                {
                    Flush();
                }
                _freeblocks.Clear();
                _usedblocks.Clear();
                _stream.Close();
                _stream.Dispose();
            }
        }

        /// <summary>
        /// 在内存中复制出副本
        /// </summary>
        /// <returns>副本的空间管理器</returns>
        public ISpaceManager Clone()
        {
            MemoryStream s = new MemoryStream();
            return Clone(s);
        }

        /// <summary>
        /// 将空间管理器复制到文件
        /// </summary>
        /// <param name="filename"></param>
        public ISpaceManager Clone(string filename)
        {
            // FileMode.Create replaces any existing file, and the stream stays open as the
            // returned manager's storage.
            FileStream fs = new FileStream(filename, FileMode.Create, FileAccess.ReadWrite, FileShare.None);
            return Clone(fs);
        }

        /// <summary>
        /// 在stream上复制副本
        /// </summary>
        /// <param name="newStream">副本的Stream</param>
        /// <returns>副本的空间管理器</returns>
        public ISpaceManager Clone(Stream newStream)
        {
            // Flushing first makes the copied bytes hold the current headers; the new manager then
            // rebuilds its own chain by reading the copy.
            Flush();
            StreamHelper.CloneStream(_stream, newStream);
            return new BoundTag(newStream);
        }

        /// <summary>
        /// 获得空闲容量
        /// </summary>
        public long TotalFreeCapacity
        {
            get
            {
                lock (this)
                {
                    long i = 0;
                    for (int j = 0; j < this.FreeBlocks.Count; j++)
                    {
                        // Sums the header Capacity of each free block, not its BlockSize.
                        i += this.FreeBlocks[j].Header.Capacity;
                    }
                    return i;
                }
            }
        }

        /// <summary>
        /// 获得已使用容量
        /// </summary>
        public long TotalUsedCapacity
        {
            get
            {
                lock (this)
                {
                    long i = 0;
                    for (int j = 0; j < this.UsedBlocks.Count; j++)
                    {
                        i += this.UsedBlocks[j].Header.Capacity;
                    }
                    return i;
                }
            }
        }

        void EnsureCapacity(int a)
        {
            lock (this)
            {
                // Remembers position and length so that a failure can restore the stream before
                // the exception is rethrown.
                long pos = _stream.Position;
                long len = _stream.Length;

                try
                {
                    BoundTagBlockHead head = new BoundTagBlockHead();
                    // Sizes the block as an exact fit for a request of a bytes, so the retrying
                    // Allocate takes it whole; for a = 100 the block is 116 bytes.
                    head.BlockSize = a + HEADER_LENGTH;
                    head.Size = 0;
                    head.Used = false;

                    byte[] b = head.GetBytes();

                    long pointer = 0;

                    lock (_stream)
                    {
                        // Grows the stream by BlockSize at its end, then seeks back by the
                        // difference from the old end in case SetLength moved the position, and
                        // writes the header there, so the new block starts at the old length.
                        _stream.Seek(0, SeekOrigin.End);
                        pointer = _stream.Position;
                        _stream.SetLength(_stream.Length + head.BlockSize);
                        long dis = pointer - _stream.Position;
                        _stream.Seek(dis, SeekOrigin.Current);
                        _stream.Write(b, 0, b.Length);
                    }

                    BoundTagBlock blk = new BoundTagBlock(_stream, pointer);
                    // Walks the cursor to the rightmost block so that the new block links onto the
                    // real end of the chain.
                    while (_lastblock != null && _lastblock.Right != null)
                        _lastblock = _lastblock.Right;
                    blk.Left = _lastblock;
                    if (_lastblock != null)
                        _lastblock.Right = blk;
                    _lastblock = blk;
                    _freeblocks.Add(blk);
                }
                catch (Exception e)
                {
                    // Cuts the stream back to its old length and returns to the remembered
                    // position before rethrowing.
                    _stream.SetLength(len);
                    _stream.Seek(pos - _stream.Position, SeekOrigin.Current);
                    throw e;
                }
            }
        }

        bool CheckFormat(Stream a)
        {
            return true;
        }

        #region IList 成员

        /// <summary>
        /// Enumeration is handed to SpaceBlockEnumerator, which receives this manager.
        /// </summary>
        public System.Collections.Generic.IEnumerator<ISpaceBlock> GetEnumerator()
        {
            return new SpaceBlockEnumerator(this);
        }

        #endregion
        #region IList 成员

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return new SpaceBlockEnumerator(this);
        }

        #endregion
    }
}
