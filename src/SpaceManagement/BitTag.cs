/*
 * Manages a stream as fixed 4 KB pages and tracks which pages are in use with one in-memory bit
 * per page, which is stored in a bitmap page at offset 0. The constructor either lays out that
 * bitmap page on an empty stream or reads it back from an existing one. Allocate picks enough free
 * bits, marks them used and links the matching pages into a chain through their Next and Last
 * positions. Release walks such a chain from its first page and clears the bits. The bitmap
 * reaches the stream only through Persist, so changes to it stay in memory until Flush, Close or a
 * Clone call runs.
 */
using System.IO;
using System.Collections;
using System.Runtime.Serialization.Formatters.Binary;
using Zendarel.Helpers;
using System.Collections.Generic;

namespace Zendarel.SpaceManagement
{
    internal class BitTag : ISpaceManager, IEnumerable<ISpaceBlock>, IEnumerable
    {

        public const int InitPageCount = 10000;           //初始磁盘块数
        public const int BitArrayCapacity = 2*1024*1024;  //位图占用空间
        public const int PageCapacity = 4 * 1024;         //磁盘块大小
        /// <summary>Pages the bitmap page at offset 0 covers: 513.</summary>
        public const int BitmapPageCount = (BitPage.HeaderSize + BitArrayCapacity + PageCapacity - 1) / PageCapacity;


        private Stream _dataStream;
        private BitArray _bitArray;
        private BinaryFormatter _formatter;
        /// <summary>
        /// Next bit index that GetBitOffset starts scanning from. It is left just past the last
        /// page handed out, so successive allocations move forward through the bitmap before
        /// wrapping back to index 0.
        /// </summary>
        private int _scancur;

