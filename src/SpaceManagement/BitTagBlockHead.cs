/*
 * Reports header values for a whole chain of pages by reading or summing the pages in the list it
 * shares with BitTagBlock. The values therefore follow the pages' current stream contents.
 */
using System;
using System.Collections.Generic;

namespace Zendarel.SpaceManagement
{
    internal class BitTagBlockHead : ISpaceBlockHead
    {
        private List<BitPage> _Pages = null;

        public BitTagBlockHead(List<BitPage> pages)
        {
            _Pages = pages;
        }

        public bool Used
        {
            get
            {
                // Reads only the first page's flag, while the setter writes the flag on every
                // page.
                return _Pages[0].IsUsed;
            }
            set
            {
                foreach (BitPage page in _Pages)
                {
                    page.IsUsed = value;
                }
            }
        }

        public long BlockSize
        {
            get 
            {
                long size = 0;
                foreach (BitPage page in _Pages)
	            {
                    // Counts each page's 25-byte header plus its data capacity. For example, two
                    // 100-byte pages give 250.
                    size += page.Capacity + BitPage.HeaderSize;
                }
                return size;
            }
        }

        public int Capacity
        {
            get 
            {
                int capacity = 0;
                foreach (BitPage page in _Pages)
                    capacity += page.Capacity;
                return capacity;
            }
        }

        public int Size
        {
            get 
            {
                int size = 0;
                foreach (BitPage page in _Pages)
                    size += page.Size;
                return size;
            }
        }

        public const int HeaderSize = 1 + 8 + 4 + 4;
    }
}
