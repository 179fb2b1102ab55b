/*
 * Manages space in a stream as fixed 4096-byte pages, tracked by an in-memory bitmap in which each
 * bit marks one page as in use. The bitmap is loaded from the page at position 0 when the stream
 * is opened and written back there on Flush. Allocate picks free page indices, marks them and
 * links them into a chain of BitPages. Release walks that chain through Next and clears the bits.
 * When too few bits are free, the bitmap is doubled and the allocation is retried.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Zendarel.Helpers;

namespace Zendarel.SpaceManagement
{
    class BitTag : ISpaceManager, IEnumerable<ISpaceBlock>
    {
        public const int InitPageCount = 10000;
        public const int BitArrayCapacity = 2097152;
        /// <summary>
        /// A page index times PageCapacity gives the page's stream position, so index 3 starts at
        /// byte 12288.
        /// </summary>
        public const int PageCapacity = 4096;
        Stream innerStream;
        /// <summary>
        /// One bit per page; true means the page is allocated.
        /// </summary>
        BitArray bits; 
        /// <summary>
        /// Search start for the next GetTags call, kept between calls.
        /// </summary>
        int pos = 0;
        public BitTag(Stream stream)
        {
            innerStream = stream;

            // An empty stream gets a fresh bitmap; otherwise the saved bitmap is read from page 0.
            if (innerStream.Length == 0)
            {
                InitInnerStream();
            }
            else
            {
                InitFromInnerStream();
            }
        }

        public bool CanRead
        {
            get { return innerStream.CanRead; }
        }

        public bool CanSeek
        {
            get { return innerStream.CanSeek; }
        }

        public bool CanWrite
        {
            get { return innerStream.CanWrite; }
        }

        public long StreamLength
        {
            get { return innerStream.Length; }
        }

        #region ISpaceManager 成员

        /// <summary>
        /// 分配一定大小的空间块
        /// </summary>
        /// <param name="size"></param>
        /// <returns></returns>
        public ISpaceBlock Allocate(int size)
        {
            List<int> tags = this.GetTags(size);
            if (tags != null)
            {
                BitPage next = null;
                BitPage current = null;
                // The pages are linked in list order and need not be contiguous. Tags [3, 7] give
                // page 12288 (Last -1, Next 28672) and page 28672 (Last 12288, Next -1).
                foreach (int tag in tags)
                {
                    bits[tag] = true; //dirty bit 
                    BitPage cur = new BitPage((long)tag * PageCapacity, innerStream);
                    cur.IsUsed = true;
                    cur.Size = 0;
                    if (next == null)
                    {
                        cur.Last = -1;
                        current = cur;
                    }
                    else
                    {
                        next.Next = cur.Position;
                        cur.Last = next.Position;
                    }
                    next = cur;
                }
                next.Next = -1;
                // The block wraps the first page of the chain.
                return new BitTagBlock(current);
            }
            else //must init table again
            {
                // Extending doubles the bitmap, so the recursive call searches more pages. It
                // repeats until enough free bits exist.
                ExtendInnerStream ();
                return Allocate(size);
            }
        }

        /// <summary>
        /// 获取指定位置处存在的空间块
        /// </summary>
        /// <param name="position"></param>
        /// <returns></returns>
        public ISpaceBlock GetBlock(long position)
        {
            BitPage page = new BitPage(position, innerStream);
            ISpaceBlock block = new BitTagBlock(page);
            return block;
        }

        /// <summary>
        /// 释放块
        /// </summary>
        /// <param name="block"></param>
        public void Release(ISpaceBlock block)
        {
            Release(block.Position);
        }

        public void Release(long position)
        {
            BitPage page;
            while (true)
            {
                page = new BitPage(position, innerStream);
                // The page index is recovered from the position, so the position must be a
                // multiple of PageCapacity.
                int index = (int)(position / PageCapacity);
                bits[index] = false;
                // Next is read before the page is released so the chain can still be followed.
                position = page.Next;
                page.Release();
                if (position < 0)
                {
                    break;
                }
            }
        }

        public void Flush()
        {
            OnFlush();

            innerStream.Flush();
        }

        public void Clear()
        {
            // Only the in-memory bitmap is cleared; page 0 changes on the next Flush.
            bits.SetAll(false);
        }


        #endregion

        /// <summary>
        /// 关闭，不进行优化
        /// </summary>
        public void Close()
        {
            Flush();
            innerStream.Close();
        }

       public ISpaceManager Clone()
        {
            // Flushing first writes the current bitmap into page 0, so the copy loads the same
            // allocation state.
            Flush();
            MemoryStream stream = new MemoryStream();

            StreamHelper.CloneStream(innerStream, stream);
            ISpaceManager newManager= new BitTag(stream);
            return newManager;
        }
       public   ISpaceManager Clone(string filename)
       {
           Flush();
           // FileMode.Create overwrites any existing file.
           FileStream stream = new FileStream(filename, FileMode.Create, FileAccess.ReadWrite, FileShare.None);

           StreamHelper.CloneStream(innerStream, stream);

           ISpaceManager newManager = new BitTag(stream);
           return newManager;
       }

        public ISpaceManager Clone(Stream newStream)
        {
            Flush();

            StreamHelper.CloneStream (innerStream, newStream);
            ISpaceManager newManager= new BitTag(newStream);
            return newManager;
        }

        #region IEnumerable<ISpaceBlock> 成员

        public IEnumerator<ISpaceBlock> GetEnumerator()
        {
            return new SpaceBlockEnumerator(this);
        }

        #endregion



        #region IEnumerable 成员

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return new SpaceBlockEnumerator (this);
        }

        #endregion

        private void InitInnerStream()
        {
            innerStream.Seek(0, SeekOrigin.Begin);
            BitPage.Create(BitArrayCapacity, innerStream);
            // Starts with 10000 pages, all free.
            bits = new BitArray(InitPageCount);

        }

        /// <summary>
        /// 从指定的流文件中加载信息
        /// </summary>
        private void InitFromInnerStream()
        {
            BitPage page = new BitPage(0, innerStream);
            byte[] data = page.GetData();
            bits = ObjectConverter.BufferToBitArray(data);
        }

        private void OnFlush()
        {
            BitPage page = new BitPage(0, innerStream);
            byte[] data = ObjectConverter.BitArrayToBuffer(bits);
            // Serializes the bitmap into page 0's data.
            page.SetData(data);
        }

        /// <summary>
        /// 查找可用的块号
        /// </summary>
        /// <param name="size">需要的空间大小</param>
        /// <returns></returns>
        List<int> GetTags(int size)
        {
            int chunkSize = 4071;
            // Computes how many pages are needed. For size 5000, 5017 / 4071 is 1 with remainder
            // 946, so 2 pages.
            int count = (size+17) / chunkSize;
            if ((size +17)% chunkSize > 0)
                count += 1;

            List<int> list = new List<int>();
            // Next-fit search from pos to the end, then wraps from 0 up to the old start. On
            // success pos stays at the last index taken, which is now marked and skipped next
            // time.
            int start = pos;
            //try used tag
            for (; pos < bits.Count; pos++)
            {
                if (!bits[pos])
                {
                    list.Add(pos);
                    if (list.Count == count)
                    {
                        return list;
                    }
                }
            }
            for (pos = 0; pos < start; pos++)
            {
                if (!bits[pos])
                {
                    list.Add(pos);
                    if (list.Count == count)
                    {
                        return list;
                    }
                }
            }
            // Null means fewer than count free pages exist. No bits have been marked at this
            // point.
            return null;
        }
        /// <summary>
        /// 扩展流的长度
        /// </summary>
        void ExtendInnerStream()
        {
            // The old bitmap is flushed first. The larger copy keeps every existing bit, and the
            // added half starts free.
            Flush();

            BitArray newBits = new BitArray(bits.Count * 2, false);
            for (int i = 0; i < bits.Count; i++)
            {
                newBits[i] = bits[i];
            }
            bits = newBits;
        }
    }
}
