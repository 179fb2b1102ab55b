/*
 * Fixed-size page stored inside a shared stream, made of a 25-byte header followed by Capacity
 * data bytes. The object keeps only the page's starting offset, and every header property and data
 * call seeks the stream and reads or writes there directly. So values are never cached, and each
 * access moves the stream's position. Create appends a fresh zero-filled page at the stream's end,
 * and pages link to others through the Last and Next offsets, with -1 meaning none.
 */
using System;
using System.Text;
using System.IO;
using Zendarel.Exceptions;

namespace Zendarel.SpaceManagement
{
    class BitPage
    {
        /// <summary>
        /// Header layout: the used flag at byte 0, Last at 1–8, Next at 9–16, Capacity at 17–20 and
        /// Size at 21–24, 25 bytes in all.
        /// </summary>
        public const int HeaderSize = 1 + 8 + 8 + 4 + 4;

        public static BitPage Create(int capacity, Stream stream)
        {
            // Locking the stream keeps the end lookup and the append together against other
            // callers that lock the same stream.
            lock (stream)
            {
                byte[] bts = new byte[capacity + BitPage.HeaderSize];
                stream.Seek(0, SeekOrigin.End);
                long pos = stream.Position;
                // Writes zeros, so the new page's used flag reads as false until it is set.
                stream.Write(bts, 0, bts.Length);

                BitPage page = new BitPage(pos, stream);
                page.Capacity = capacity;
                page.Last = -1;
                page.Next = -1;
                page.Size = 0;

                return page;
            }
        }

        private long _Position;
        public long Position
        {
            get { return _Position; }
            private set { _Position = value; }
        }

        private long DataPosition
        {
            get { return Position+HeaderSize; }
        }

        public int PageSize
        {
            get { return Capacity + HeaderSize; }
        }


        public bool IsUsed
        {
            get
            {
                // Seeking by the difference from the current position lands at absolute offset
                // Position, and each accessor below uses the same pattern.
                _Stream.Seek(Position - _Stream.Position, SeekOrigin.Current);
                return _Stream.ReadByte()==1?true:false;
            }
            set
            {
                _Stream.Seek(Position - _Stream.Position, SeekOrigin.Current);
                _Stream.WriteByte(value?(byte)1:(byte)0);
            }
        }

        public long Last
        {
            get 
            {
                byte[] bts = new byte[8];
                _Stream.Seek(Position+1 - _Stream.Position, SeekOrigin.Current);
                _Stream.Read(bts, 0, bts.Length);
                // BitConverter uses the machine's byte order, so the stored header follows the
                // platform that wrote it.
                return BitConverter.ToInt64(bts, 0); 
            }
            set
            {
                byte[] bts = BitConverter.GetBytes(value);
                _Stream.Seek(Position + 1 - _Stream.Position, SeekOrigin.Current);
                _Stream.Write(bts, 0, bts.Length);
            }
        }

        public long Next
        {
            get 
            {
                byte[] bts = new byte[8];
                _Stream.Seek(Position + 9 - _Stream.Position, SeekOrigin.Current);
                _Stream.Read(bts, 0, bts.Length);
                return BitConverter.ToInt64(bts, 0); 
            }
            set
            {
                byte[] bts = BitConverter.GetBytes(value);
                _Stream.Seek(Position + 9 - _Stream.Position, SeekOrigin.Current);
                _Stream.Write(bts, 0, bts.Length);
            }
        }

        public int Capacity
        {
            get
            {
                byte[] bts = new byte[4];
                
                _Stream.Seek(Position + 17 - _Stream.Position, SeekOrigin.Current);
                _Stream.Read(bts, 0, bts.Length);
                return BitConverter.ToInt32(bts, 0);
            }
            set
            {
                byte[] bts = BitConverter.GetBytes(value);
                _Stream.Seek(Position + 17 - _Stream.Position, SeekOrigin.Current);
                _Stream.Write(bts, 0, bts.Length);

            }
        }

        public int Size
        {
            get
            {
                byte[] bts = new byte[4];

                _Stream.Seek(Position + 21 - _Stream.Position, SeekOrigin.Current);
                _Stream.Read(bts, 0, bts.Length);
                return BitConverter.ToInt32(bts, 0);
            }
            set
            {
                byte[] bts = BitConverter.GetBytes(value);
                _Stream.Seek(Position + 21 - _Stream.Position, SeekOrigin.Current);
                _Stream.Write(bts, 0, bts.Length);

            }
        }

        /// <summary>
        /// 页空间输入流
        /// </summary>
        public Stream Stream
        {
            get { return _Stream; }
        }

        private Stream _Stream;

        /// <summary>
        /// Only records where the page starts and which stream holds it; header values are read
        /// later, on demand.
        /// </summary>
        public BitPage(long position, Stream stream)
        {
            _Stream = null;            
            Position = position;
            _Stream = stream;
            if (!ReadPageHeader())
            {
                throw new ZendarelSpaceManagerException();
            }
        }

        public void SetData(byte[] data)
        {
            SetData(data, 0);
        }

        public void SetData(byte[] data, int index)
        {
            SetData(data, 0, index);
        }

        public void SetData(byte[] data, int sourceIndex, int index)
        {
            // The write must end within the page: sourceIndex bytes are skipped from data, and the
            // rest go at index.
            if (data.Length - sourceIndex + index > Capacity)
            {
                throw new ZendarelSpaceManagerException();
            }
            // Size becomes the end offset of this write, whatever it was before. For example, 10
            // source bytes written at index 5 give Size 15.
            Size = data.Length - sourceIndex + index;
            _Stream.Seek(DataPosition + index - _Stream.Position, SeekOrigin.Current);
            _Stream.Write(data, sourceIndex, data.Length - sourceIndex);
        }

        public byte[] GetData(int index, int length)
        {
            // Bounds are checked against Capacity, not Size, so bytes beyond Size can be read.
            if (index + length > Capacity)
            {
                throw new ZendarelSpaceManagerException();
            }
            byte[] data = new byte[length];

            _Stream.Seek(DataPosition + index - _Stream.Position, SeekOrigin.Current);
            _Stream.Read(data, 0, length);

            return data;
        }

        public byte[] GetData(int index)
        {
            // Reads from index up to Size. For example, Size 12 and index 4 return 8 bytes.
            return GetData(index, Size-index);
        }

        public byte[] GetData()
        {
            return GetData(0);
        }        
        
        /// <summary>
        /// Resets only the header; the data bytes stay in the stream.
        /// </summary>
        public void Release()
        {
            IsUsed = false;
            Last = -1;
            Next = -1;
            Size = 0;
        }

        private bool ReadPageHeader()
        {
            return true;
        }
    }
}
