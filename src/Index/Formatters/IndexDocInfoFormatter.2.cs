/*
 * Converts an IndexDocInfo to and from a flat binary layout: a four-byte int document id and a
 * four-byte float boost, then one 16-byte record per position holding start, length, offset and
 * field index as ints. Serialize and Deserialize use the same order, so a document with two
 * positions takes 8 + 2×16 = 40 bytes.
 */
using System;
using System.IO;
using System.Text;
using System.Runtime.Serialization;
namespace Zendarel.Index.Formatters
{
    class IndexDocInfoFormatter : IFormatter
    {

        public SerializationBinder Binder { get; set; }

        public StreamingContext Context { get; set; }

        public IndexDocInfoFormatter()
        {
        }

        public object Deserialize(Stream serializationStream)
        {
            Stream vSt = serializationStream;
            byte[] bFour = new byte[4];
            vSt.Read(bFour, 0, 4);
            // BitConverter uses the machine's native byte order, so writer and reader must share
            // endianness.
            int docId = BitConverter.ToInt32(bFour, 0);
            vSt.Read(bFour, 0, 4);
            float boost = BitConverter.ToSingle(bFour, 0);
            IndexDocInfo info = new IndexDocInfo(docId, boost);
            byte[] bt = new byte[16];
            // Records are read until Read returns zero, so the position list runs to the stream's
            // end.
            while (vSt.Read(bt, 0, 16) > 0)
            {
                int start = BitConverter.ToInt32(bt, 0);
                int length = BitConverter.ToInt32(bt, 4);
                int offset = BitConverter.ToInt32(bt, 8);
                int fieldIndex = BitConverter.ToInt32(bt, 12);
                info.Positions.Add(new Position(start, length, offset, fieldIndex));
            }
            return info;
        }

        public void Serialize(Stream serializationStream, object graph)
        {
            Stream vSt = serializationStream;
            // The graph must be an IndexDocInfo; any other object leaves info null.
            IndexDocInfo info = graph as IndexDocInfo;
            vSt.Write(BitConverter.GetBytes(info.DocId), 0, 4);
            vSt.Write(BitConverter.GetBytes(info.Boost), 0, 4);
            foreach (Position pos in info.Positions)
            {
                vSt.Write(BitConverter.GetBytes(pos.Start), 0, 4);
                vSt.Write(BitConverter.GetBytes(pos.Length), 0, 4);
                vSt.Write(BitConverter.GetBytes(pos.Offset), 0, 4);
                vSt.Write(BitConverter.GetBytes(pos.FieldIndex), 0, 4);
            }
        }

        public ISurrogateSelector SurrogateSelector { get; set; }
    }

}
