/*
 * Treats an ordered list of bit pages as one contiguous byte space. Reads join the pages' data in
 * list order, and writes split a byte range across pages by subtracting each page's size from a
 * running offset. The block header supplies the total size used for read buffers and the capacity
 * checked before writes. The shorter SetData overloads all pass through to the four-argument form,
 * which streams the source bytes page by page.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Zendarel.SpaceManagement
{
    internal class BitTagBlock:ISpaceBlock
    {
        private BitTagBlockHead bitTagBlockHead;
        private List<BitPage> bitPages;

        public BitTagBlock(BitPage firstPage)
        {
            
        }

        public ISpaceBlockHead Header
        {
            get
            {
                return bitTagBlockHead;
            }
        }

        public Int64 Position
        {
            get
            {
                // The block's position is the first page's position, so the page list must not be
                // empty.
                Int64 position = bitPages[0].Position;
                return position;
            }
        }

        public byte[] GetData()
        {
            // Pages are copied back to back, each moving the write offset on by its Size, so the
            // header Size should equal the sum of the page sizes.
            byte[] buffer = new byte[Header.Size];
            Int32 offset = 0;
            foreach (BitPage page in bitPages)
            {
                page.GetData().CopyTo(buffer, offset);
                offset += page.Size;
            }
            return buffer;
        }

        public byte[] GetData(Int32 index)
        {
            byte[] buffer = new byte[Header.Size - index];
            Int32 offset = 0;
            foreach (BitPage page in bitPages)
            {
                // Whole pages before the block offset are skipped by subtracting their Size. For
                // page sizes 10 and 10 with index 15, index drops to 5 on the first page, and the
                // second page's bytes from 5 onward fill the buffer.
                if (index > page.Size)
                {
                    index = index - page.Size;
                    continue;
                }
                else
                {
                    page.GetData(index).CopyTo(buffer, offset);
                    offset += (page.Size - index);
                    index = 0;
                }
            }
            return buffer;
        }

        public byte[] GetData(Int32 index, Int32 length)
        {
            byte[] buffer = new byte[length];
            Int32 offset = 0;
            foreach (BitPage page in bitPages)
            {
                if (index > page.Size)
                {
                    index = index - page.Size;
                    continue;
                }
                else
                {
                    // The rest of a page is copied only if it fits in length; otherwise just
                    // length minus offset bytes are taken, to fill the buffer exactly.
                    if (offset + page.Size - index <= length)
                    {
                        page.GetData(index).CopyTo(buffer, offset);
                        offset += (page.Size - index);
                        index = 0;
                    }
                    else
                    {
                        page.GetData(index, length - offset).CopyTo(buffer, offset);
                        offset = length;
                    }
                }
            }
            return buffer;
        }

        public void SetData(byte[] data)
        {
            SetData(data, 0);
        }

        public void SetData(byte[] data, Int32 index)
        {
            // Writes the whole array, reading it from its start.
            SetData(data, 0, index, data.Length); 
        }

        /// <summary>
        /// 填充数据
        /// </summary>
        /// <param name="data">源数据</param>
        /// <param name="sourceIndex">数据位置</param>
        /// <param name="index">位置</param>
        /// <param name="length">长度</param>
        public void SetData(byte[] data,Int32 sourceIndex,Int32 index,Int32 length)
        {
            
            // The range must fit between index and the header capacity; otherwise the call throws
            // before anything is written.
            if (length > (Header.Capacity - index))
            {
                throw new Exceptions.ZendarelSpaceManagerException();
            }

            MemoryStream source = new MemoryStream(data);
            try
            {
                source.Seek(sourceIndex, SeekOrigin.Begin);
                byte[] buffer = null;
                Int32 pageCapacity = 0;
                Int32 readLength = 0;
                foreach (BitPage hp in bitPages)
                {
                    if (index > 0)
                    {
                        // Pages lying entirely before index are skipped by subtracting their
                        // Capacity. The page that holds index gets data written at that offset,
                        // and later pages are filled from their start. For capacities 8 and 8,
                        // index 10 and length 5, index drops to 2, then the second page gets 5
                        // bytes at offset 2.
                        if (index - hp.Capacity < 0)
                        {
                            pageCapacity = hp.Capacity - index;
                            readLength = pageCapacity <= length ? pageCapacity : length;
                            length -= readLength;
                            buffer = new byte[readLength];
                            source.Read(buffer, 0, buffer.Length);
                            hp.SetData(buffer, index);
                            index = 0;
                        }
                        else
                        {
                            index -= hp.Capacity;
                        }
                    }
                    else
                    {
                        pageCapacity = hp.Capacity;
                        readLength = pageCapacity <= length ? pageCapacity : length;
                        length -= readLength;
                        buffer = new byte[readLength];
                        source.Read(buffer, 0, buffer.Length);
                        hp.SetData(buffer);
                    }
                    // Stops once length is used up, leaving later pages untouched.
                    if (length == 0)
                    {
                        break;
                    }
                }
            }
            finally
            { 
                if(source!=null)
                {
                    source.Dispose();
                }
            }
            
        }

        public void Flush()
        {
            
        }
    }
}
