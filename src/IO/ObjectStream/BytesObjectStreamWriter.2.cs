/*
 * Appends serialized objects to a byte array supplied by the caller, in the header-plus-records
 * layout that BytesObjectStreamReader reads. Writing continues after any records the header
 * already counts. The count and the byte total are kept in fields and reach the header only when
 * Flush or Close runs.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.Serialization;
using Zendarel.Helpers;

namespace Zendarel.IO.ObjectStream
{
    internal class BytesObjectStreamWriter:IObjectStreamWriter, IDisposable
    {
        private byte[] _buffer;
        private int _count;
        private int _bytesLength;
        private int _pointer;
        private IFormatter _formatter;

        // NOTE: int count     [4 bytes] 
        // NOTE: int bytesLength  [4 bytes]
        // NOTE: object1 [n1 bytes]
        // NOTE: object2 [n2 bytes]
        // NOTE: .....   [n bytes] ......

        public BytesObjectStreamWriter(byte[] buffer, IFormatter formatter)
        {
            _buffer = buffer;
            _formatter = formatter;

            _count = BitConverter.ToInt32(_buffer, 0);
            _bytesLength = BitConverter.ToInt32(_buffer, 4);

            // Starting past the header and the bytesLength bytes already stored puts new records
            // behind the existing ones.
            _pointer = _bytesLength + 8;
        }

        public byte[] Buffer
        {
            get { return _buffer; }
        }

        public int Length
        {
            get { return _count; }
        }

        public void Clear()
        {
            // Zeroing the record area makes readers stop at the first length prefix. The header
            // bytes keep their old values until Flush.
            Array.Clear(_buffer, 8, _buffer.Length - 8);
            _count = _bytesLength = 0;
            _pointer = 8;
        }

        public int Write(object value)
        {
            byte[] buffer = ObjectConverter.ObjectToBytes(value, _formatter);

            // When the record does not fit, nothing is written and the count stays the same. The
            // return value is then the negative of the shortfall plus 8.
            if (_pointer + buffer.Length + 4 > _buffer.Length)
            {
                return -((_pointer + buffer.Length + 12) - _buffer.Length);
            }

            BitConverter.GetBytes(buffer.Length).CopyTo(_buffer, _pointer);

            _pointer += 4;

            buffer.CopyTo(_buffer, _pointer);

            _pointer += buffer.Length;

            // Example: with a 100-byte buffer, pointer 8 and a 20-byte object, 8 + 20 + 4 = 32
            // fits. The prefix goes at 8 and the payload at 12, the pointer ends at 32,
            // bytesLength grows by 24, and 20 is returned.
            _count++;
            _bytesLength += buffer.Length + 4;

            return buffer.Length;
        }

        public void Flush()
        {
            BitConverter.GetBytes(_count).CopyTo(_buffer, 0);
            BitConverter.GetBytes(_bytesLength).CopyTo(_buffer, 4);
        }

        public void Close()
        {
            // A second Close, such as Dispose after Close, returns here, so Flush never writes the
            // -1 values into the header.
            if (_pointer == -1)
                return;
            Flush();

            _pointer = -1;
            _count = -1;
            _bytesLength = -1;
            _formatter = null;
        }

        public void Dispose()
        {
            Close();
            _buffer = null;
        }
    }
}
