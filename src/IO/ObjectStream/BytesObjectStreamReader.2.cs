/*
 * Reads records back from a byte array laid out by BytesObjectStreamWriter. The array holds an
 * 8-byte header with the record count and the total record bytes, then records that are each a
 * 4-byte length followed by a serialized object. Reading starts just after the header and walks
 * the records in order, turning each one back into an object through ObjectConverter with the
 * supplied formatter.
 */
using System;
using System.Collections;
using System.Runtime.Serialization;
using Zendarel.Helpers;

namespace Zendarel.IO.ObjectStream
{
    internal class BytesObjectStreamReader:IObjectStreamReader, IDisposable 
    {
        private byte[] _buffer;
        private int _count;
        private int _bytesLength;
        private int _pointer;
        private IFormatter _formatter;

        public BytesObjectStreamReader(byte[] buffer, IFormatter formatter)
        {
            _buffer = buffer;

            _count = BitConverter.ToInt32(_buffer, 0);
            _bytesLength = BitConverter.ToInt32(_buffer, 4);

            _pointer = 8;
            this._formatter = formatter;
        }

        public byte[] Buffer { get { return _buffer; } }

        public int Length
        {
            get { return _count; }
        }

        public bool Peek()
        {
            // Peek returns false when the pointer leaves no room for a length prefix plus data, or
            // when the next prefix is zero, as in zeroed space after the last record. ReadToEnd
            // stops on this rather than on the header count.
            if (_pointer + 4 >= _buffer.Length)
                return false;
            int length = BitConverter.ToInt32(_buffer, _pointer);
            return length > 0;
        }

        public object Read()
        {
            int length = BitConverter.ToInt32(_buffer, _pointer);
            _pointer += 4;
            byte[] buffer = new byte[length];
            Array.Copy(_buffer, _pointer, buffer, 0, buffer.Length);
            _pointer += length;
            object value = ObjectConverter.BytesToObject(buffer, _formatter);
            return value;
        }

        public object[] ReadToEnd()
        {
            ArrayList list = new ArrayList();
            while (Peek())
            {
                list.Add(Read());
            }
            return list.ToArray();
        }

        public void Close()
        {
            // Close keeps the buffer; Dispose also drops it.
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
