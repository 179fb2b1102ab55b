/*
 * Writes a Document to a binary stream and reads it back, keeping only the fields whose names were
 * given to the constructor. The layout is a 4-byte id and a 4-byte boost, then one record per
 * field: an attribute byte, a 4-byte name length, the UTF-8 name, a 4-byte value length and the
 * value bytes, which may be compressed. Serialize drops unlisted fields entirely. Deserialize
 * walks every record in the stream but decodes values only for listed names. Binder, Context and
 * SurrogateSelector are only stored; neither Serialize nor Deserialize reads them.
 */
using System;
using System.Runtime.CompilerServices;
using System.IO;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Zendarel.Helpers;
using System.Text;

namespace Zendarel.Documents.Formatters
{
    /// <summary>
    /// Documentをシリアライズ/デシリアライズします。
    /// 但し、フィールドはフィルタリングされます。
    /// </summary>
    [Serializable]
    public class PartialDocumentFormatter : IFormatter
    {
        /// <summary>
        /// Names of the fields to keep. They are matched with List.Contains, an exact,
        /// case-sensitive comparison, so "Title" does not match "title".
        /// </summary>
        private List<string> _fields;
        private SerializationBinder _binder;
        private StreamingContext _context;
        /// <summary>
        /// Excluded when the formatter itself is serialized. The setter casts to the concrete
        /// SurrogateSelector, so any other ISurrogateSelector implementation throws
        /// InvalidCastException.
        /// </summary>
        [NonSerialized] private SurrogateSelector _surrogateSelector;

        /// <summary>
        /// 指定されたフィールド以外はシリアライズされません。
        /// </summary>
        /// <param name="fieldnames"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public PartialDocumentFormatter(params string[] fieldnames)
        {
            _fields = null;
            // The params array is copied into a new list. Passing no names gives an empty list, so
            // Serialize writes only the id and boost header.
            _fields = new List<string>(fieldnames);
        }

        #region IFormatter メンバ

        public SerializationBinder Binder
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _binder; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { _binder = value; }
        }
        public StreamingContext Context
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _context; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { _context = value; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public object Deserialize(Stream serializationStream)
        {
            Stream srz = serializationStream;
            Document doc = new Document();
            byte[] buff = new byte[4];

            //DocumentId
            srz.Read(buff, 0, 4);
            // The id is written straight into m_DocId. Both header values use the machine's byte
            // order, matching the BitConverter calls in Serialize.
            doc.m_DocId = BitConverter.ToInt32(buff, 0);

            //Boost
            srz.Read(buff, 0, 4);
            doc.Boost = BitConverter.ToSingle(buff, 0);

            int read = -1;
            // Each field record starts with its attribute byte, so reaching end of stream at this
            // point ends the document.
            while ((read = srz.ReadByte()) != -1)
            {
                //FieldAttribute
                FieldAttributes attr = (FieldAttributes)(byte)read;

                //FieldName
                buff = DocumentFormatter.ReadBytes(srz, 4);
                int size = BitConverter.ToInt32(buff, 0);
                byte[] name = DocumentFormatter.ReadBytes(srz, size);
                // For example, a length of 5 followed by the bytes of "title" gives fname "title".
                string fname = Encoding.UTF8.GetString(name);

                //Value
                object val = null;
                // A length of 0, which Serialize writes for UnStore fields, leaves val null.
                if (_fields.Contains(fname))
                {
                    buff = DocumentFormatter.ReadBytes(srz, 4);
                    size = BitConverter.ToInt32(buff, 0);
                    if (size > 0)
                    {
                        byte[] bytes = DocumentFormatter.ReadBytes(srz, size);
                        // Decompression runs before conversion, the reverse of the order Serialize
                        // uses.
                        if ((attr & FieldAttributes.Compress) == FieldAttributes.Compress)
                            bytes = CompressionHelper.Decompress(bytes);
                        val = ObjectConverter.BytesToObject(bytes);
                    }
                }
                else //skip value
                {
                    buff = DocumentFormatter.ReadBytes(srz, 4);
                    size = BitConverter.ToInt32(buff, 0);
                    // The value bytes are skipped with Seek, so the stream must be seekable. The
                    // field is still added below, with a null value.
                    srz.Seek(size, SeekOrigin.Current);
                }

                // Unlisted fields are kept by name and attribute with a null value, so the
                // document's field count matches the stream.
                doc.Fields.Add(new Field(fname, val, attr));
            }
            return doc;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Serialize(Stream serializationStream, object graph)
        {
            Stream srz = serializationStream;
            // graph must be a Document; the header writes read doc.Id and doc.Boost directly.
            Document doc = graph as Document;

            //DocumentId
            srz.Write(BitConverter.GetBytes(doc.Id), 0, 4);

            //Boost
            srz.Write(BitConverter.GetBytes(doc.Boost), 0, 4);

            foreach(Field field in doc.Fields)
            {
                // Unlisted fields leave no record at all, so a stream written here holds only
                // listed fields.
                if (!_fields.Contains(field.Name)) continue;

                //FieldAttribute
                srz.WriteByte((byte)field.Attribute);

                //FieldName
                byte[] name = Encoding.UTF8.GetBytes(field.Name);
                srz.Write(BitConverter.GetBytes(name.Length), 0, 4);
                srz.Write(name, 0, name.Length);

                //Value
                if ((field.Attribute & FieldAttributes.UnStore) == FieldAttributes.UnStore)
                {
                    // An UnStore field keeps its name and attribute but gets a zero length and no
                    // value bytes. The reader sees size 0 and leaves the value null.
                    srz.Write(BitConverter.GetBytes(0), 0, 4);
                    continue;
                }

                byte[] value = ObjectConverter.ObjectToBytes(field.Value);
                // Compression is applied after conversion, so the length prefix below is the
                // compressed length.
                if ((field.Attribute & FieldAttributes.Compress) == FieldAttributes.Compress)
                    value = CompressionHelper.Compress(value);

                srz.Write(BitConverter.GetBytes(value.Length), 0, 4);
                srz.Write(value, 0, value.Length);
            }
        }

        public ISurrogateSelector SurrogateSelector
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _surrogateSelector; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { _surrogateSelector = (SurrogateSelector)value; }
        }

        #endregion
    }
}
