/*
 * Converts values to and from byte buffers that start with one type-tag byte followed by the raw
 * payload, and uses a formatter only for types with no dedicated encoding. ObjectToBytes writes
 * the tag and payload, and BytesToObject reads the tag and rebuilds the value, so the two must
 * agree on tags and byte widths. DocListToBytes and BytesToDocList build on that pair by storing
 * each document as a 4-byte length followed by its tagged buffer. The file also parses strings
 * into typed values through reflection, and it round-trips BitArray objects through a shared
 * formatter whose binder accepts no other type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Serialization;
using Zendarel.Index;
using System.Net;
using System.Reflection;
using System.Collections;
using Zendarel.SpaceManagement;
using System.Runtime.CompilerServices;

namespace Zendarel.Helpers
{
	/// <summary>
	/// 提供把对象映射到或从互联网格的数据缓冲区的静态方法的类。
	/// </summary>
	public static class ObjectConverter
	{
		/// <summary>
		/// 把对象转化为互联网格缓冲区。
		/// </summary>
		/// <param name="value">对象。</param>
		/// <returns>存储数据的互联网格缓冲区。</returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static byte[] ObjectToBytes(object value)
		{
			// Each call creates a new BinaryFormatter, which is only used when the value falls
			// through to the general object branch.
			return ObjectToBytes(value, new BinaryFormatter());
		}

		/// <summary>
		/// 把对象转化为互联网格缓冲区。
		/// </summary>
		/// <param name="value">对象。</param>
		/// <returns>存储数据的互联网格缓冲区。</returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static byte[] ObjectToBytes(object value, IFormatter formatter)
		{
			byte[] buffer;
			// The first byte written is always the tag. No length is stored, so the payload runs
			// to the end of the buffer and readers derive element counts from its size.
			using (MemoryStream mem = new MemoryStream())
			{
				// The checks run in order and the first match wins. A null value produces a
				// one-byte buffer holding only the Null tag.
				if (value == null)
				{
					mem.WriteByte((byte)ValueType.Null);
				}
				else if (value is string)
				{
					mem.WriteByte((byte)ValueType.String);
					// The string is written as UTF-8 with no terminator, so an empty string yields
					// just the tag byte.
					byte[] array = Encoding.UTF8.GetBytes((string)value);
					mem.Write(array, 0, array.Length);
				}
				else if (value is char)
				{
					mem.WriteByte((byte)ValueType.Char);
					byte[] array = Encoding.UTF8.GetBytes(new char[] { (char)value });
					mem.Write(array, 0, array.Length);
				}
				else if (value is byte[])
				{
					mem.WriteByte((byte)ValueType.Bytes);
					byte[] array = (value as byte[]);
					mem.Write(array, 0, array.Length);
				}
				else if (value is byte)
				{
					mem.WriteByte((byte)ValueType.Byte);
					mem.WriteByte((byte)value);
				}
				else if (value is double[])
				{
					mem.WriteByte((byte)ValueType.Doubles);
					double[] array = (value as double[]);
					// Each element is written as its 8 BitConverter bytes in machine byte order,
					// back to back; an array of 3 doubles gives 1 + 24 = 25 bytes.
					foreach (var int64Value in array)
						mem.Write(BitConverter.GetBytes(int64Value), 0, 8);
				}
				else if (value is double)
				{
					mem.WriteByte((byte)ValueType.Double);
					byte[] data = BitConverter.GetBytes((double)value);
					mem.Write(data, 0, data.Length);
				}
				else if (value is float[])
				{
					mem.WriteByte((byte)ValueType.Floats);
					float[] array = (value as float[]);
					foreach (var floatValue in array)
						mem.Write(BitConverter.GetBytes(floatValue), 0, 4);
				}
				else if (value is float)
				{
					mem.WriteByte((byte)ValueType.Float);
					byte[] data = BitConverter.GetBytes((float)value);
					mem.Write(data, 0, data.Length);
				}
				else if (value is int[])
				{
					mem.WriteByte((byte)ValueType.Ints);
					int[] array = (value as int[]);
					foreach (var floatValue in array)
						mem.Write(BitConverter.GetBytes(floatValue), 0, 4);
				}
				else if (value is int)
				{
					mem.WriteByte((byte)ValueType.Int);
					byte[] data = BitConverter.GetBytes((int)value);
					mem.Write(data, 0, data.Length);
				}
				else if (value is uint[])
				{
					mem.WriteByte((byte)ValueType.UInts);
					uint[] array = (value as uint[]);
					foreach (var floatValue in array)
						mem.Write(BitConverter.GetBytes(floatValue), 0, 4);
				}
				else if (value is uint)
				{
					mem.WriteByte((byte)ValueType.UInt);
					byte[] data = BitConverter.GetBytes((uint)value);
					mem.Write(data, 0, data.Length);
				}
				else if (value is long[])
				{
					mem.WriteByte((byte)ValueType.Longs);
					long[] array = (value as long[]);
					foreach (var floatValue in array)
						mem.Write(BitConverter.GetBytes(floatValue), 0, 8);
				}
				else if (value is long)
				{
					mem.WriteByte((byte)ValueType.Long);
					byte[] data = BitConverter.GetBytes((long)value);
					mem.Write(data, 0, data.Length);
				}
				else if (value is ulong[])
				{
					mem.WriteByte((byte)ValueType.ULongs);
					ulong[] array = (value as ulong[]);
					foreach (var floatValue in array)
						mem.Write(BitConverter.GetBytes(floatValue), 0, 8);
				}
				else if (value is ulong)
				{
					mem.WriteByte((byte)ValueType.ULong);
					byte[] data = BitConverter.GetBytes((ulong)value);
					mem.Write(data, 0, data.Length);
				}
				else if (value is short[])
				{
					// Shorts and ushorts take 2 bytes per element; ints, uints and floats take 4;
					// longs, ulongs and doubles take 8. BytesToObject divides the payload by the
					// same widths.
					mem.WriteByte((byte)ValueType.Shorts);
					short[] array = (value as short[]);
					foreach (var floatValue in array)
						mem.Write(BitConverter.GetBytes(floatValue), 0, 2);
				}
				else if (value is short)
				{
					mem.WriteByte((byte)ValueType.Short);
					byte[] data = BitConverter.GetBytes((short)value);
					mem.Write(data, 0, data.Length);
				}
				else if (value is ushort[])
				{
					mem.WriteByte((byte)ValueType.UShorts);
					ushort[] array = (value as ushort[]);
					foreach (var floatValue in array)
						mem.Write(BitConverter.GetBytes(floatValue), 0, 2);
				}
				else if (value is ushort)
				{
					mem.WriteByte((byte)ValueType.UShort);
					byte[] data = BitConverter.GetBytes((ushort)value);
					mem.Write(data, 0, data.Length);
				}
				else if (value is DateTime)
				{
					mem.WriteByte((byte)ValueType.DateTime);
					// Only the tick count is stored, so the DateTime that BytesToObject rebuilds
					// has Kind Unspecified whatever the Kind was here.
					byte[] data = BitConverter.GetBytes(((DateTime)value).Ticks);
					mem.Write(data, 0, data.Length);
				}
				else if (value is ISpaceBlock)
				{
					// A space block is stored only as its 8-byte Position, and BytesToObject
					// rebuilds it as a BlockShell from that number.
					mem.WriteByte((byte)ValueType.Pointer);
					ISpaceBlock pointer = (value as ISpaceBlock);
					mem.Write(BitConverter.GetBytes(pointer.Position), 0, 8);
				}
				else if (value is ISpaceBlock[])
				{
					mem.WriteByte((byte)ValueType.Pointers);
					ISpaceBlock[] pointers = (value as ISpaceBlock[]);
					foreach (var pointer in pointers)
						mem.Write(BitConverter.GetBytes(pointer.Position), 0, 8);
				}
				else if (value is TimeSpan)
				{
					mem.WriteByte((byte)ValueType.TimeSpan);
					byte[] data = BitConverter.GetBytes(((TimeSpan)value).Ticks);
					mem.Write(data, 0, data.Length);
				}
				else if (value is TimeSpan[])
				{
					mem.WriteByte((byte)ValueType.TimeSpans);
					TimeSpan[] timeSpans = (value as TimeSpan[]);
					foreach (var timeSpan in timeSpans)
						mem.Write(BitConverter.GetBytes(timeSpan.Ticks), 0, 8);
				}
				else if (value is IPAddress)
				{
					mem.WriteByte((byte)ValueType.IPAddress);
					byte[] data = ((IPAddress)value).GetAddressBytes();
					mem.Write(data, 0, data.Length);
				}
				else if (value is IPAddress[])
				{
					mem.WriteByte((byte)ValueType.IPAddresses);
					IPAddress[] ipAddresses = (value as IPAddress[]);
					byte[] data;
					// IPv4 and IPv6 addresses have different sizes (4 and 16 bytes), so each one
					// gets a 4-byte length prefix. One IPv4 address yields the tag, the length 4,
					// then its 4 address bytes.
					foreach (var ipAddress in ipAddresses)
					{
						data = ipAddress.GetAddressBytes();
						mem.Write(BitConverter.GetBytes(data.Length), 0, 4);
						mem.Write(data, 0, data.Length);
					}
				}
				else
				{
					// Any other type is serialized by the supplied formatter into a separate
					// stream, and those bytes follow the tag; BinaryFormatter throws for types not
					// marked serializable.
					mem.WriteByte((byte)ValueType.Object);
					using (MemoryStream tempStream = new MemoryStream())
					{
						formatter.Serialize(tempStream, value);
						byte[] data = tempStream.ToArray();
						mem.Write(data, 0, data.Length);
					}
				}
				buffer = mem.ToArray();
			}
			return buffer;
		}

		/// <summary>
		/// 把互联网格缓冲区转化为对象。
		/// </summary>
		/// <param name="data">存储数据的互联网格缓冲区。</param>
		/// <returns>对象。</returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static object BytesToObject(byte[] data)
		{
			return BytesToObject(data, new BinaryFormatter());
		}

		/// <summary>
		/// 把互联网格缓冲区转化为对象。
		/// </summary>
		/// <param name="data">存储数据的互联网格缓冲区。</param>
		/// <returns>对象。</returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static object BytesToObject(byte[] data, IFormatter formatter)
		{
			// The first byte selects the case and the rest is copied into buffer. An empty array
			// throws here, and a buffer holding just the tag gives an empty payload.
			ValueType type = (ValueType)data[0];
			byte[] buffer = new byte[data.Length - 1];
			Array.Copy(data, 1, buffer, 0, buffer.Length);
			object value = null;
			switch (type)
			{
				case ValueType.Null:
					value = null;
					break;
				case ValueType.Bytes:
					value = buffer;
					break;
				case ValueType.Byte:
					// Scalar cases read from offset 0 and throw if the payload is shorter than the
					// type's width.
					value = buffer[0];
					break;
				case ValueType.Doubles:
					// Array lengths come from integer division of the payload size, so a trailing
					// partial element is dropped: 17 payload bytes give 2 doubles and the last
					// byte is ignored.
					double[] doubles = new double[buffer.Length / 8];
					for (int i = 0; i < doubles.Length; i++)
						doubles[i] = BitConverter.ToDouble(buffer, i * 8);
					value = doubles;
					break;
				case ValueType.Double:
					value = BitConverter.ToDouble(buffer, 0);
					break;
				case ValueType.Floats:
					float[] floats = new float[buffer.Length / 4];
					for (int i = 0; i < floats.Length; i++)
						floats[i] = (float)BitConverter.ToSingle(buffer, i * 4);
					value = floats;
					break;
				case ValueType.Float:
					value = BitConverter.ToSingle(buffer, 0);
					break;
				case ValueType.Ints:
					int[] ints = new int[buffer.Length / 4];
					for (int i = 0; i < ints.Length; i++)
						ints[i] = BitConverter.ToInt32(buffer, i * 4);
					value = ints;
					break;
				case ValueType.Int:
					value = BitConverter.ToInt32(buffer, 0);
					break;
				case ValueType.Longs:
					long[] longs = new long[buffer.Length / 8];
					for (int i = 0; i < longs.Length; i++)
						longs[i] = BitConverter.ToInt64(buffer, i * 8);
					value = longs;
					break;
				case ValueType.Long:
					value = BitConverter.ToInt64(buffer, 0);
					break;
				case ValueType.Object:
					// The whole payload goes to the formatter, which must be able to read what the
					// formatter in ObjectToBytes wrote for this value.
					using (MemoryStream mem = new MemoryStream(buffer))
						value = formatter.Deserialize(mem);
					break;
				case ValueType.Shorts:
					short[] shorts = new short[buffer.Length / 2];
					for (int i = 0; i < shorts.Length; i++)
						shorts[i] = BitConverter.ToInt16(buffer, i * 2);
					value = shorts;
					break;
				case ValueType.Short:
					value = BitConverter.ToInt16(buffer, 0);
					break;
				case ValueType.String:
					value = Encoding.UTF8.GetString(buffer);
					break;
				case ValueType.Char:
					// Only the first decoded char is returned, and an empty payload makes the
					// index throw.
					value = Encoding.UTF8.GetChars(buffer)[0];
					break;
				case ValueType.UInts:
					uint[] uints = new uint[buffer.Length / 4];
					for (int i = 0; i < uints.Length; i++)
						uints[i] = BitConverter.ToUInt32(buffer, i * 4);
					value = uints;
					break;
				case ValueType.UInt:
					value = BitConverter.ToUInt32(buffer, 0);
					break;
				case ValueType.ULongs:
					ulong[] ulongs = new ulong[buffer.Length / 8];
					for (int i = 0; i < ulongs.Length; i++)
						ulongs[i] = BitConverter.ToUInt64(buffer, i * 8);
					value = ulongs;
					break;
				case ValueType.ULong:
					value = BitConverter.ToUInt64(buffer, 0);
					break;
				case ValueType.UShorts:
					ushort[] ushorts = new ushort[buffer.Length / 2];
					for (int i = 0; i < ushorts.Length; i++)
						ushorts[i] = BitConverter.ToUInt16(buffer, i * 2);
					value = ushorts;
					break;
				case ValueType.UShort:
					value = BitConverter.ToUInt16(buffer, 0);
					break;
				case ValueType.DateTime:
					value = new DateTime(BitConverter.ToInt64(buffer, 0));
					break;
				case ValueType.Pointer:
					value = new BlockShell(BitConverter.ToInt64(buffer, 0));
					break;
				case ValueType.Pointers:
					// The result is typed ISpaceBlock[] whatever the element type of the array
					// that was written, and each entry is a new BlockShell.
					ISpaceBlock[] pointers = new ISpaceBlock[buffer.Length / 8];
					for (int i = 0; i < pointers.Length; i++)
						pointers[i] = new BlockShell(BitConverter.ToInt64(buffer, i * 8));
					value = pointers;
					break;
				case ValueType.TimeSpan:
					value = new TimeSpan(BitConverter.ToInt64(buffer, 0));
					break;
				case ValueType.TimeSpans:
					TimeSpan[] timeSpans = new TimeSpan[buffer.Length / 8];
					for (int i = 0; i < timeSpans.Length; i++)
						timeSpans[i] = new TimeSpan(BitConverter.ToInt64(buffer, i * 8));
					value = timeSpans;
					break;
				case ValueType.IPAddress:
					// IPAddress accepts the 4-byte or 16-byte payload written above and throws for
					// other lengths.
					value = new IPAddress(buffer);
					break;
				case ValueType.IPAddresses:
					List<IPAddress> ipAddresses = new List<IPAddress>();
					// The loop walks the length-prefixed entries, advancing i by 4 plus each
					// length. An IPv4 entry ends at 8 and a following IPv6 entry ends at 28, which
					// equals the payload size and stops the loop.
					for (int i = 0; i < buffer.Length; )
					{
						int length = BitConverter.ToInt32(buffer, i);
						i += 4;
						byte[] ipData = new byte[length];
						Array.Copy(buffer, i, ipData, 0, ipData.Length);
						i += length;
						ipAddresses.Add(new IPAddress(ipData));
					}
					value = ipAddresses.ToArray();
					break;
				// Unknown tags return null, the same result as the Null tag, so callers cannot
				// tell the two apart.
				default:
					value = null;
					break;
			}
			return value;
		}

		/// <summary>
		/// 把互联网格缓冲区转化为文件列表。
		/// </summary>
		/// <param name="data">存储数据的互联网格缓冲区。</param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static List<IndexDocInfo> BytesToDocList(byte[] data, IFormatter formatter)
		{
			// Reads the layout written by DocListToBytes: a 4-byte length, then that many bytes of
			// tagged buffer decoded by BytesToObject, repeated.
			List<IndexDocInfo> files = new List<IndexDocInfo>();
			using (MemoryStream mem = new MemoryStream(data))
			{
				IndexDocInfo temp;
				byte[] bytes4 = new byte[4];
				// The loop ends when Read returns 0 at the end of the stream, so an empty data
				// array gives an empty list.
				while (mem.Read(bytes4, 0, 4) > 0)
				{
					int length = BitConverter.ToInt32(bytes4, 0);
					byte[] tempBytes = new byte[length];
					mem.Read(tempBytes, 0, tempBytes.Length);
					// An entry that decodes to anything other than IndexDocInfo is added as null
					// by the as cast.
					temp = BytesToObject(
						tempBytes, formatter) as IndexDocInfo;
					files.Add(temp);
				}
			}
			return files;
		}

		/// <summary>
		/// 把文件列表转换为互联网格缓冲区。
		/// </summary>
		/// <param name="docList">文件列表。</param>
		/// <param name="formatter">格式化程序。</param>
		/// <returns>存储着相关信息的互联网格缓冲区。</returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static byte[] DocListToBytes(List<IndexDocInfo> docList, IFormatter formatter)
		{
			byte[] buffer;
			using (MemoryStream mem = new MemoryStream())
			{
				// Each document is prefixed with the length of its tagged buffer; two documents of
				// 50 and 60 bytes give 4 + 50 + 4 + 60 = 118 bytes. A null entry is written as a
				// one-byte Null buffer and reads back as null.
				foreach (var doc in docList)
				{
					byte[] bytes = ObjectToBytes(
						doc, formatter);
					mem.Write(BitConverter.GetBytes(bytes.Length), 0, 4);
					mem.Write(bytes, 0, bytes.Length);
				}
				buffer = mem.ToArray();
			}
			return buffer;
		}

		/// <summary>
		/// 解析字符串表示的数据为具体类型数据。
		/// </summary>
		/// <param name="type">类型。</param>
		/// <param name="value">字符串。</param>
		/// <returns>具体类型数据。</returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static object ParseValue(Type type, string value)
		{
			// A string is returned unchanged and a Uri is built with its constructor. Every other
			// type needs a public static Parse(string), found by reflection and invoked with no
			// instance; for example, typeof(int) with "42" returns a boxed 42.
			if (type == typeof(string))
				return value;
			if (type == typeof(Uri))
				return new Uri(value);
			// If the type has no such method, GetMethod returns null and the Invoke line throws
			// NullReferenceException; exceptions from Parse itself arrive wrapped in
			// TargetInvocationException.
			MethodInfo parseMethod = type.GetMethod("Parse", new Type[] { typeof(string) });
			return parseMethod.Invoke(null, new object[] { value });
		}

		/// <summary>
		/// One static formatter serves both BitArray methods, and its binder limits what
		/// BufferToBitArray can rebuild.
		/// </summary>
		private static BinaryFormatter mBitArraySaveFormat = new BinaryFormatter() { Binder = new BitArrayBinder() };

		/// <summary>
		/// 把位数组转化为字节数组。
		/// </summary>
		/// <param name="array">位数组对象。</param>
		/// <returns>数据缓冲区。</returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static byte[] BitArrayToBuffer(BitArray array)
		{
			using (MemoryStream mem = new MemoryStream())
			{
				mBitArraySaveFormat.Serialize(mem, array);
				return mem.ToArray();
			}
		}

		/// <summary>
		/// 把字节数组转化为位数组。
		/// </summary>
		/// <param name="buffer">数据缓冲区。</param>
		/// <returns>位数组对象。</returns>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static BitArray BufferToBitArray(byte[] buffer)
		{
			using (MemoryStream mem = new MemoryStream(buffer))
			{
				// The binder throws SerializationException if the stream names any type other than
				// BitArray, so such a buffer fails here rather than returning another object.
				object obj = mBitArraySaveFormat.Deserialize(mem);
				return (BitArray)obj;
			}
		}

		/// <summary>
		/// 只允许反序列化位数组的类型绑定器。
		/// </summary>
		private sealed class BitArrayBinder : SerializationBinder
		{
			/// <summary>
			/// The assembly name is ignored and only the full type name is compared; any mismatch
			/// throws, with that name as the message.
			/// </summary>
			public override Type BindToType(string assemblyName, string typeName)
			{
				if (typeName == typeof(BitArray).FullName)
					return typeof(BitArray);
				throw new SerializationException(typeName);
			}
		}
	}
}
