/*
 * Allocates variable-sized blocks laid end to end in one stream; each block header records the
 * block size and whether the block is in use. The constructor scans the stream into a doubly
 * linked chain (Left/Right) plus a used list and a free list, and Allocate, Release and Expan keep
 * all three in step. Allocate searches the free list next-fit, splitting large blocks and
 * appending space through Expan when nothing fits. Release merges a freed block with free
 * neighbours. The field last is a movable cursor into the chain that lookups start from. Manager
 * state is guarded by lock(this), and stream positioning by a lock on the stream.
 */
namespace Zendarel.SpaceManagement
{
    using System;
    using System.IO;
    using System.Collections;
    using System.Collections.Generic;
    using Zendarel.Helpers;
    sealed class BoundTag : ISpaceManager, IEnumerable<ISpaceBlock>
    {
        /// <summary>
        /// Header bytes per block; a request for size bytes needs a block of size + 16.
        /// </summary>
        const int headersize = 16;
        const int SPLIT = 5;
        /// <summary>
        /// Free-list slot where the next Allocate search starts; it can fall out of range as the
        /// list shrinks, so Allocate clamps it before use.
        /// </summary>
        private int index;
        /// <summary>
        /// Chain cursor: GetBlock walks from it and leaves it where the walk stopped, and Allocate,
        /// Release and Expan set it to the block they touched. It is null when the chain is empty.
        /// </summary>
        private BoundTagBlock last;
        /// <summary>
        /// Set by Allocate, Release and Clear; Flush does its work only while it is set, then
        /// clears it.
        /// </summary>
        private bool hasChanged;
        private int _usedCount;
        private IList<ISpaceBlock> usedList;
        private IList<ISpaceBlock> freeList;
        /// <summary>
        /// 存储数据
        /// </summary>
        private Stream innerStream;
        public bool CanRead
        {
            get
            {
                lock (this)
                {
                    return this.innerStream == null ? false : this.innerStream.CanRead;
                }
            }
        }
        public bool CanSeek
        {
            get
            {
                lock (this)
                {
                    return this.innerStream == null ? false : this.innerStream.CanSeek;
                }
            }
        }
        public bool CanWrite
        {
            get
            {
                lock (this)
                {
                    return this.innerStream == null ? false : this.innerStream.CanWrite;
                }
            }
        }
        /// <summary>
        /// 已分配的块列表
        /// </summary>
        public IList<ISpaceBlock> UsedBlocks
        {
            get
            {
                lock (this)
                {
                    return this.usedList;
                }
            }
        }
        /// <summary>
        /// 未分配的块列表
        /// </summary>
        public IList<ISpaceBlock> FreeBlocks
        {
            get
            {
                lock (this)
                {
                    return this.freeList;
                }
            }
        }
        public long StreamLength
        {
            get
            {
                lock (this)
                {
                    return this.innerStream.Length;
                }
            }
        }
        public BoundTag(Stream s)
        {
            this.index = 0;
            this.last = null;
            this.hasChanged = false;
            this._usedCount = 0;
            this.usedList = null;
            this.freeList = null;
            this.innerStream = null;
            this.innerStream = s;
            if (!this.isBoundtagFormat(s))
            {
                throw new ArgumentException("指定流的格式不受BoundTag支持");
            }
            this.usedList = new List<ISpaceBlock>();
            this.freeList = new List<ISpaceBlock>();
            // Blocks sit back to back, so each next block starts BlockSize past the previous one.
            // An empty stream leaves both lists empty and last null.
            long p = 0;
            lock (this.innerStream)
            {
                this.innerStream.Seek(0, SeekOrigin.Begin);
                while (p < this.innerStream.Length)
                {
                    var block = new BoundTagBlock(this.innerStream, p);
                    block.Left = this.last;
                    if (this.last != null)
                    {
                        this.last.Right = block;
                    }
                    this.last = block;
                    if (!block.Header.Used)
                    {
                        this.freeList.Add(block);
                    }
                    else
                    {
                        this.usedList.Add(block);
                    }
                    p += block.Header.BlockSize;
                }
            }
        }
        /// <summary>
        /// Walks the free list once around, starting at index. A block more than 32 bytes larger
        /// than size + 16 is split, one of exactly size + 16 is taken whole, and any other is
        /// skipped. For size 100, a 200-byte block is split, a 116-byte block is taken and a
        /// 130-byte block is passed over. If none fits, Expan appends an exact-fit block and the
        /// call repeats, and that full pass reaches the new block.
        /// </summary>
        public ISpaceBlock Allocate(int size)
        {
            lock (this)
            {
                this.hasChanged = true;
                if (this.freeList.Count > 0 && (index >= this.freeList.Count))
                {
                    index = this.freeList.Count - 1;
                }
                var i = index;
                BoundTagBlock retblock = null;
                while (this.freeList.Count > 0)
                {
                    retblock = this.freeList[this.index] as BoundTagBlock;
                    if (retblock.Header.BlockSize > (size + 32 + headersize))
                    {
                        // The block Split returns is the one allocated; this method does not
                        // change the free list on this path.
                        retblock = retblock.Split(size);
                        break;
                    }
                    else if (retblock.Header.BlockSize == (size + headersize))
                    {
                        this.freeList.Remove(retblock);
                        break;
                    }
                    else
                    {
                        retblock = null;
                    }
                    // Wrap with modulo; meeting the start slot i again means every free block was
                    // tried.
                    this.index = (this.index + 1) % this.freeList.Count;
                    if (this.index == i)
                    {
                        break;
                    }
                }
                if (retblock != null)
                {
                    (retblock.Header as BoundTagBlockHead).Used = true;
                    this.last = retblock;
                    this.usedList.Add(retblock);
                    VerifyCapacity();
                    return retblock;
                }
                else
                {
                    this.Expan(size);
                    return this.Allocate(size);
                }
            }
        }
        /// <summary>
        /// Walks the chain from the cursor toward position, leftward or rightward, and returns the
        /// block starting exactly there. It returns null if no block starts there, as for a
        /// position inside a block or an empty chain. The cursor stays where the walk ended, so
        /// nearby lookups stay short.
        /// </summary>
        public ISpaceBlock GetBlock(long position)
        {
            lock (this)
            {
                if ((this.last == null) || (this.last.Position == position))
                {
                    return last;
                }
                if (this.last.Position > position)
                {
                    while (this.last.Left != null && this.last.Position > position)
                    {
                        this.last = this.last.Left;
                    }
                    if (this.last.Position == position)
                    {
                        return last;
                    }
                    else
                    {
                        return null;
                    }
                }
                else
                {
                    while (this.last.Right != null && this.last.Position < position)
                    {
                        this.last = this.last.Right;
                    }
                    if (this.last.Position == position)
                    {
                        return last;
                    }
                    else
                    {
                        return null;
                    }
                }
            }
        }
        /// <summary>
        /// A free right neighbour is taken off the free list and merged in first. Then, if the left
        /// neighbour is free, this block merges into it and is not added to the free list;
        /// otherwise this block joins the free list. With both neighbours free, all three become
        /// one block under the left neighbour, which becomes the cursor.
        /// </summary>
        public void Release(ISpaceBlock block)
        {
            lock (this)
            {
                this.hasChanged = true;
                var theblock = block as BoundTagBlock;
                this.usedList.Remove(theblock);
                var head = theblock.Header as BoundTagBlockHead;
                head.Used = false;
                head.Size = 0;
                if ((theblock.Right != null) && ((theblock.Right.Header.Used == false)))
                {
                    this.freeList.Remove(theblock.Right);
                    theblock.Merge(theblock.Right);
                }
                if ((theblock.Left != null) && ((theblock.Left.Header.Used == false)))
                {
                    var left = theblock.Left;
                    left.Merge(theblock);
                    this.last = left;
                }
                else
                {
                    this.freeList.Add(theblock);
                    this.last = theblock;
                }
            }
        }
        public void Release(long position)
        {
            this.Release(this.GetBlock(position));
        }
        /// <summary>
        /// Skipped unless something changed. After the stream flush, a local walk rewinds to the
        /// leftmost block and flushes each block in stream order without moving the cursor.
        /// </summary>
        public void Flush()
        {
            lock (this)
            {
                if (this.hasChanged)
                {
                    this.innerStream.Flush();
                    var block = this.last;
                    while (block != null && block.Left != null)
                        block = block.Left;
                    while (block != null)
                    {
                        block.Flush();
                        block = block.Right;
                    }
                    hasChanged = false;
                }
            }
        }
        void VerifyCapacity()
        {
        }
        /// <summary>
        /// Truncates the stream and drops every block; the next Allocate rebuilds the chain through
        /// Expan.
        /// </summary>
        public void Clear()
        {
            lock (this)
            {
                this.innerStream.SetLength(0);
                this.last = null;
                this.freeList.Clear();
                this.usedList.Clear();
                this.hasChanged = true;
            }
        }
        /// <summary>
        /// Flushes only when the stream can seek and write, then empties the lists and closes the
        /// stream.
        /// </summary>
        public void Close()
        {
            lock (this)
            {
                if (this.innerStream.CanSeek && this.innerStream.CanWrite)
                {
                    Flush();
                }
                this.freeList.Clear();
                this.usedList.Clear();
                this.innerStream.Close();
                this.innerStream.Dispose();
            }
        }
        public ISpaceManager Clone()
        {
            var stream = new MemoryStream();
            return this.Clone(stream);
        }
        public ISpaceManager Clone(string filename)
        {
            // FileMode.Create overwrites an existing file, and FileShare.None keeps it open
            // exclusively.
            var stream = new FileStream(filename, FileMode.Create, FileAccess.ReadWrite, FileShare.None);
            return this.Clone(stream);
        }
        /// <summary>
        /// Flushes first so the copied bytes are current. A new BoundTag then rescans the copied
        /// stream into its own chain and lists, sharing no state with this one.
        /// </summary>
        public ISpaceManager Clone(Stream newStream)
        {
            this.Flush();
            StreamHelper.CloneStream(this.innerStream, newStream);
            return new BoundTag(newStream);
        }
        /// <summary>
        /// The total is kept as a long, so many large free blocks cannot overflow an int sum.
        /// </summary>
        public long TotalFreeCapacity
        {
            get
            {
                lock (this)
                {
                    long totalsize = 0;
                    for (int i = 0; i < this.freeList.Count; i++)
                    {
                        totalsize += freeList[i].Header.Capacity;
                    }
                    return totalsize;
                }
            }
        }
        public long TotalUsedCapacity
        {
            get
            {
                lock (this)
                {
                    long totalsize = 0;
                    for (int i = 0; i < this.usedList.Count; i++)
                    {
                        totalsize += usedList[i].Header.Capacity;
                    }
                    return totalsize;
                }
            }
        }
        /// <summary>
        /// Appends a free block of size + 16 bytes after the rightmost block. For size 100 on a
        /// 1000-byte stream, the stream grows to 1116 and a header with BlockSize 116, Size 0 and
        /// Used false is written at 1000. On any exception, the old length and position are
        /// restored and the exception is rethrown.
        /// </summary>
        void Expan(int size)
        {
            lock (this)
            {
                long oldpos = this.innerStream.Position;
                long oldlen = this.innerStream.Length;
                try
                {
                    var head = new BoundTagBlockHead();
                    head.BlockSize = size + headersize;
                    head.Size = 0;
                    head.Used = false;
                    byte[] headbuffer = head.GetBytes();
                    long pos = 0;
                    lock (this.innerStream)
                    {
                        this.innerStream.Seek(0, SeekOrigin.End);
                        pos = this.innerStream.Position;
                        this.innerStream.SetLength(this.innerStream.Length + head.BlockSize);
                        // Returns to pos relative to the current position, so the header lands at
                        // the old end whatever position SetLength left.
                        long len = pos - this.innerStream.Position;
                        this.innerStream.Seek(len, SeekOrigin.Current);
                        this.innerStream.Write(headbuffer, 0, headbuffer.Length);
                    }
                    var block = new BoundTagBlock(this.innerStream, pos);
                    // The cursor may be in the middle of the chain; walk it to the rightmost block
                    // before linking the new one.
                    while (this.last != null && this.last.Right != null)
                    {
                        this.last = this.last.Right;
                    }
                    block.Left = this.last;
                    if (this.last != null)
                    {
                        this.last.Right = block;
                    }
                    this.last = block;
                    freeList.Add(block);
                }
                catch (Exception e)
                {
                    this.innerStream.SetLength(oldlen);
                    this.innerStream.Seek(oldpos - this.innerStream.Position, SeekOrigin.Current);
                    throw e;
                }
            }
        }
        private bool isBoundtagFormat(Stream stream)
        {
            return true;
        }
        public IEnumerator<ISpaceBlock> GetEnumerator()
        {
            return new SpaceBlockEnumerator(this);
        }
        IEnumerator IEnumerable.GetEnumerator()
        {
            return new SpaceBlockEnumerator(this);
        }
    }
}
