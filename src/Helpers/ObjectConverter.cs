/*
 * Turns values into tagged byte arrays and back: ObjectToBytes writes one tag byte naming the type
 * and then a payload, and BytesToObject reads that tag to choose how to rebuild the value.
 * Primitives, their arrays, DateTime, TimeSpan, IPAddress and ISpaceBlock get fixed layouts built
 * with BitConverter. Anything else falls back to an IFormatter, by default a new BinaryFormatter.
 * DocListToBytes and BytesToDocList frame a list of IndexDocInfo as length-prefixed ObjectToBytes
 * records, ParseValue turns text into a value of a given type, and the BitArray pair shares one
 * static BinaryFormatter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Zendarel.SpaceManagement;
using Zendarel.Index;
using System.Runtime.Serialization;
using System.Collections;
using System.Reflection;
using System.Net;
using System.Runtime.CompilerServices;

namespace Zendarel.Helpers
{
    public static class ObjectConverter
    {

        /// <summary>
        /// Used only by BitArrayToBuffer and BufferToBitArray, so both directions go through the
        /// same formatter kind and the bytes round-trip.
        /// </summary>
        static BinaryFormatter m_BitArrayFormatter = new BinaryFormatter();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static byte[] ObjectToBytes(object value)
        {
            // Each call gets its own BinaryFormatter, which is used only when value falls through
            // to the generic object branch.
            return ObjectToBytes(value, new BinaryFormatter());
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static byte[] ObjectToBytes(object value, IFormatter formatter)
        {
            byte[] buffer, rlt;
            using (MemoryStream newStream = new MemoryStream())
            {
                // The tag byte is always written first, and the payload after it carries no length
                // or type header of its own, so the decoder infers element counts from whatever
                // bytes remain.
                if (value == null)
                {
                    // A null value is the tag alone with no payload, so its encoding is exactly
                    // one byte long.
                    newStream.WriteByte(28); //标记它为【空值】
                }
                else if (value is string)
                {
                    newStream.WriteByte(0);//标记它为【string】
                    // UTF-8 with no length prefix, so the string runs to the end of the array;
                    // e.g. "ab" encodes as tag 0 followed by 61 62, three bytes in all.
                    buffer = Encoding.UTF8.GetBytes((string)value);
                    newStream.Write(buffer, 0, buffer.Length);
                }
                else if (value is char)
                {
                    newStream.WriteByte(11);//标记它为【char】
                    buffer = Encoding.UTF8.GetBytes(new char[] { (char)value });
                    newStream.Write(buffer, 0, buffer.Length);
                }
                else if (value is byte[])
                {
                    // The raw bytes are copied as they are, so an empty array encodes to the tag
                    // alone and decodes back to an empty array.
                    newStream.WriteByte(1);//标记它为【byte[]】
                    byte[] data = value as byte[];
                    newStream.Write(data, 0, data.Length);
                }
                else if (value is byte)
                {
                    newStream.WriteByte(12);//标记它为【byte】
                    // A single byte is checked after byte[], and the payload is that one byte.
                    newStream.WriteByte((byte)value);
                }
                else if (value is double[])
                {
                    newStream.WriteByte(2);//标记它为【double[]】
                    double[] data = value as double[];
                    foreach (double item in data)
                    {
                        // Each element is written as its 8 native-order bytes, back to back, so a
                        // double[] of length n yields 1 + 8n bytes. The float, int, long and short
                        // array branches follow the same pattern with their own element sizes.
                        newStream.Write(BitConverter.GetBytes(item), 0, 8);
                    }
                }
                else if (value is double)
                {
                    newStream.WriteByte(13);//标记它为【double】
                    buffer = BitConverter.GetBytes((double)value); ;
                    newStream.Write(buffer, 0, buffer.Length);
                }
                else if (value is float[])
                {
                    newStream.WriteByte(3);//标记它为【float[]】
                    float[] data = value as float[];
                    foreach (float item in data)
                    {
                        newStream.Write(BitConverter.GetBytes(item), 0, 4);
                    }
                }
                else if (value is float)
                {
                    newStream.WriteByte(14);//标记它为【float】
                    buffer = BitConverter.GetBytes((float)value); ;
                    newStream.Write(buffer, 0, buffer.Length);
                }
                else if (value.GetType() == typeof(int[]))
                {
                    // The exact type test is used here rather than is because the CLR lets a
                    // uint[] pass an is int[] check, and likewise ulong[] for long[] and ushort[]
                    // for short[]. With is, the unsigned arrays would be tagged as signed ones.
                    newStream.WriteByte(4);//标记它为【int[]】
                    int[] data = value as int[];
                    foreach (int item in data)
                    {
                        newStream.Write(BitConverter.GetBytes(item), 0, 4);
                    }
                }
                else if (value is int)
                {
                    newStream.WriteByte(15);//标记它为【int】
                    buffer = BitConverter.GetBytes((int)value);
                    newStream.Write(buffer, 0, buffer.Length);
                }
                else if (value is uint[])
                {
                    newStream.WriteByte(5);//标记它为【uint[]】
                    uint[] data = value as uint[];
                    foreach (uint item in data)
                    {
                        newStream.Write(BitConverter.GetBytes(item), 0, 4);
                    }
                }
                else if (value is uint)
                {
                    newStream.WriteByte(16);//标记它为【uint】
                    buffer = BitConverter.GetBytes((uint)value);
                    newStream.Write(buffer, 0, buffer.Length);
                }
                else if (value.GetType() == typeof(long[]))
                {
                    newStream.WriteByte(6);//标记它为【long[]】
                    long[] data = value as long[];
                    foreach (long item in data)
                    {
                        newStream.Write(BitConverter.GetBytes(item), 0, 8);
                    }
                }
                else if (value is long)
                {
                    newStream.WriteByte(17);//标记它为【long】
                    buffer = BitConverter.GetBytes((long)value);
                    newStream.Write(buffer, 0, buffer.Length);
                }
                else if (value is ulong[])
                {
                    newStream.WriteByte(7);//标记它为【ulong[]】
                    ulong[] data = value as ulong[];
                    foreach (ulong item in data)
                    {
                        newStream.Write(BitConverter.GetBytes(item), 0, 8);
                    }
                }
                else if (value is ulong)
                {
                    newStream.WriteByte(18);//标记它为【ulong】
                    buffer = BitConverter.GetBytes((ulong)value);
                    newStream.Write(buffer, 0, buffer.Length);
                }
                else if (value.GetType() == typeof(short[]))
                {
                    newStream.WriteByte(8);//标记它为【short[]】
                    short[] data = value as short[];
                    foreach (short item in data)
                    {
                        newStream.Write(BitConverter.GetBytes(item), 0, 2);
                    }
                }
                else if (value is short)
                {
                    newStream.WriteByte(19);//标记它为【short】
                    buffer = BitConverter.GetBytes((short)value);
                    newStream.Write(buffer, 0, buffer.Length);
                }
                else if (value is ushort[])
                {
                    newStream.WriteByte(9);//标记它为【ushort[]】
                    ushort[] data = value as ushort[];
                    foreach (ushort item in data)
                    {
                        newStream.Write(BitConverter.GetBytes(item), 0, 2);
                    }
                }
                else if (value is ushort)
                {
                    newStream.WriteByte(20);//标记它为【ushort】
                    buffer = BitConverter.GetBytes((ushort)value);
                    newStream.Write(buffer, 0, buffer.Length);
                }
                else if (value is DateTime)
                {
                    newStream.WriteByte(21);//标记它为【DateTime】
                    DateTime dt = (DateTime)value;
                    // Only Ticks is stored. The DateTimeKind is not written, so BytesToObject
                    // rebuilds the value from the tick count alone.
                    buffer = BitConverter.GetBytes(dt.Ticks);
                    newStream.Write(buffer, 0, buffer.Length);
                }
                else if (value is ISpaceBlock)
                {
                    newStream.WriteByte(22);//标记它为【ISpaceBlock】
                    ISpaceBlock item = value as ISpaceBlock;
                    // Only the block's Position is kept, as 8 bytes; decoding gives back a
                    // BlockShell built from that position, not the original object.
                    newStream.Write(BitConverter.GetBytes(item.Position), 0, 8);
                }
                else if (value is ISpaceBlock[])
                {
                    newStream.WriteByte(23);//标记它为【ISpaceBlock[]】
                    ISpaceBlock[] data = value as ISpaceBlock[];
                    foreach (ISpaceBlock item in data)
                    {
                        newStream.Write(BitConverter.GetBytes(item.Position), 0, 8);
                    }
                }
                else if (value is TimeSpan)
                {
                    newStream.WriteByte(24);//标记它为【TimeSpan】
                    TimeSpan time = (TimeSpan)value;
                    // TimeSpan is stored as its signed tick count, so negative spans round-trip as
                    // well.
                    buffer = BitConverter.GetBytes(time.Ticks);
                    newStream.Write(buffer, 0, buffer.Length);
                }
                else if (value is TimeSpan[])
                {
                    newStream.WriteByte(25);//标记它为【TimeSpan[]】
                    TimeSpan[] times = value as TimeSpan[];
                    foreach (TimeSpan time in times)
                    {
                        newStream.Write(BitConverter.GetBytes(time.Ticks), 0, 8);
                    }
                }
                else if (value is IPAddress)
                {
                    newStream.WriteByte(26);//标记它为【IPAddress】
                    IPAddress ip = (IPAddress)value;
                    // GetAddressBytes gives 4 bytes for IPv4 and 16 for IPv6. A single address
                    // needs no length prefix because it fills the rest of the array.
                    buffer = ip.GetAddressBytes();
                    newStream.Write(buffer, 0, buffer.Length);
                }
                else if (value is IPAddress[])
                {
                    newStream.WriteByte(27);//标记它为【IPAddress[]】
                    IPAddress[] ips = value as IPAddress[];
                    foreach (IPAddress ip in ips)
                    {
                        buffer = ip.GetAddressBytes();
                        // In the array form each address is prefixed with its Int32 byte count
                        // because IPv4 and IPv6 entries differ in size; e.g. one IPv4 address then
                        // one IPv6 address gives 4+4+4+16 = 28 payload bytes.
                        newStream.Write(BitConverter.GetBytes(buffer.Length), 0, 4);
                        newStream.Write(buffer, 0, buffer.Length);
                    }
                }
                else
                {
                    newStream.WriteByte(10);//标记它为【object】
                    using (MemoryStream stream = new MemoryStream())
                    {
                        // Any type not matched above goes through the formatter, so it has to be
                        // serializable by that formatter or Serialize throws. The formatter's
                        // output is copied in after tag 10.
                        formatter.Serialize(stream, value);
                        buffer = stream.ToArray();
                        newStream.Write(buffer, 0, buffer.Length);
                    }
                }
                // ToArray is taken inside the using block, before the stream is disposed.
                rlt = newStream.ToArray();
            }

            return rlt;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static object BytesToObject(byte[] data)
        {
            // Pairs with ObjectToBytes(value): both default to a new BinaryFormatter, so tag 10
            // payloads are read back by the same formatter type that wrote them.
            return BytesToObject(data, new BinaryFormatter());
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static object BytesToObject(byte[] data, IFormatter formatter)
        {
            // The first byte is the tag. An empty array throws here, since even null is encoded
            // with one byte.
            byte flag = data[0];
            // The payload is copied out so every branch can read from index 0. For a one-byte
            // input this copy is an empty array.
            byte[] buffer = new byte[data.Length - 1];
            Array.Copy(data, 1, buffer, 0, buffer.Length);
            object value = null;
            switch (flag)
            {
                case 28: //null
                    {
                        value = null;
                        break;
                    }
                case 1: //byte[]
                    {
                        // Returns the copied payload itself, so the result does not share storage
                        // with the caller's data array.
                        value = buffer;
                        break;
                    }
                case 12: //byte
                    {
                        // Reads only the first payload byte; any further bytes are ignored.
                        value = buffer[0];
                        break;
                    }
                case 2: //double[]
                    {
                        // The element count is the payload length divided by the element size with
                        // integer division, so trailing bytes are dropped; e.g. 17 payload bytes
                        // give 2 doubles and 1 ignored byte. The other array cases apply the same
                        // rule with sizes of 4, 2 or 8.
                        double[] doubles = new double[buffer.Length / 8];
                        for (int i = 0; i < doubles.Length; i++)
                        {
                            doubles[i] = BitConverter.ToDouble(buffer, i * 8);
                        }
                        value = doubles;
                        break;
                    }
                case 13: //double
                    {
                        value = BitConverter.ToDouble(buffer, 0);
                        break;
                    }
                case 3: //float[]
                    {
                        float[] floats = new float[buffer.Length / 4];
                        for (int i = 0; i < floats.Length; i++)
                        {
                            floats[i] = BitConverter.ToSingle(buffer, i * 4);
                        }
                        value = floats;
                        break;
                    }
                case 14: //float
                    {
                        value = BitConverter.ToSingle(buffer, 0);
                        break;
                    }
                case 4: //int[]
                    {
                        int[] ints = new int[buffer.Length / 4];
                        for (int i = 0; i < ints.Length; i++)
                        {
                            ints[i] = BitConverter.ToInt32(buffer, i * 4);
                        }
                        value = ints;
                        break;
                    }
                case 15: //int
                    {
                        value = BitConverter.ToInt32(buffer, 0);
                        break;
                    }
                case 6: //long[]
                    {
                        long[] longs = new long[buffer.Length / 8];
                        for (int i = 0; i < longs.Length; i++)
                        {
                            longs[i] = BitConverter.ToInt64(buffer, i * 8);
                        }
                        value = longs;
                        break;
                    }
                case 17: //long
                    {
                        value = BitConverter.ToInt64(buffer, 0);
                        break;
                    }
                case 10: //object
                    {
                        using (MemoryStream stream = new MemoryStream(buffer))
                        {
                            // The formatter rebuilds whatever object graph the tag 10 payload
                            // carries, using the whole payload as its stream.
                            value = formatter.Deserialize(stream);
                        }
                        break;
                    }
                case 8: //short[]
                    {
                        short[] shortes = new short[buffer.Length / 2];
                        for (int i = 0; i < shortes.Length; i++)
                        {
                            shortes[i] = BitConverter.ToInt16(buffer, i * 2);
                        }
                        value = shortes;
                        break;
                    }
                case 19: //short
                    {
                        value = BitConverter.ToInt16(buffer, 0);
                        break;
                    }
                case 0: //string
                    {
                        // The whole payload is the string, so an empty payload yields an empty
                        // string.
                        value = Encoding.UTF8.GetString(buffer);
                        break;
                    }
                case 11: //char
                    {
                        // Decodes the whole payload and keeps only its first char.
                        value = Encoding.UTF8.GetChars(buffer)[0];
                        break;
                    }
                case 5: //uint[]
                    {
                        uint[] ints = new uint[buffer.Length / 4];
                        for (int i = 0; i < ints.Length; i++)
                        {
                            ints[i] = BitConverter.ToUInt32(buffer, i * 4);
                        }
                        value = ints;
                        break;
                    }
                case 16: //uint
                    {
                        value = BitConverter.ToUInt32(buffer, 0);
                        break;
                    }
                case 7: //ulong[]
                    {
                        ulong[] longs = new ulong[buffer.Length / 8];
                        for (int i = 0; i < longs.Length; i++)
                        {
                            longs[i] = BitConverter.ToUInt64(buffer, i * 8);
                        }
                        value = longs;
                        break;
                    }
                case 18: //ulong
                    {
                        value = BitConverter.ToUInt64(buffer, 0);
                        break;
                    }
                case 9: //ushort[]
                    {
                        ushort[] shortes = new ushort[buffer.Length / 2];
                        for (int i = 0; i < shortes.Length; i++)
                        {
                            shortes[i] = BitConverter.ToUInt16(buffer, i * 2);
                        }
                        value = shortes;
                        break;
                    }
                case 20: //ushort
                    {
                        value = BitConverter.ToUInt16(buffer, 0);
                        break;
                    }
                case 21: //DateTime
                    {
                        // Rebuilt from ticks only, so the result's Kind is Unspecified whatever it
                        // was before encoding.
                        value = new DateTime(BitConverter.ToInt64(buffer, 0));
                        break;
                    }
                case 22: //ISpaceBlock
                    {
                        long position = BitConverter.ToInt64(buffer, 0);
                        // Only the position survives encoding, so callers get a BlockShell rather
                        // than the original ISpaceBlock implementation.
                        value = new BlockShell(position);
                        break;
                    }
                case 23: //ISpaceBlock[]
                    {
                        ISpaceBlock[] blocks = new ISpaceBlock[buffer.Length / 8];
                        for (int i = 0; i < blocks.Length; i++)
                        {
                            blocks[i] = new BlockShell(BitConverter.ToInt64(buffer, i * 8));
                        }
                        value = blocks;
                        break;
                    }
                case 24: //TimeSpan
                    {
                        TimeSpan time = new TimeSpan(BitConverter.ToInt64(buffer, 0));
                        value = time;
                        break;
                    }
                case 25: //TimeSpan[]
                    {
                        TimeSpan[] times = new TimeSpan[buffer.Length / 8];
                        for (int i = 0; i < times.Length; i++)
                        {
                            times[i] = new TimeSpan(BitConverter.ToInt64(buffer, i * 8));
                        }
                        value = times;
                        break;
                    }
                case 26: //IPAddress
                    {
                        // The whole payload is taken as the address, so its length selects IPv4 (4
                        // bytes) or IPv6 (16 bytes). Other lengths make the IPAddress constructor
                        // throw.
                        IPAddress ip = new IPAddress(buffer);
                        value = ip;
                        break;
                    }
                case 27: //IPAddress[]
                    {
                        List<IPAddress> ips = new List<IPAddress>();
                        // Walks the length-prefixed records: it reads a 4-byte count, copies that
                        // many bytes, and moves past both until the payload is used up. E.g. on a
                        // little-endian machine, a payload of 04 00 00 00 followed by 4 address
                        // bytes yields one IPv4 address and stops at i = 8.
                        for (int i = 0; i < buffer.Length; )
                        {
                            int len = BitConverter.ToInt32(buffer, i);
                            i = i + 4;
                            byte[] b = new byte[len];
                            Array.Copy(buffer, i, b, 0, b.Length);
                            i = i + len;
                            ips.Add(new IPAddress(b));
                        }

                        value = ips.ToArray();
                        break;
                    }
                default:
                    {
                        // Any tag outside the handled set, e.g. 29 or 255, decodes to null, the
                        // same result as tag 28.
                        value = null;
                        break;
                    }
            }

            return value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static List<IndexDocInfo> BytesToDocList(byte[] data, IFormatter formatter)
        {
            List<IndexDocInfo> list = new List<IndexDocInfo>();
            using (MemoryStream stream = new MemoryStream(data))
            {
                byte[] intData = new byte[4];
                // Each record is a 4-byte Int32 length followed by that many bytes of
                // ObjectToBytes output, as DocListToBytes writes them. The loop ends when Read
                // returns 0 at the end of the stream.
                while (stream.Read(intData, 0, 4) > 0)
                {
                    int dataLength = BitConverter.ToInt32(intData, 0);
                    byte[] objData = new byte[dataLength];
                    stream.Read(objData, 0, objData.Length);
                    // The as cast gives null when a record decodes to some other type, and that
                    // null is added to the list rather than skipped.
                    IndexDocInfo doc = BytesToObject(objData, formatter) as IndexDocInfo;
                    list.Add(doc);
                }
            }

            return list;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static byte[] DocListToBytes(List<IndexDocInfo> docList, IFormatter formatter)
        {
            byte[] rlt;
            using (MemoryStream stream = new MemoryStream())
            {
                foreach (IndexDocInfo doc in docList)
                {
                    // Each doc is encoded with its own tag byte, and the Int32 length of that
                    // encoding is written ahead of it; e.g. a 120-byte encoding takes 124 bytes in
                    // the stream. An empty list gives an empty array.
                    byte[] data = ObjectToBytes(doc, formatter);
                    stream.Write(BitConverter.GetBytes(data.Length), 0, 4);
                    stream.Write(data, 0, data.Length);
                }
                rlt = stream.ToArray();
            }
            return rlt;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static object ParseValue(Type type, string value)
        {
            // string and Uri are handled first because string has no static Parse(string) and Uri
            // is built by its constructor. Every other type is expected to expose a public static
            // Parse(string), as int and DateTime do.
            if (type == typeof(string))
            {
                return value;
            }
            if (type == typeof(Uri))
            {
                return new Uri(value);
            }
            // GetMethod looks for a public method named Parse that takes exactly one string, and
            // Invoke with a null target calls it statically; e.g. typeof(int) with "42" gives a
            // boxed 42. An exception thrown inside Parse arrives wrapped in a
            // TargetInvocationException.
            MethodInfo parse = type.GetMethod("Parse", new Type[] { typeof(string) });
            return parse.Invoke(null, new object[] { value });
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static byte[] BitArrayToBuffer(BitArray array)
        {
            byte[] dat = null;
            using (MemoryStream stream = new MemoryStream())
            {
                // Uses the shared static formatter rather than the IFormatter overloads above, so
                // the bytes are plain BinaryFormatter output with no tag byte in front.
                m_BitArrayFormatter.Serialize(stream, array);
                dat = stream.ToArray();
            }
            return dat;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static BitArray BufferToBitArray(byte[] buffer)
        {
            using (MemoryStream stream = new MemoryStream(buffer))
            {
                // Expects exactly what BitArrayToBuffer produced. The cast throws
                // InvalidCastException if the stream holds some other type.
                object data = m_BitArrayFormatter.Deserialize(stream);
                return (BitArray)data;
            }
        }
    }
}
