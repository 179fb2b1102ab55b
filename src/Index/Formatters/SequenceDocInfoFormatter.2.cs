/*
 * Writes and reads a SequenceDocInfo as a flat record: four bytes of document id, four bytes of
 * boost, then the bytes ObjectConverter produces for the value. Deserialize reverses Serialize by
 * reading the two 4-byte fields and treating everything after them as the value, so one record per
 * stream is expected. The binder, context and surrogate selector are only stored; neither method
 * consults them.
 */
#region Using Directives

using System;
using System.Text;
using System.Runtime.Serialization;
using System.IO;
using Zendarel.Helpers;

#endregion

namespace Zendarel.Index.Formatters
{
    /// <summary>
    /// SequenceDocInfo类的格式化器
    /// </summary>
    class SequenceDocInfoFormatter : IFormatter
    {
        #region Private Fields

        SerializationBinder m_binder;
        StreamingContext m_context;
        SurrogateSelector m_ss;

        #endregion

        #region Implement IFormatter Interface

        /// <summary>
        /// 默认构造函数
        /// </summary>
        public SequenceDocInfoFormatter()
        { }

        /// <summary>
        /// Binder
        /// </summary>
        public SerializationBinder Binder
        {
            get
            {
                return m_binder;
            }
            set
            {
                m_binder = value;
            }
        }

        /// <summary>
        /// Context
        /// </summary>
        public StreamingContext Context
        {
            get
            {
                return m_context;
            }
            set
            {
                m_context = value;
            }
        }

        /// <summary>
        /// 序列化方法
        /// </summary>
        /// <param name="serializationStream">序列化流</param>
        /// <param name="graph">对象图</param>
        public void Serialize(Stream serializationStream, object graph)
        {
            Stream stream = serializationStream;

            // A graph that is not a SequenceDocInfo makes info null, and the next line throws
            // NullReferenceException.
            SequenceDocInfo info = graph as SequenceDocInfo;

            // Each field takes exactly four bytes in BitConverter's native byte order; Deserialize
            // reads them back as an int and a float.
            stream.Write(BitConverter.GetBytes(info.DocId), 0, 4);
            stream.Write(BitConverter.GetBytes(info.Boost), 0, 4);

            byte[] buf = ObjectConverter.ObjectToBytes(info.Value);
            stream.Write(buf, 0, buf.Length);
        }

        /// <summary>
        /// 反序列化方法
        /// </summary>
        /// <param name="serializationStream">序列化流</param>
        /// <returns>反序列化对象</returns>
        public object Deserialize(Stream serializationStream)
        {
            Stream stream = serializationStream;
            byte[] buffer = new byte[4];

            stream.Read(buffer, 0, 4);
            int docId = BitConverter.ToInt32(buffer, 0);

            stream.Read(buffer, 0, 4);
            float boost = BitConverter.ToSingle(buffer, 0);

            // The value length is the whole stream length minus the 8 header bytes, so the stream
            // must start at this record and hold nothing after it; a 20-byte stream gives a
            // 12-byte value buffer.
            byte[] buffer1 = new byte[stream.Length - 8L];
            stream.Read(buffer1, 0, buffer1.Length);
            object value = ObjectConverter.BytesToObject(buffer1);

            SequenceDocInfo obj = new SequenceDocInfo(value, docId, boost);

            return obj;
        }

        /// <summary>
        /// SurrogateSelector
        /// </summary>
        public ISurrogateSelector SurrogateSelector
        {
            get
            {
                return m_ss;
            }
            set
            {
                // Any selector that is not a SurrogateSelector causes an InvalidCastException
                // here.
                m_ss = (SurrogateSelector)value;
            }
        }

        #endregion
    }
}