        /// <summary>
        /// An empty stream is treated as new and gets a fresh bitmap page. Any other length is read
        /// as holding a bitmap page at offset 0 that Persist wrote.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] public BitTag(Stream stream)
        {
            _dataStream = stream;
            if (_dataStream.Length == 0)
            {
                Init();//初始化
            }
            else
            {
                Load();
            }
        }
        public bool CanRead { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] get { return _dataStream.CanRead; } }
        public bool CanSeek { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] get { return _dataStream.CanSeek; } }
        public bool CanWrite { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] get { return _dataStream.CanWrite; } }
        internal Stream DataStream { get { return _dataStream; } }
        public long StreamLength { [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] get { return _dataStream.Length; } }

        /// <summary>
        /// Finds free page indices, writes a fresh header to each page and links the pages in scan
        /// order. When not enough free bits exist, the bitmap is doubled and the call repeats, so
        /// it keeps growing until the request fits.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] public ISpaceBlock Allocate(int size)
        {
            List<int> offset = GetBitOffset(size);
            if (offset != null)
            {
                BitPage last = null;
                BitPage first = null;
                foreach (int index in offset)
                {
                    _bitArray[index] = true;

                    // Bit index i maps to byte offset i * 4096. The cast to long keeps large
                    // indices from overflowing int; for example, index 600000 gives 2457600000.
                    BitPage page = new BitPage((long)index * PageCapacity, _dataStream);
                    page.IsUsed = true;
                    page.Size = 0;
                    page.Capacity = PageCapacity - BitPage.HeaderSize;
                    page.Next = -1;

                    // The first page gets Last = -1 and becomes the block handle. Each later page
                    // is linked after the previous one, so the Next values run from first to last
                    // and end at -1.
                    if (last == null)
                    {
                        page.Last = -1;
                        first = page;
                    }
                    else
                    {
                        last.Next = page.Position;
                        page.Last = last.Position;
                    }

                    last = page;
                }

                return new BitTagBlock(first);
            }

            //扩大占用空间
            BigPage();

            return Allocate(size);
        }
        /// <summary>
        /// Wraps whatever page sits at position without consulting the bitmap, so position is
        /// expected to be the first page of a chain returned by Allocate.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] public ISpaceBlock GetBlock(long position)
        {
            BitPage page = new BitPage(position, _dataStream);
            return new BitTagBlock(page);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] public void Release(ISpaceBlock block)
        {
            this.Release(block.Position);
        }
        /// <summary>
        /// Follows the Next chain from position, clearing each page's bit and releasing the page,
        /// until a negative Next ends the chain. Next is read before page.Release is called.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] public void Release(long position)
        {
            BitPage page;
            do
            {
                page = new BitPage(position, _dataStream);
                // Converts the page position back to its bit index, e.g. 8192 / 4096 gives bit 2.
                int index = (int)(position / PageCapacity);
                _bitArray[index] = false;

                position = page.Next;
                page.Release();
            } while (position >= 0);
        }
        /// <summary>
        /// Writes the bitmap into page 0 before flushing the stream, so the data and the bitmap
        /// reach the stream together.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] public void Flush()
        {
            Persist();
            _dataStream.Flush();

        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] public void Clear()
        {
            // Only the in-memory bitmap is reset. Page contents stay in the stream, and the change
            // is written on the next Flush. The bitmap page's own pages stay used.
            _bitArray.SetAll(false);
            ReserveBitmapPages();
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] public void Close()
        {
            Flush();
            _dataStream.Close();
        }
        /// <summary>
        /// Flushes first so the copy carries the current bitmap. The new BitTag then sees a
        /// non-empty stream and loads that bitmap instead of initialising a new one.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] public ISpaceManager Clone()
        {
            Flush();
            MemoryStream ms = new MemoryStream();
            StreamHelper.CloneStream(_dataStream, ms);

            return new BitTag(ms);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] public ISpaceManager Clone(string filename)
        {
            Flush();

            FileStream fs = new FileStream(filename, FileMode.Create, FileAccess.ReadWrite, FileShare.None);
            StreamHelper.CloneStream(_dataStream, fs);

            return new BitTag(fs);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] public ISpaceManager Clone(Stream newStream)
        {
            Flush();
            StreamHelper.CloneStream(_dataStream, newStream);
            return new BitTag(newStream);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] public System.Collections.Generic.IEnumerator<ISpaceBlock> GetEnumerator()
        {
            return new SpaceBlockEnumerator(this);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] System.Collections.IEnumerator IEnumerable.GetEnumerator()
        {
            return new SpaceBlockEnumerator(this);
        }

        /// <summary>
        /// Lays out the bitmap page at the start of the stream, sized to hold BitArrayCapacity
        /// bytes. It then starts with InitPageCount bits and marks the pages that the bitmap page
        /// covers as used, so they are never allocated.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] void Init()
        {
            //创建位图存储空间
            _dataStream.Seek(0, SeekOrigin.Begin);
            BitPage.Create(BitArrayCapacity, _dataStream);

            _bitArray = new BitArray(InitPageCount);
            ReserveBitmapPages();
        }
        /// <summary>
        /// Marks bits 0 to BitmapPageCount - 1 as used. The bitmap page occupies those pages, so
        /// handing them out would overwrite it.
        /// </summary>
        void ReserveBitmapPages()
        {
            for (int i = 0; i < BitmapPageCount; i++)
                _bitArray[i] = true;
        }
        /// <summary>
        /// Rebuilds the bit array from the bytes stored in the bitmap page, so its length is
        /// whatever Persist last wrote.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] void Load()
        {
            BitPage page = new BitPage(0, _dataStream);
            byte[] data = page.GetData();
            _bitArray = ObjectConverter.BufferToBitArray(data);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] void Persist()
        {
            BitPage page = new BitPage(0, _dataStream);
            byte[] data = ObjectConverter.BitArrayToBuffer(_bitArray);
            page.SetData(data);
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private List<int> GetBitOffset(int size)
        {
            // The page count is the ceiling of (size + 17) divided by the per-page payload P. A
            // size of P - 17 fits in one page, while P - 16 needs two.
            int contentsize = PageCapacity - BitPage.HeaderSize;
            int n = size + 17;
            int c = n % contentsize;
            int d = n / contentsize;
            int count = c == 0 ? d : d + 1;

            List<int> r = new List<int>();
            // The scan runs from _scancur to the end, then wraps from 0 up to the old start. It
            // collects free indices that need not be adjacent, and results from the first loop are
            // kept when the second loop runs.
            int pos = _scancur;
            for (; _scancur < _bitArray.Count; _scancur++)
            {
                if (!_bitArray[_scancur])
                {
                    r.Add(_scancur);
                    if (r.Count == count)
                    {
                        return r;
                    }
                }
            }

            for (_scancur = 0; _scancur < pos; _scancur++)
            {
                if (!_bitArray[_scancur])
                {
                    r.Add(_scancur);
                    if (r.Count == count)
                    {
                        return r;
                    }
                }
            }

            // The two passes together cover every bit once, so null tells Allocate that fewer than
            // count bits are free. Bits found so far were not marked, so nothing needs undoing.
            return null;
        }
        /// <summary>
        /// Doubles the bit count, copying the existing bits and leaving the new half free. For
        /// example, 10000 bits become 20000, which makes pages up to index 19999 available.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] private void BigPage()
        {
            Flush();
            BitArray newbit = new BitArray(_bitArray.Count * 2, false);
            for (int i = 0; i < _bitArray.Count; i++)
            {
                newbit[i] = _bitArray[i];
            }

            _bitArray = newbit;
        }

    }
}
