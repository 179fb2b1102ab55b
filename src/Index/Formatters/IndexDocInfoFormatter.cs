/*
 * Converts one IndexDocInfo to and from a flat binary record: a four-byte document id, a four-byte
 * float boost, then one 16-byte entry per Position holding start, length, offset and field index
 * as four-byte integers. Serialize and Deserialize walk this layout in the same order, so a change
 * to either must be mirrored in the other. Values go through BitConverter, so byte order follows
 * the machine's endianness. Deserialize treats everything up to the end of the stream as position
 * entries, so each stream should carry exactly one record.
 */
using System;
using System.Text;
using System.IO;
using System.Runtime.Serialization;

namespace Zendarel.Index.Formatters
{
    /// <summary>
    /// 实现包含文档编号及命中率的索引信息格式器
    /// </summary>
    class IndexDocInfoFormatter : IFormatter
    {
        private SerializationBinder binder;
        private StreamingContext context;
        private SurrogateSelector surrogateSelector;

        /// <summary>
        /// 构造包含文档编号及命中率的索引信息格式器的实例
        /// </summary>
        public IndexDocInfoFormatter()
        {
        }

        /// <summary>
        /// 获取或设置 SerializationBinder 关联对象，该对象在反序列化过程中执行类型查找。
        /// </summary>
        /// <returns>SerializationBinder 关联对象，该对象在反序列化过程中控制类型。</returns>
        public SerializationBinder Binder
        {
            get
            {
                return this.binder;
            }
            set
            {
                this.binder = value;
            }
        }

        /// <summary>
        /// 获取或设置 StreamingContext 值，该值指定串行化时的起点和目的地。
        /// </summary>
        /// <returns>StreamingContext，它表示串行化时的起点和目的地。</returns>
        public StreamingContext Context
        {
            get
            {
                return this.context;
            }
            set
            {
                this.context = value;
            }
        }

        /// <summary>
        /// 从指定流中反序列化并重新生成对象。
        /// </summary>
        /// <returns>重新构造的对象图形的根目录。</returns>
        /// <param name="serializationStream">Stream，它包含要反序列化的数据。</param>
        public object Deserialize(Stream serializationStream)
        {
            Stream st = serializationStream;
            byte[] docIdBytes = new byte[4];
            st.Read(docIdBytes, 0, 4);
            int docId = BitConverter.ToInt32(docIdBytes, 0);

            byte[] boostbytes = new byte[4];
            st.Read(boostbytes, 0, 4);
            float boost = BitConverter.ToSingle(boostbytes, 0);
            
            IndexDocInfo info = new IndexDocInfo(docId, boost);

            // Example: a record with two positions is 8 + 2 × 16 = 40 bytes; after the 8-byte
            // header this loop runs twice and stops when Read returns 0 at the end of the stream.
            byte[] posInfo = new byte[16];
            while (st.Read(posInfo, 0, 16) > 0)
            {
                int start = BitConverter.ToInt32(posInfo, 0);
                int length = BitConverter.ToInt32(posInfo, 4);
                int offset = BitConverter.ToInt32(posInfo, 8);
                int fieldindex = BitConverter.ToInt32(posInfo, 12);

                info.Positions.Add(new Position(start, length, offset, fieldindex));
            }

            return info;
        }

        /// <summary>
        /// 将指定的对象及其子级序列化到指定的流中。
        /// </summary>
        /// <param name="serializationStream">Stream，用来存储数据。</param><param name="graph">要序列化的对象的根。</param>
        public void Serialize(Stream serializationStream, object graph)
        {
            Stream st = serializationStream;
            // graph must be an IndexDocInfo; any other object becomes null here and the first
            // property access below throws NullReferenceException.
            IndexDocInfo info = graph as IndexDocInfo;

            st.Write(BitConverter.GetBytes(info.DocId), 0, 4);
            st.Write(BitConverter.GetBytes(info.Boost), 0, 4);
            // Positions are written in list order, which is the order Deserialize adds them back.
            foreach (Position pos in info.Positions)
            {
                st.Write(BitConverter.GetBytes(pos.Start), 0, 4);
                st.Write(BitConverter.GetBytes(pos.Length), 0, 4);
                st.Write(BitConverter.GetBytes(pos.Offset), 0, 4);
                st.Write(BitConverter.GetBytes(pos.FieldIndex), 0, 4);
            }
        }

        /// <summary>
        /// 获取或设置筛选器，该筛选器定义由对象关联的格式化程序使用的串行化表示形式类型的替代项。
        /// </summary>
        /// <returns>ISurrogateSelector 实现。</returns>
        public ISurrogateSelector SurrogateSelector
        {
            get
            {
                return this.surrogateSelector;
            }
            set
            {
                // Only a SurrogateSelector instance or null can be stored; another
                // ISurrogateSelector implementation makes this cast throw InvalidCastException.
                this.surrogateSelector = (SurrogateSelector)value;
            }
        }
    }
}
