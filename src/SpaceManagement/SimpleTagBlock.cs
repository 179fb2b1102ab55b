/*
 * Stores one data block at a fixed offset of a shared stream: a header of HeadSize bytes followed
 * by payload room. One constructor attaches to an existing block, and the other appends a new
 * block at the stream's end and writes its header. Reads and writes address payload bytes relative
 * to the end of the header. Each access seeks relative to the current position to reach an
 * absolute offset, inside a lock on the stream, so other code locking the same stream cannot move
 * the position between seek and access.
 */
namespace Zendarel.SpaceManagement
{
    using System;
    using System.IO;
    using Zendarel.Helpers;
    /// <summary>
    /// 简单兼容BoundTag使用的存储单元, size不能大于Int32.MaxValue
    /// </summary>
    class SimpleTagBlock : ISpaceBlock
    {
        private long position;
        private Stream innerStream;
        public SimpleTagBlock(Stream stream, long position)
        {
            this.innerStream = stream;
            this.position = position;
        }
        /// <summary>
        /// Appends HeadSize + size bytes and writes the header. Byte 0 is set to 1, the total
        /// length goes as an eight-byte value at offset 1, a four-byte zero at offset 9, and a
        /// CRC32 at offset 13.
        /// </summary>
        public SimpleTagBlock(Stream stream, int size)
        {
            long len;
            lock (stream)
            {
                stream.Seek(0, SeekOrigin.End);
                this.position = stream.Position;
                this.innerStream = stream;
                len = (SimpleTagBlockHead.HeadSize + size);
                innerStream.SetLength(innerStream.Length +len);
                var blockdata = new byte[SimpleTagBlockHead.HeadSize];
                blockdata[0] = 1;
                BitConverter.GetBytes(len).CopyTo(blockdata, 1);
                BitConverter.GetBytes(0).CopyTo(blockdata, 9);
                // The checksum input is the eight-byte block position followed by the header, and
                // only its first HeadSize bytes are hashed; including the position ties the
                // checksum to where the block sits.
                var msg = new byte[blockdata.Length + 8];
                BitConverter.GetBytes(this.position).CopyTo(msg, 0);
                blockdata.CopyTo(msg, 8);
                var crc = CrcHelper.Crc32Bytes(msg, 0, SimpleTagBlockHead.HeadSize);
                crc.CopyTo(blockdata, 13);
                innerStream.Seek(this.position - innerStream.Position, SeekOrigin.Current);
                innerStream.Write(blockdata, 0, blockdata.Length);
            }
        }
        /// <summary>
        /// Builds a new head object for this position on every access; the block keeps no header
        /// state of its own.
        /// </summary>
        public ISpaceBlockHead Header
        {
            get
            {
                return new SimpleTagBlockHead(this.innerStream, this.position);
            }
        }
        public long Position
        {
            get
            {
                return this.position;
            }
        }
        public byte[] GetData()
        {
            var data = new byte[this.Header.Size];
            lock (this.innerStream)
            {
                this.innerStream.Seek(this.position + SimpleTagBlockHead.HeadSize - this.innerStream.Position, SeekOrigin.Current);
                this.innerStream.Read(data, 0, data.Length);
            }
            return data;
        }
        /// <summary>
        /// Returns the stored bytes from index up to Size, and index equal to Size gives an empty
        /// array. With Size 10 and index 4, six bytes are read starting HeadSize + 4 past the block
        /// start.
        /// </summary>
        public byte[] GetData(int index)
        {
            int len = this.Header.Size;
            if (index > len)
                throw new ArgumentOutOfRangeException("index不能大于数据长度");
            var data = new byte[len - index];
            lock (this.innerStream)
            {
                this.innerStream.Seek(this.position + SimpleTagBlockHead.HeadSize + index - this.innerStream.Position, SeekOrigin.Current);
                this.innerStream.Read(data, 0, data.Length);
            }
            return data;
        }
        /// <summary>
        /// A range running past Size is cut short: with Size 10, index 6 and length 8, only four
        /// bytes are returned.
        /// </summary>
        public byte[] GetData(int index, int length)
        {
            if (index + length > this.Header.Size)
            {
                length = this.Header.Size - index;
            }
            var data = new byte[length];
            lock (this.innerStream)
            {
                this.innerStream.Seek(this.position + SimpleTagBlockHead.HeadSize + index - this.innerStream.Position, SeekOrigin.Current);
                this.innerStream.Read(data, 0, data.Length);
            }
            return data;
        }
        /// <summary>
        /// The length is checked against Capacity, but Size is set to the new length, so writing
        /// fewer bytes shortens the stored data.
        /// </summary>
        public void SetData(byte[] data)
        {
            if (data.Length > this.Header.Capacity)
                throw new ArgumentOutOfRangeException("data的长度大于块容量");
            lock (this.innerStream)
            {
                this.innerStream.Seek(this.position + SimpleTagBlockHead.HeadSize - this.innerStream.Position, SeekOrigin.Current);
                this.innerStream.Write(data, 0, data.Length);
            }
            (this.Header as SimpleTagBlockHead).Size = data.Length;
        }
        /// <summary>
        /// Size only grows here: with Size 10, writing 5 bytes at index 8 makes it 13, while a
        /// write inside the existing range leaves it unchanged.
        /// </summary>
        public void SetData(byte[] data, int index)
        {
            if ((data.Length + index) > this.Header.Capacity)
                throw new ArgumentOutOfRangeException("从索引index开始写data的结束索引超出容量");
            if (this.Header.Size < (index + data.Length))
            {
                (this.Header as SimpleTagBlockHead).Size = (index + data.Length);
            }
            lock (this.innerStream)
            {
                this.innerStream.Seek(this.position + SimpleTagBlockHead.HeadSize + index - this.innerStream.Position, SeekOrigin.Current);
                this.innerStream.Write(data, 0, data.Length);
            }
        }
        /// <summary>
        /// Writes length bytes taken from data starting at sourceIndex, with the same Capacity
        /// check and Size growth as the two-argument overload.
        /// </summary>
        public void SetData(byte[] data, int sourceIndex, int index, int length)
        {
            if ((index + length) > this.Header.Capacity)
                throw new ArgumentOutOfRangeException("从索引index开始写data的结束索引超出容量");
            if ((index + length) > this.Header.Size)
            {
                (this.Header as SimpleTagBlockHead).Size = (index + length);
            }
            lock (this.innerStream)
            {
                this.innerStream.Seek(this.position + SimpleTagBlockHead.HeadSize + index - this.innerStream.Position, SeekOrigin.Current);
                this.innerStream.Write(data, sourceIndex, length);
            }
        }
        /// <summary>
        /// Only the stream is flushed; the block itself holds no buffered data.
        /// </summary>
        public void Flush()
        {
            this.innerStream.Flush();
        }
    }
}
