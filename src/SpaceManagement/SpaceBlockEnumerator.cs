using System.Collections;
using System.Collections.Generic;

namespace Zendarel.SpaceManagement
{
    /// <summary>
    /// Visits the used blocks of a space manager, as they stand when the enumerator is made.
    /// </summary>
    internal sealed class SpaceBlockEnumerator : IEnumerator<ISpaceBlock>
    {
        private readonly List<ISpaceBlock> _blocks;
        private int _index = -1;

        public SpaceBlockEnumerator(BoundTag manager)
        {
            _blocks = new List<ISpaceBlock>(manager.UsedBlocks);
        }

        /// <summary>
        /// Blocks lie back to back from offset 0, each BlockSize long.
        /// </summary>
        public SpaceBlockEnumerator(SimpleTag manager)
        {
            _blocks = new List<ISpaceBlock>();
            for (long pos = 0; pos < manager.StreamLength; )
            {
                ISpaceBlock block = manager.GetBlock(pos);
                if (block.Header.Used)
                    _blocks.Add(block);
                pos += block.Header.BlockSize;
            }
        }

        /// <summary>
        /// A block starts at a used page with no page before it; the pages under the bitmap are
        /// skipped.
        /// </summary>
        public SpaceBlockEnumerator(BitTag manager)
        {
            _blocks = new List<ISpaceBlock>();
            for (long pos = (long)BitTag.BitmapPageCount * BitTag.PageCapacity; pos < manager.StreamLength; pos += BitTag.PageCapacity)
            {
                BitPage page = new BitPage(pos, manager.DataStream);
                if (page.IsUsed && page.Last == -1)
                    _blocks.Add(manager.GetBlock(pos));
            }
        }

        public ISpaceBlock Current
        {
            get { return _blocks[_index]; }
        }

        object IEnumerator.Current
        {
            get { return Current; }
        }

        public bool MoveNext()
        {
            return ++_index < _blocks.Count;
        }

        public void Reset()
        {
            _index = -1;
        }

        public void Dispose()
        {
        }
    }
}
