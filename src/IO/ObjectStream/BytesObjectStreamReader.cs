/*
 * Reads serialized objects back out of a byte buffer laid out as a 4-byte record count, a 4-byte
 * byte total, then records that each hold a 4-byte length followed by that many bytes for the
 * formatter. Reading runs forward from offset 8 until it meets a zero length or the end of the
 * buffer.
 */
using System;
using System.Runtime.Serialization;
using System.Collections;

namespace Zendarel.IO.ObjectStream
{
    internal class BytesObjectStreamReader : IObjectStreamReader, IDisposable
    {
        #region 成员变量
        private byte[] _buffer = null;
        private int _capacity;
        private int _bufferLen;
        private int _position;
        private IFormatter _formatter;
        #endregion

        #region 构造方法
        public BytesObjectStreamReader(byte[] buffer, IFormatter formatter)
        {
            this._buffer = buffer;
            this._capacity = BitConverter.ToInt32(this._buffer, 0);
            this._bufferLen = BitConverter.ToInt32(this._buffer, 4);
            this._position = 8;
            this._formatter = formatter;
        }
        #endregion

        #region 属性
        public byte[] Buffer
        {
            get { return this._buffer; }
        }
        /// <summary>
        /// Returns the record count from the header, not a byte length; after Close it is -1.
        /// </summary>
        public int Length
        {
            get
            {
                return this._capacity;
            }
        }
        #endregion

        #region IObjectStreamReader 成员
        /// <summary>
        /// Needs more than four bytes left past the current offset and a positive length there, so
        /// a zeroed tail ends the stream.
        /// </summary>
        public bool Peek()
        {
            if (this._position + 4 < this._buffer.Length)
            {
                int len = BitConverter.ToInt32(this._buffer, this._position);
                return len > 0;
            }
            return false;
        }
        public object Read()
        {
            // Does not check Peek first; with a 10-byte record at offset 8, the bytes at offsets
            // 12 through 21 are copied and the offset moves to 22.
            int readLen = BitConverter.ToInt32(this._buffer, this._position);
            this._position += 4;
            byte[] _bytes = new byte[readLen];
            Array.Copy(this._buffer, this._position, _bytes, 0, _bytes.Length);
            this._position += readLen;
            return Helpers.ObjectConverter.BytesToObject(_bytes, this._formatter);
        }
        public object[] ReadToEnd()
        {
            ArrayList list = new ArrayList();
            while (this.Peek())
            {
                list.Add(this.Read());
            }
            return list.ToArray();
        }
        public void Close()
        {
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
