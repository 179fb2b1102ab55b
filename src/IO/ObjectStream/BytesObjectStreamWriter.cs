/*
 * Appends serialized objects to a byte buffer in the same layout the reader expects: an 8-byte
 * header with record count and byte total, then length-prefixed records. Counts are kept in fields
 * while writing and reach the header only through Flush, which Close calls once; after Close the
 * fields are -1 and later Close calls do nothing.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.Serialization;

namespace Zendarel.IO.ObjectStream
{
    internal class BytesObjectStreamWriter : IObjectStreamWriter, IDisposable
    {
        #region 成员变量
        private byte[] _buffer = null;
        private int _capacity;
        private int _bufferLen;
        private int _position;
        private IFormatter _formatter;
        #endregion

        #region 构造方法
        public BytesObjectStreamWriter(byte[] buffer, IFormatter formatter)
        {
            this._buffer = buffer;
            this._formatter = formatter;
            this._capacity = BitConverter.ToInt32(this._buffer, 0);
            this._bufferLen = BitConverter.ToInt32(this._buffer, 4);
            // Starts after the existing records, so new writes append to what the header already
            // describes.
            this._position = this._bufferLen + 8;
        }
        #endregion

        #region 属性
        public byte[] Buffer
        {
            get { return this._buffer; }
        }
        public int Length
        {
            get
            {
                return this._capacity;
            }
        }
        #endregion

        #region IObjectStreamWriter 成员
        /// <summary>
        /// 清空内存流中的内容
        /// </summary>
        public void Clear()
        {
            // The old records are zeroed, as the reader stops at a zero length prefix; the header
            // keeps its old values until Flush.
            Array.Clear(this._buffer, 8, this._buffer.Length - 8);
            this._capacity = this._bufferLen = 0;
            this._position = 8;
        }
        /// <summary>
        /// 将指定的对象写入到内存块中
        /// </summary>
        /// <param name="value">指定的对象</param>
        /// <returns>
        /// 写成功时返回写入的字节数；
        /// 容量不足时返回超出的字节数的负值
        /// </returns>
        public int Write(object value)
        {
            byte[] _bytes = Helpers.ObjectConverter.ObjectToBytes(value, this._formatter);
            // The extra 4 covers the length prefix written before the record bytes.
            if (this._position + _bytes.Length + 4 > this._buffer.Length)
            {
                // Nothing is written here; position 90, 20 bytes and a 100-byte buffer return -22.
                return -((this._position + _bytes.Length + 4) - this._buffer.Length + 8);
            }
            // Prefix and bytes are written in place, but the header still shows the old count
            // until Flush.
            BitConverter.GetBytes(_bytes.Length).CopyTo(this._buffer, this._position);
            this._position += 4;
            _bytes.CopyTo(this._buffer, this._position);
            this._position += _bytes.Length;
            this._capacity++;
            this._bufferLen += 4 + _bytes.Length;
            return _bytes.Length;
        }
        /// <summary>
        /// Copies the in-memory count and byte total into offsets 0 and 4; without this a reader of
        /// the same buffer sees the earlier header.
        /// </summary>
        public void Flush()
        {
            BitConverter.GetBytes(this._capacity).CopyTo(this._buffer, 0);
            BitConverter.GetBytes(this._bufferLen).CopyTo(this._buffer, 4);
        }
        public void Close()
        {
            // Position -1 marks a closed writer, which keeps a second Close or a later Dispose
            // from flushing -1 values into the header.
            if (this._position == -1)
                return;
            this.Flush();
            this._position = this._capacity = this._bufferLen = -1;
            this._formatter = null;
        }
        #endregion

        #region IDisposable 成员
        public void Dispose()
        {
            this.Close();
            this._buffer = null;
        }
        #endregion
    }
}
