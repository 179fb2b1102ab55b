/*
 * Manages fixed-capacity pages appended to a shared stream. Each page is a 25-byte header followed
 * by capacity bytes of data. Every header field is read or written in the stream at a fixed offset
 * from the page's Position, with a seek on each access, so a BitPage keeps only its position and
 * the stream and caches no values. The Last and Next positions link pages, with -1 for none, and
 * Release puts a page back in the unused state.
 */
using System;
using System.IO;
using Zendarel.Exceptions;

namespace Zendarel.SpaceManagement
{
    /*
     * 分页一个页面的结构为： isUsed[byte] last[long] next[long] capacity[int] size[int]
     * 当没有使用的时候，默认值为 0,-1,-1
     * 当处于被使用的状态，默认值为 1,|prepage|,|nextpage|
     * 当没有下一个和上一个页面的时候，将为他们填充 -1
    */
    /// <summary>
    /// File Size = page index . ( sizeof(BitPage) + capacity )
    /// </summary>
    class BitPage
    {
        /// <summary>
        /// Header offsets: isUsed byte at 0, Last long at 1, Next long at 9, Capacity int at 17 and
        /// Size int at 21, giving 1 + 8 + 8 + 4 + 4 = 25.
        /// </summary>
        public const int HeaderSize = 25;
        private Stream ins;

        public static BitPage Create(int capacity, Stream stream)
        {
            // The seek to the end, the position read and the write all run under a lock on the
            // stream object, so code that locks the same stream cannot append between them. The
            // zero-filled block leaves isUsed at 0, so a new page stays unused until it is set.
            lock (stream)
            {
                byte[] buffer = new byte[capacity + BitPage.HeaderSize];

                stream.Seek(0, SeekOrigin.End);
                long pos = stream.Position;
                stream.Write(buffer, 0, buffer.Length);

                BitPage page = new BitPage(pos, stream);

                page.Capacity = capacity;
                page.Last = page.Next = -1;
                page.Size = 0;

                return page;
            }
        }

        public long Position { get; private set; }

        private long HeaderEnd
        {
            get { return Position + HeaderSize; }
        }

        public int PageSize
        {
            get { return Capacity + HeaderSize; }
        }

        public bool IsUsed
        {
            set
            {
                // Seeking by the difference from the current position with SeekOrigin.Current
                // reaches the same absolute offset as SeekOrigin.Begin. Each header accessor uses
                // this pattern with its own offset.
                ins.Seek(Position - ins.Position, SeekOrigin.Current);
                ins.WriteByte(value ? (byte)1 : (byte)0);
            }
            get
            {
                ins.Seek(Position - ins.Position, SeekOrigin.Current);
                return ins.ReadByte() == 1;
            }
        }

        public long Last
        {
            set
            {
                byte[] buffer = BitConverter.GetBytes(value);
                ins.Seek(Position + 1 - ins.Position, SeekOrigin.Current);
                ins.Write(buffer, 0, 8);
            }
            get
            {
                byte[] buffer = new byte[8];
                ins.Seek(Position + 1 - ins.Position, SeekOrigin.Current);
                ins.Read(buffer, 0, 8);
                return BitConverter.ToInt64(buffer, 0);
            }
        }

        public long Next
        {
            set
            {
                byte[] buffer = BitConverter.GetBytes(value);
                ins.Seek(Position + 9 - ins.Position, SeekOrigin.Current);
                ins.Write(buffer, 0, 8);
            }
            get
            {
                byte[] buffer = new byte[8];
                ins.Seek(Position + 9 - ins.Position, SeekOrigin.Current);
                ins.Read(buffer, 0, 8);
                return BitConverter.ToInt64(buffer, 0);
            }
        }

        public int Capacity
        {
            set
            {
                byte[] buffer = BitConverter.GetBytes(value);
                ins.Seek(Position + 17 - ins.Position, SeekOrigin.Current);
                ins.Write(buffer, 0, 4);
            }
            get
            {
                byte[] buffer = new byte[4];
                ins.Seek(Position + 17 - ins.Position, SeekOrigin.Current);
                ins.Read(buffer, 0, 4);
                return BitConverter.ToInt32(buffer, 0);
            }
        }

        public int Size
        {
            set
            {
                byte[] buffer = BitConverter.GetBytes(value);
                ins.Seek(Position + 21 - ins.Position, SeekOrigin.Current);
                ins.Write(buffer, 0, 4);
            }
            get
            {
                byte[] buffer = new byte[4];
                ins.Seek(Position + 21 - ins.Position, SeekOrigin.Current);
                ins.Read(buffer, 0, 4);
                return BitConverter.ToInt32(buffer, 0);
            }
        }

        public Stream Stream
        {
            get { return ins; }
        }

        public BitPage(long position, Stream stream)
        {
            ins = null;

            this.Position = position;
            this.ins = stream;

            if (!CheckPage()) throw new ZendarelSpaceManagerException();
        }

        public void SetData(byte[] data)
        {
            SetData(data, 0);
        }

        public void SetData(byte[] data, int index)
        {
            // index is passed as the page offset, and 0 as the source offset.
            SetData(data, 0, index);
        }

        public void SetData(byte[] data, int sourceIndex, int index)
        {
            // It writes data.Length - sourceIndex bytes at page offset index, and Size becomes the
            // end of that range even if earlier data went further. Example: capacity 100, 30-byte
            // data, sourceIndex 10 and index 50 write 20 bytes to offsets 50..69 and set Size to
            // 70.
            if (data.Length - sourceIndex + index > Capacity)
            {
                throw new ZendarelSpaceManagerException();
            }

            Size = data.Length - sourceIndex + index;

            ins.Seek(HeaderEnd + index - ins.Position, SeekOrigin.Current);
            ins.Write(data, sourceIndex, data.Length - sourceIndex);
        }

        public byte[] GetData(int index, int length)
        {
            // The bound is Capacity, not Size, so bytes past Size that are still inside the page
            // can be read.
            if (index + length > Capacity)
            {
                throw new ZendarelSpaceManagerException();
            }

            byte[] buffer = new byte[length];
            ins.Seek(HeaderEnd + index - ins.Position, SeekOrigin.Current);
            ins.Read(buffer, 0, length);
            return buffer;
        }

        public byte[] GetData(int index)
        {
            // Reads from index up to Size; with Size 70, GetData(50) returns 20 bytes.
            return GetData(index, Size - index);
        }

        public byte[] GetData()
        {
            return GetData(0);
        }

        public void Release()
        {
            // The data bytes and Capacity stay as they are; only the flag, the links and Size are
            // reset.
            IsUsed = false;
            Last = -1;
            Next = -1;
            Size = 0;
        }

        private bool CheckPage()
        {
            return true;
        }
    }
}
