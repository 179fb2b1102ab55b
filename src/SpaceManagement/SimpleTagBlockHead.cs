/*
 * Reads and writes a 21-byte block head at a fixed stream position. The head holds a use flag at
 * offset 0, the block size at 1, the stored size at 9 and a checksum at 13. Each accessor seeks to
 * its own offset and reads or writes only those bytes, under a lock on the shared stream. The
 * checksum covers the head's position followed by its first 13 bytes, which ties it to where the
 * head sits. The constructor verifies the checksum, and each setter rewrites it after changing its
 * field.
 */
using System;
using System.IO;
using Zendarel.Helpers;

namespace Zendarel.SpaceManagement
{
    /// <summary>
    /// 块头：使用标记(1字节)、块大小(8字节)、实际存储大小(4字节)、校验值(8字节)
    /// </summary>
    internal class SimpleTagBlockHead : ISpaceBlockHead
    {
        internal const int HeadSize = 21;

        private Stream _stream;
        private long _pos;

        /// <summary>
        /// constructor function
        /// </summary>
        /// <param name="stream">the stream holding the block</param>
        /// <param name="pos">position of the block head</param>
        public SimpleTagBlockHead(Stream stream, long pos)
        {
            _stream = stream;
            _pos = pos;
            // Verification reads the bytes already in the stream, so a head with a matching
            // checksum must already be written at this position before construction.
            if (!VerifyChecksum(pos))
            {
                throw new ArithmeticException("Invalid block head.");
            }
        }

        /// <summary>
        /// recompute and write the checksum of the head
        /// </summary>
        /// <param name="pos">position mixed into the checksum</param>
        private void WriteChecksum(long pos)
        {
            byte[] head = new byte[HeadSize];
            lock (_stream)
            {
                // Seeking by the difference from the current position lands on _pos wherever
                // earlier calls left the stream.
                _stream.Seek(_pos - _stream.Position, SeekOrigin.Current);
                _stream.Read(head, 0, head.Length);
            }

            // The 8 position bytes go before the head, so the first 21 bytes checksummed are the
            // position plus the flag, block size and stored size. The old checksum, at buffer
            // offset 21, falls outside that range.
            byte[] buffer = new byte[head.Length + 8];
            BitConverter.GetBytes(pos).CopyTo(buffer, 0);
            head.CopyTo(buffer, 8);
            byte[] crc = CrcHelper.Crc32Bytes(buffer, 0, HeadSize);
            // Only offset 13 onward changes, so the three fields read above are written back
            // unchanged with the new checksum.
            crc.CopyTo(head, 13);

            lock (_stream)
            {
                _stream.Seek(_pos - _stream.Position, SeekOrigin.Current);
                _stream.Write(head, 0, head.Length);
            }
        }

        /// <summary>
        /// check the checksum of the head
        /// </summary>
        /// <param name="pos">position mixed into the checksum</param>
        /// <returns>whether the checksum matches</returns>
        private bool VerifyChecksum(long pos)
        {
            byte[] head = new byte[HeadSize];
            lock (_stream)
            {
                _stream.Seek(_pos - _stream.Position, SeekOrigin.Current);
                _stream.Read(head, 0, head.Length);
            }

            byte[] buffer = new byte[head.Length + 8];
            BitConverter.GetBytes(pos).CopyTo(buffer, 0);
            head.CopyTo(buffer, 8);
            long computed = CrcHelper.Crc32(buffer, 0, HeadSize);
            // Buffer offset 21 is head offset 13, where WriteChecksum stores the value.
            long stored = BitConverter.ToInt64(buffer, HeadSize);
            return computed == stored;
        }

        /// <summary>
        /// whether the block is in use
        /// </summary>
        public bool Used
        {
            get
            {
                lock (_stream)
                {
                    byte[] data = new byte[1];
                    _stream.Seek(_pos - _stream.Position, SeekOrigin.Current);
                    _stream.Read(data, 0, data.Length);
                    // Any byte other than 1 reads as unused.
                    return data[0] == 1;
                }
            }
            set
            {
                lock (_stream)
                {
                    _stream.Seek(_pos - _stream.Position, SeekOrigin.Current);
                    _stream.WriteByte(value ? (byte)1 : (byte)0);
                }
                // The flag lies in the checksummed range, so the checksum must be recomputed after
                // every change or the next construction at this position would fail.
                WriteChecksum(_pos);
            }
        }

        /// <summary>
        /// total size of the block, head included
        /// </summary>
        public long BlockSize
        {
            get
            {
                lock (_stream)
                {
                    byte[] data = new byte[8];
                    _stream.Seek(_pos + 1L - _stream.Position, SeekOrigin.Current);
                    _stream.Read(data, 0, data.Length);
                    return BitConverter.ToInt64(data, 0);
                }
            }
        }

        /// <summary>
        /// 可用容量，可存储的大小
        /// </summary>
        public int Capacity
        {
            // Subtracts the head from the block size: a block size of 100 gives a capacity of 79.
            get { return (int)(BlockSize - HeadSize); }
        }

        /// <summary>
        /// 实际存储的大小
        /// </summary>
        public int Size
        {
            get
            {
                lock (_stream)
                {
                    byte[] data = new byte[4];
                    _stream.Seek(_pos + 9L - _stream.Position, SeekOrigin.Current);
                    _stream.Read(data, 0, data.Length);
                    return BitConverter.ToInt32(data, 0);
                }
            }
            set
            {
                lock (_stream)
                {
                    _stream.Seek(_pos + 9L - _stream.Position, SeekOrigin.Current);
                    _stream.Write(BitConverter.GetBytes(value), 0, 4);
                }
                // The stored size is checksummed too, so the checksum is rewritten after the new
                // value lands.
                WriteChecksum(_pos);
            }
        }
    }
}
