/*
 * Header for a block spread over a list of bit pages, with its state read from those pages. The
 * used flag is read from the first page but written to every page, and the block size adds a fixed
 * amount per page to each page's capacity.
 */
using System;
using System.Collections.Generic;

namespace Zendarel.SpaceManagement
{
    internal class BitTagBlockHead:ISpaceBlockHead
    {
        private List<BitPage> bitPages;
        public const Int32 HeaderSize = 17; 

        public BitTagBlockHead(List<BitPage> pages)
        {
            // The list is kept by reference, not copied.
            bitPages = pages;
        }

        public bool Used
        {
            get
            {
                return bitPages[0].IsUsed;
            }
            set
            {
                foreach (var page in bitPages)
                {
                    page.IsUsed = value;
                }
            }
        }

        public Int64 BlockSize
        {
            get
            {
                Int64 length = 0;
                foreach (BitPage page in bitPages)
                {
                    // For two pages of capacity 100 this gives 242.
                    length = length + page.Capacity + 21;
                }
                return length;
            }
        }

        public Int32 Capacity
        {
            get
            {
                byte[] buffer = null;
                return BitConverter.ToInt32(buffer, 0);
            }
        }

        public Int32 Size
        {
            get
            {
                byte[] buffer = null;
                return BitConverter.ToInt32(buffer, 0);
            }
        }
    }
}
