/*
 * Reads and writes a fixed 21-byte block header kept in a shared stream at a given position: a
 * used flag at offset 0, the block length at 1, the used data size at 9 and a checksum at 13. Each
 * accessor moves to its field and reads or writes while holding a lock on the stream. Writing the
 * flag or the size is followed by recomputing the checksum, which covers the block's position plus
 * header bytes 0 to 12, so an identical header found at another position does not validate. The
 * constructor checks that checksum and throws for a header that does not match.
 */
using System;
using System.IO;
using Zendarel.Helpers;

namespace Zendarel.SpaceManagement
{
    /// <summary>
    /// 简单数据索引的数据块头信息
    /// </summary>
    class SimpleTagBlockHead : ISpaceBlockHead
    {
        /// <summary>
        /// 头部长度
        /// </summary>
        internal const int HeadSize = 21;//1+8+4+8
        // 数据流
        private System.IO.Stream _datastream = null;
        // 数据块的开始位置
        private long _blockBeginPos = -1;
        /// <summary>
        /// 初始化新实例
        /// </summary>
        /// <param name="stream">数据流</param>
        /// <param name="pos">数据块的起始位置</param>
        public SimpleTagBlockHead(Stream stream,long pos)
        {
            // Both fields must be set before the check below, because Initialized reads the header
            // through them.
            _datastream = stream;
            _blockBeginPos = pos;
            if(!Initialized(pos))
            {
                throw new ArithmeticException("数据块未初始化");
            }
        }

        /// <summary>
        /// 计算并保存头数据块crc
        /// </summary>
        private void UpdateHeadCrc(long blockpos)
        {
            byte[] headbuffer = new byte[HeadSize];                
            lock (this._datastream)
            {
                // Seeking by the difference from the current position lands on the absolute block
                // start, whatever position earlier calls left on the shared stream.
                this._datastream.Seek(this._blockBeginPos - _datastream.Position, SeekOrigin.Current);
                this._datastream.Read(headbuffer, 0, headbuffer.Length);                
            }
            // The checksum input is 8 bytes of block position followed by the header, so the same
            // header bytes give a different checksum at a different position.
            byte[] buffer = new byte[headbuffer.Length + 8];
            BitConverter.GetBytes(blockpos).CopyTo(buffer, 0);
            headbuffer.CopyTo(buffer, 8);
            // The first 21 bytes of the buffer are the 8 position bytes plus header bytes 0 to 12,
            // which leaves out the checksum slot itself.
            byte[] crcbyte = buffer.Crc32Bytes(0, HeadSize);
            // The new checksum bytes overwrite the header from offset 13 on, and the whole header,
            // including the freshly written flag or size, is written back.
            crcbyte.CopyTo(headbuffer, HeadSize - 8);
            lock (this._datastream)
            {
                this._datastream.Seek(this._blockBeginPos - _datastream.Position, SeekOrigin.Current);
                this._datastream.Write(headbuffer, 0, headbuffer.Length);
            }
        }

        /// <summary>
        /// 验证头crc是否合法
        /// </summary>
        /// <returns></returns>
        private bool Initialized(long blockpos)
        {
            byte[] headbuffer = new byte[HeadSize];
            lock (this._datastream)
            {
                this._datastream.Seek(this._blockBeginPos - _datastream.Position, SeekOrigin.Current);
                this._datastream.Read(headbuffer, 0, headbuffer.Length);                
            }
            byte[] buffer = new byte[headbuffer.Length + 8];
            BitConverter.GetBytes(blockpos).CopyTo(buffer, 0);
            headbuffer.CopyTo(buffer, 8);
            // The input range matches UpdateHeadCrc's, so a header it wrote at this same position
            // compares equal.
            long curCrc = buffer.Crc32(0, HeadSize);
            // Buffer offset 21 is header offset 13, and the stored checksum is read back as an
            // 8-byte value.
            long crc = BitConverter.ToInt64(buffer, HeadSize);
            return curCrc == crc;
        }

        /// <summary>
        /// 获取指示数据块是否被使用的状态
        /// </summary>
        public bool Used
        {
            get
            {
                byte[] u = new byte[1];
                lock (this._datastream)
                {
                    this._datastream.Seek(this._blockBeginPos - _datastream.Position, SeekOrigin.Current);
                    this._datastream.Read(u, 0, u.Length);
                }
                // Only a stored 1 counts as used; 0 or any other byte reads as unused.
                return u[0] == 1 ? true : false;
            }
            set
            {
                lock (this._datastream)
                {
                    this._datastream.Seek(this._blockBeginPos - _datastream.Position, SeekOrigin.Current);
                    this._datastream.WriteByte(value ? (byte)1 : (byte)0);
                }

                // Without refreshing the checksum after the flag changes, a later construction at
                // this position would fail validation and throw.
                this.UpdateHeadCrc(this._blockBeginPos);
            }
        }
        
        /// <summary>
        /// 获取数据区的长度
        /// </summary>
        public long BlockSize
        {
            get
            {
                byte[] s = new byte[8];
                lock (this._datastream)
                {
                    // The block length is the 8 bytes that follow the 1-byte used flag.
                    this._datastream.Seek(this._blockBeginPos + 1 - _datastream.Position, SeekOrigin.Current);
                    this._datastream.Read(s, 0, s.Length);
                }
                return BitConverter.ToInt64(s, 0);
            }

        }

        /// <summary>
        /// 获取数据区的容量
        /// </summary>
        public int Capacity
        {
            get {
                // The block length includes the header, so a block of length 1045 has a capacity
                // of 1045 - 21 = 1024.
                int cap = (int)(this.BlockSize - HeadSize);
                return cap;
            }

        }
        /// <summary>
        /// 获取数据区已使用的大小
        /// </summary>
        public int Size
        {
            get
            {
                byte[] s = new byte[4];
                lock (this._datastream)
                {
                    // The used size starts at offset 9, after the 1-byte flag and the 8-byte block
                    // length, and takes 4 bytes.
                    this._datastream.Seek(this._blockBeginPos + 9 - _datastream.Position, SeekOrigin.Current);
                    this._datastream.Read(s, 0, s.Length);
                }
                return BitConverter.ToInt32(s, 0);
            }
            set
            {
                lock (this._datastream)
                {
                    this._datastream.Seek(this._blockBeginPos + 9 - _datastream.Position, SeekOrigin.Current);
                    this._datastream.Write(BitConverter.GetBytes(value), 0, 4);
                }

                // Size sits inside the checksummed range, so the checksum is recomputed after each
                // write here just as it is for Used.
                this.UpdateHeadCrc(this._blockBeginPos);
            }
        }
    }
}
