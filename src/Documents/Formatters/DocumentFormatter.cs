/*
 * Converts a Document to and from a flat binary layout: a 4-byte id, a 4-byte boost, then one
 * record per field made of an attribute byte, a length-prefixed UTF-8 name and a length-prefixed
 * value. Serialize and Deserialize must agree on this order. The attribute byte decides whether
 * the value bytes are compressed on write and decompressed on read. Binder, Context and
 * SurrogateSelector are stored and returned for IFormatter, but neither read nor write path
 * consults them.
 */
using System;
using System.Text;
using System.Runtime.Serialization;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace Zendarel.Documents.Formatters
{
    [Serializable()]
    public class DocumentFormatter : IFormatter
    {

        private SerializationBinder m_Binder;
        private StreamingContext m_Wsc;
        /// <summary>
        /// Excluded when the formatter itself is serialized, so a restored formatter has no
        /// selector.
        /// </summary>
        [NonSerialized()]
        private SurrogateSelector m_SurrogateSelector;

        public DocumentFormatter() { }

        /// <summary>
        /// Loops because Stream.Read may return fewer bytes than asked; at end of stream it stops
        /// early and leaves the rest of the buffer unchanged instead of throwing.
        /// </summary>
        private static void ReadFully(Stream stream, byte[] buffer, int count)
        {
            int _Offset = 0;
            while (_Offset < count)
            {
                int _Read = stream.Read(buffer, _Offset, count - _Offset);
                if (_Read <= 0)
                    break;
                _Offset += _Read;
            }
        }


        #region IFormatter 成员

        public SerializationBinder Binder
        {
            get
            {
                return m_Binder;
            }
            set
            {
                m_Binder = value;
            }
        }

        public StreamingContext Context
        {
            get
            {
                return m_Wsc;
            }
            set
            {
                m_Wsc = value;
            }
        }

        public object Deserialize(Stream serializationStream)
        {
            Stream _Stream = serializationStream;
            Document _Document = new Document();



            // This 4-byte buffer is reused for both header values and for every length prefix
            // below.
            byte[] _Size = new byte[4];
            _Stream.Read(_Size, 0, 4);
            _Document.m_DocId = BitConverter.ToInt32(_Size, 0);

            _Stream.Read(_Size, 0, 4);
            _Document.Boost = BitConverter.ToSingle(_Size, 0);


            int _ByteValue = -1;
            // Each record begins with the attribute byte, so end of stream here ends the loop; a
            // stream holding only the 8-byte header gives a document with no fields.
            while ((_ByteValue = _Stream.ReadByte()) != -1)
            {

                byte _Info = (byte)_ByteValue;

                //Name
                ReadFully(_Stream, _Size, 4);
                int _Length = BitConverter.ToInt32(_Size, 0);

                byte[] _Buffer = new byte[_Length];
                ReadFully(_Stream, _Buffer, _Buffer.Length);
                string _Name = Encoding.UTF8.GetString(_Buffer);


                //Value

                ReadFully(_Stream, _Size, 4);
                _Length = BitConverter.ToInt32(_Size, 0);
                object _Value = null;

                // A zero length, as written for UnStore fields, leaves the value null and skips
                // decompression.
                if (_Length > 0)
                {
                    byte[] _Data = new byte[_Length];
                    ReadFully(_Stream, _Data, _Data.Length);

                    // Decompression must come before converting bytes to an object, reversing the
                    // write order in Serialize.
                    if ((_Info & ((byte)FieldAttributes.Compress)) == ((byte)FieldAttributes.Compress))
                    {
                        _Data = Zendarel.Helpers.CompressionHelper.Decompress(_Data);
                    }

                    _Value = Zendarel.Helpers.ObjectConverter.BytesToObject(_Data);
                    
                }



                // The attribute byte is cast back unchanged, so flags such as UnStore survive the
                // round trip.
                _Document.Fields.Add(new Field(
                    _Name,
                    _Value,
                    (FieldAttributes)_Info));
            }

            return _Document;

        }

        public void Serialize(Stream serializationStream, object graph)
        {

            Stream _Stream = serializationStream;
            Document _Document = graph as Document;

            _Stream.Write(BitConverter.GetBytes(_Document.Id), 0, 4);

            _Stream.Write(BitConverter.GetBytes(_Document.Boost), 0, 4);



            foreach (var _Field in _Document.Fields)
            {

                byte[] _Data;

                // The cast keeps only the low 8 bits, so every attribute flag must fit in one byte
                // to be read back.
                _Stream.WriteByte((byte)_Field.Attribute);

                //Name
                _Data = Encoding.UTF8.GetBytes(_Field.Name);

                // The prefix counts bytes, not characters: a name of one 3-byte UTF-8 character
                // writes length 3.
                _Stream.Write(BitConverter.GetBytes(_Data.Length), 0, 4);
                _Stream.Write(_Data, 0, _Data.Length);


                //Value

                if ((_Field.Attribute & FieldAttributes.UnStore) == FieldAttributes.UnStore)
                {
                    // A zero length with no payload; Deserialize turns this into a null value.
                    _Stream.Write(BitConverter.GetBytes(0), 0, 4);
                }
                else
                {
                    _Data = Helpers.ObjectConverter.ObjectToBytes(_Field.Value);

                    if ((_Field.Attribute & FieldAttributes.Compress) == FieldAttributes.Compress)
                    {
                        _Data = Zendarel.Helpers.CompressionHelper.Compress(_Data);
                    }

                    // The length written is the compressed size when Compress is set, which is
                    // exactly how many bytes Deserialize reads before decompressing.
                    _Stream.Write(BitConverter.GetBytes(_Data.Length), 0, 4);
                    _Stream.Write(_Data, 0, _Data.Length);

                }
          
            }
        }

        public ISurrogateSelector SurrogateSelector
        {
            get
            {
                return m_SurrogateSelector;
            }
            set
            {
                // A null passes through, but any other selector that is not a SurrogateSelector
                // throws InvalidCastException here.
                m_SurrogateSelector = (SurrogateSelector)value;
            }
        }

        #endregion
    }
}
