/*
 * Writes and reads a Document as a flat binary record that holds only the fields named at
 * construction. Serialize emits the id and boost. Then, for each listed field, it writes an
 * attribute byte, a length-prefixed UTF-8 name and a length-prefixed value that ObjectConverter
 * produces, compressing the value when the Compress flag is set. Deserialize walks the same layout
 * back until the stream ends. It rebuilds every field it meets but loads values only for listed
 * names, seeking past the rest. Both sides must use the same field list, and integers use
 * BitConverter's machine byte order.
 */
namespace Zendarel.Documents.Formatters
{
    [System.Serializable]
    public class PartialDocumentFormatter : System.Runtime.Serialization.IFormatter
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public PartialDocumentFormatter(params string[] fieldnames) : base()
        {
            this.fieldNames = null;
            // A null array makes the List constructor throw. An empty one means Serialize writes
            // only the id and boost, and every field Deserialize reads keeps a null value.
            this.fieldNames = new System.Collections.Generic.List<string>(fieldnames);
        }
        /// <summary>
        /// Names are tested with List.Contains, so matching is exact and case-sensitive. This one
        /// list gates both which fields are written and which values are loaded.
        /// </summary>
        private System.Collections.Generic.List<string> fieldNames;
        private System.Runtime.Serialization.SerializationBinder binder;
        private System.Runtime.Serialization.StreamingContext context;
        /// <summary>
        /// When the formatter itself is serialized this selector is not carried along, so the copy
        /// starts with a null selector.
        /// </summary>
        [System.NonSerialized]
        private System.Runtime.Serialization.SurrogateSelector surrogateSelector;
        public System.Runtime.Serialization.SerializationBinder Binder
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                System.Runtime.Serialization.SerializationBinder r = this.binder;
                return r;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set
            {
                this.binder = value;
            }
        }
        public System.Runtime.Serialization.StreamingContext Context
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                System.Runtime.Serialization.StreamingContext r = this.context;
                return r;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set
            {
                this.context = value;
            }
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public object Deserialize(System.IO.Stream serializationStream)
        {
            System.IO.Stream stream = serializationStream;
            Document r = new Document();
            byte[] buffer = new byte[4];
            stream.Read(buffer, 0, 4);
            // The header is a fixed 8 bytes: a 4-byte id followed by a 4-byte float boost, in the
            // same order Serialize writes them.
            r.m_DocId = System.BitConverter.ToInt32(buffer, 0);
            stream.Read(buffer, 0, 4);
            r.Boost = System.BitConverter.ToSingle(buffer, 0);
            int current;
            // ReadByte returning -1 is the only end marker. Each pass of the loop consumes one
            // whole field record, starting with its attribute byte.
            while ((current = stream.ReadByte()) != -1)
            {
                byte attribute = (byte)current;
                stream.Read(buffer, 0, 4);
                int length = System.BitConverter.ToInt32(buffer, 0);
                byte[] nameBytes = new byte[length];
                stream.Read(nameBytes, 0, nameBytes.Length);
                string name = System.Text.Encoding.UTF8.GetString(nameBytes);
                object value = null;
                if (this.fieldNames.Contains(name))
                {
                    stream.Read(buffer, 0, 4);
                    length = System.BitConverter.ToInt32(buffer, 0);
                    // A zero length, as written for UnStore fields, leaves value null and skips
                    // conversion entirely.
                    if (length > 0)
                    {
                        byte[] data = new byte[length];
                        stream.Read(data, 0, data.Length);
                        if ((attribute & (byte)FieldAttributes.Compress) == (byte)FieldAttributes.Compress)
                        {
                            // Decompression runs before BytesToObject because Serialize compressed
                            // after converting, so the two steps undo each other in reverse order.
                            data = Zendarel.Helpers.CompressionHelper.Decompress(data);
                        }
                        value = Zendarel.Helpers.ObjectConverter.BytesToObject(data);
                    }
                }
                else
                {
                    stream.Read(buffer, 0, 4);
                    length = System.BitConverter.ToInt32(buffer, 0);
                    // Unlisted values are jumped over with Seek, so the stream must be seekable.
                    // The field is still added below with a null value, keeping its name and
                    // attributes.
                    stream.Seek(length, System.IO.SeekOrigin.Current);
                }
                r.Fields.Add(new Field(name, value, (FieldAttributes)attribute));
            }
            object result = r;
            return result;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Serialize(System.IO.Stream serializationStream, object graph)
        {
            System.IO.Stream stream = serializationStream;
            // The graph must be a Document; anything else leaves r null, and the next line throws.
            Document r = graph as Document;
            stream.Write(System.BitConverter.GetBytes(r.Id), 0, 4);
            stream.Write(System.BitConverter.GetBytes(r.Boost), 0, 4);
            foreach (Field field in r.Fields)
            {
                if (!this.fieldNames.Contains(field.Name))
                {
                    continue;
                }
                // For example, a field named "title" writes 1 attribute byte, then 4 bytes holding
                // the length 5, then 5 name bytes, so 10 bytes come before the value length.
                stream.WriteByte((byte)field.Attribute);
                byte[] nameBytes = System.Text.Encoding.UTF8.GetBytes(field.Name);
                stream.Write(System.BitConverter.GetBytes(nameBytes.Length), 0, 4);
                stream.Write(nameBytes, 0, nameBytes.Length);
                // UnStore fields keep their name and flags in the record but write a zero length
                // and no data. Deserialize turns that into a null value.
                if ((field.Attribute & FieldAttributes.UnStore) == FieldAttributes.UnStore)
                {
                    stream.Write(System.BitConverter.GetBytes(0), 0, 4);
                }
                else
                {
                    byte[] data = Zendarel.Helpers.ObjectConverter.ObjectToBytes(field.Value);
                    if ((field.Attribute & FieldAttributes.Compress) == FieldAttributes.Compress)
                    {
                        data = Zendarel.Helpers.CompressionHelper.Compress(data);
                    }
                    // The length written is that of the possibly compressed bytes, which is the
                    // count Deserialize reads back before decompressing.
                    stream.Write(System.BitConverter.GetBytes(data.Length), 0, 4);
                    stream.Write(data, 0, data.Length);
                }
            }
        }
        public System.Runtime.Serialization.ISurrogateSelector SurrogateSelector
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                System.Runtime.Serialization.ISurrogateSelector r = this.surrogateSelector;
                return r;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set
            {
                // The setter casts to the concrete SurrogateSelector, so any other
                // ISurrogateSelector implementation throws InvalidCastException; null passes
                // through.
                this.surrogateSelector = (System.Runtime.Serialization.SurrogateSelector)value;
            }
        }
    }
}
