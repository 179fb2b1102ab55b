/*
 * Treats a chain of BitPages as one continuous block. The constructor walks the Next links from
 * the first page and loads every page, and the data methods map a block-wide offset onto the pages
 * in chain order. The page list is shared with the BitTagBlockHead, whose totals serve as the
 * block's Size and Capacity.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Zendarel.Exceptions;

namespace Zendarel.SpaceManagement
{
    class BitTagBlock : ISpaceBlock
    {
        private BitTagBlockHead _Head;
        private List<BitPage> _Pages;

        public BitTagBlock(BitPage firstPage)
        {
            _Pages = new List<BitPage> { firstPage };
            // Stops at the first page whose Next is negative, such as the -1 a newly created page
            // gets.
            while (_Pages[_Pages.Count - 1].Next >= 0)
                _Pages.Add(new BitPage(_Pages[_Pages.Count - 1].Next, firstPage.Stream));
            _Head = new BitTagBlockHead(_Pages);
        }

        #region ISpaceBlock 成员

        public ISpaceBlockHead Header
        {
            get { return _Head; }
        }

        /// <summary>
        /// 块在文件中位置的偏移量 
        /// </summary>
        public long Position
        {
            get { return _Pages[0].Position;  }
        }

        public byte[] GetData()
        {
            byte[] data = new byte[Header.Size];
            int offset=0;
            foreach (BitPage page in _Pages)
            {
                page.GetData().CopyTo(data, offset);
                // Each page contributes exactly its Size bytes, so the total matches Header.Size.
                offset += page.Size;
            }
            return data;
        }

        public byte[] GetData(int index)
        {
            byte[] data = new byte[Header.Size - index];
            int offset = 0;
            foreach (BitPage page in _Pages)
            {
                // Whole pages before the offset are skipped. For example, sizes 10 and 10 with
                // index 15 skip the first page, then copy 5 bytes starting at index 5 of the
                // second.
                if (index > page.Size)
                {
                    index -= page.Size;
                }
                else
                {
                    page.GetData(index).CopyTo(data, offset);
                    offset += page.Size - index;
                    index = 0;
                }
            }
            return data;
        }

        public byte[] GetData(int index, int length)
        {
            if (length > Header.Size - index)
                length = Header.Size - index;
            byte[] data = new byte[length];
            int offset = 0;
            foreach (BitPage page in _Pages)
            {
                if (index > page.Size)
                {
                    index -= page.Size;
                }
                else if (offset + page.Size - index > length)
                {
                    page.GetData(index, length - offset).CopyTo(data, offset);
                    offset = length;
                    index = 0;
                }
                else
                {
                    page.GetData(index).CopyTo(data, offset);
                    offset += page.Size-index;
                    index = 0;

                }
            }
            return data;
        }

        public void SetData(byte[] data)
        {
            SetData(data, 0);
        }

        public void SetData(byte[] data, int index)
        {
            SetData(data, 0, index, data.Length);
        }

        public void SetData(byte[] data, int sourceIndex, int index, int length)
        {
            // Only the block's total capacity is checked, so Size does not limit where writing may
            // start.
            if (length > Header.Capacity - index)
            {
                throw new ZendarelSpaceManagerException();
            }
            using (MemoryStream mStream = new MemoryStream(data))
            {
                mStream.Seek(sourceIndex, SeekOrigin.Begin);
                byte[] bts=null;

                int pageLen = 0;
                int len = 0;
                foreach (BitPage page in _Pages)
                {
                    if (index > 0)
                    {
                        // Writing uses Capacity, not Size, to skip pages. For example, capacities
                        // 16 and 16 with index 20 skip the first page and write at offset 4 of the
                        // second.
                        if (index-page.Capacity >= 0)
                        {
                            index = index - page.Capacity;                            
                        }
                        else
                        {
                            pageLen = page.Capacity - index;
                            len = pageLen <= length ? pageLen : length;
                            length = length - len;
                            bts = new byte[len];
                            mStream.Read(bts, 0, bts.Length);

                            // This page's Size becomes index plus the bytes written there.
                            page.SetData(bts, index);

                            index = 0;
                        }
                    }
                    else
                    {
                        pageLen = page.Capacity;
                        len = pageLen <= length ? pageLen : length;
                        // Once length reaches 0, later pages get an empty array, which sets their
                        // Size to 0.
                        length = length - len;
                        bts = new byte[len];
                        mStream.Read(bts, 0, bts.Length);

                        page.SetData(bts);
                    }
                }
            }
        }

        public void Flush()
        {
        }

        #endregion
    }
}
