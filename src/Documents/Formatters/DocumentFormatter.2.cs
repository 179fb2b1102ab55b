/*
 * Converts a Document to and from a flat binary layout: a header of a 4-byte id and a 4-byte
 * boost, then one record per field until the stream ends. Each record holds an attribute byte, a
 * 4-byte name length, the UTF-8 name, a 4-byte value length and the value bytes. Serialize writes
 * this layout and Deserialize reads it back in the same order. The Compress flag wraps the value
 * bytes, and UnStore writes an empty value. ReadBytes reads the variable-length parts.
 */
using System;
using System.IO;
using System.Text;
using Zendarel.Helpers;
using System.Runtime.Serialization;

namespace Zendarel.Documents.Formatters
{
    [Serializable]
    public class DocumentFormatter : IFormatter
    {
        private SerializationBinder m_Binder;

        private StreamingContext m_Context;

        /// <summary>
        /// Kept out of any serialized copy of the formatter itself.
        /// </summary>
        [NonSerialized]
        private SurrogateSelector m_SurrogateSelector;

        #region IFormatter 成员

        public SerializationBinder Binder
        {
            get { return m_Binder; }
            set { m_Binder = value; }
        }

        public StreamingContext Context
        {
            get { return m_Context; }
            set { m_Context = value; }
        }

        public object Deserialize(Stream serializationStream)
        {
            Document document = new Document();

            byte[] intBuffer = new byte[4];

            // The id and boost come first, in BitConverter's machine byte order, matching what
            // Serialize writes.
            serializationStream.Read(intBuffer, 0, 4);

            document.m_DocId = BitConverter.ToInt32(intBuffer, 0);

            serializationStream.Read(intBuffer, 0, 4);

            document.Boost = BitConverter.ToSingle(intBuffer, 0);

            int b;

            // Records are read until ReadByte returns -1 where a record would begin, so the
            // stream's end marks the last field. A stream that ends inside a record throws from
            // ReadBytes instead.
            while ((b = serializationStream.ReadByte()) != -1)
            {
                byte attribute = (byte)b;

                intBuffer = ReadBytes(serializationStream, 4);

                int length = BitConverter.ToInt32(intBuffer, 0);

                byte[] stringBuffer = ReadBytes(serializationStream, length);

                string name = Encoding.UTF8.GetString(stringBuffer);

                intBuffer = ReadBytes(serializationStream, 4);

                length = BitConverter.ToInt32(intBuffer, 0);

                object value = null;

                // A length of zero, as written for UnStore fields, leaves the value null.
                if (length > 0)
                {
                    stringBuffer = ReadBytes(serializationStream, length);

                    // Decompression runs before BytesToObject, undoing Serialize's order of
                    // conversion then compression.
                    if ((attribute & (byte)FieldAttributes.Compress) == (byte)FieldAttributes.Compress)
                    {
                        stringBuffer = CompressionHelper.Decompress(stringBuffer);
                    }

                    value = ObjectConverter.BytesToObject(stringBuffer);
                }

                document.Fields.Add(new Field(name, value, (FieldAttributes)attribute));
            }

            return document;
        }

        internal static byte[] ReadBytes(Stream stream, int length)
        {
            // A negative length read from the stream is rejected before any buffer is allocated.
            if (length < 0)
            {
                throw new SerializationException("Invalid field length.");
            }

            using (MemoryStream output = new MemoryStream())
            {
                // The buffer is capped at 81920 bytes. A 200000-byte value is read as at most
                // 81920, 81920 and 36160 bytes. A length of 0 returns an empty array without
                // reading.
                byte[] chunk = new byte[Math.Min(length, 81920)];
                int remaining = length;

                while (remaining > 0)
                {
                    int read = stream.Read(chunk, 0, Math.Min(remaining, chunk.Length));

                    // Unlike the fixed 4-byte header reads, this loop does not accept a short read.
                    if (read <= 0)
                    {
                        throw new SerializationException("Unexpected end of stream.");
                    }

                    output.Write(chunk, 0, read);
                    remaining -= read;
                }

                return output.ToArray();
            }
        }

        public void Serialize(Stream serializationStream, object graph)
        {
            Document document = graph as Document;

            serializationStream.Write(BitConverter.GetBytes(document.Id), 0, 4);

            serializationStream.Write(BitConverter.GetBytes(document.Boost), 0, 4);

            foreach (Field field in document.Fields)
            {
                serializationStream.WriteByte((byte)field.Attribute);

                byte[] buffer = Encoding.UTF8.GetBytes(field.Name);

                serializationStream.Write(BitConverter.GetBytes(buffer.Length), 0, 4);

                serializationStream.Write(buffer, 0, buffer.Length);

                // Unstored fields keep their name and attributes but write a zero length, so
                // Deserialize rebuilds them with a null value.
                if ((field.Attribute & FieldAttributes.UnStore) == FieldAttributes.UnStore)
                {
                    serializationStream.Write(BitConverter.GetBytes(0), 0, 4);
                }
                else
                {
                    buffer = ObjectConverter.ObjectToBytes(field.Value);

                    if ((field.Attribute & FieldAttributes.Compress) == FieldAttributes.Compress)
                    {
                        buffer = CompressionHelper.Compress(buffer);
                    }

                    serializationStream.Write(BitConverter.GetBytes(buffer.Length), 0, 4);

                    serializationStream.Write(buffer, 0, buffer.Length);
                }
            }
        }

        public ISurrogateSelector SurrogateSelector
        {
            get { return m_SurrogateSelector; }
            // The cast means only SurrogateSelector instances are accepted. Any other
            // ISurrogateSelector implementation throws InvalidCastException.
            set { m_SurrogateSelector = (SurrogateSelector)value; }
        }

        #endregion
    }
}
