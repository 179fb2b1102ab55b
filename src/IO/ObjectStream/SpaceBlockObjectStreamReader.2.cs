/*
 * Reads back objects from a storage block laid out as a 4-byte object count, a 4-byte data length
 * and then a run of records. Each record is a 4-byte length followed by that many bytes of
 * serialized object, decoded through the given formatter. The reader walks the records with a
 * single forward offset. Peek checks whether another record follows, Read consumes one, and
 * ReadToEnd repeats both until Peek fails.
 */
namespace Zendarel.IO.ObjectStream
{
	using System;
	using System.Collections;
	using System.Runtime.Serialization;
	
	using Zendarel.Helpers;
	using Zendarel.SpaceManagement;

	/// <summary>
    /// <see cref="SpaceBlockObjectStreamWriter"/> 的读对象
	/// </summary>
	internal class SpaceBlockObjectStreamReader : IObjectStreamReader
	{
		private ISpaceBlock block;              //用于存储数据的存储块
		
		private int count;                      //当前SpaceBlock中对象的个数
		private int currentDataLength;          //当前数据所占内存区的字节数
		private int offset;                     //当前读偏移量, =正在使用容量+8(count实体+currentDataLength实体)
		private IFormatter formatter;           //用于对象的格式化
		
		/// <summary>
		/// 用一个SpaceBlock对象的实体作为参数并构造一个 SpaceBlockObjectStreamReader 对象
		/// </summary>
		/// <param name="block">具体的<see cref="ISpaceBlock"/>对象</param>
		/// <param name="formatter">用于序列化对象的转换器</param>
		public SpaceBlockObjectStreamReader(ISpaceBlock block, IFormatter formatter)
		{
			this.block = block;
			// Both header integers are read with BitConverter, so they use the machine's byte
			// order.
			this.count = BitConverter.ToInt32(this.block.GetData(0, 4), 0);
			this.currentDataLength = BitConverter.ToInt32(this.block.GetData(4, 4), 0);
			this.offset = 8;
			this.formatter = formatter;
		}
		
		/// <summary>
		/// 获取实际存储写入数据的内存区
		/// </summary>
		public byte[] Buffer
		{
			get { return this.block.GetData(); }
		}
		
		/// <summary>
		/// 获取存储块中的对象个数
		/// </summary>
		public int Length
		{
			get { return this.count; }
		}
		
		/// <summary>
		/// 判断是否下一个是否可以读取 
		/// </summary>
		/// <returns></returns>
		public bool Peek()
		{
		    // A record length of zero, or too few bytes left for one, ends the stream, and
		    // ReadToEnd stops there.
		    if (this.offset + 4 < this.block.Header.Size)
			{
				// Only the first 4 bytes of the returned data are decoded, as the next record's
				// length.
				int len = BitConverter.ToInt32(this.block.GetData(this.offset), 0);
				return len > 0;
			}
			return false;
		}
		
		/// <summary>
		/// 读对象
		/// </summary>
		/// <returns>对象</returns>
		public object Read()
		{
			// Read does not call Peek first; callers check Peek beforehand. For example, at offset
			// 8 a record of length 20 occupies bytes 12 to 31, and offset moves to 32.
			int len = BitConverter.ToInt32(this.block.GetData(offset, 4), 0);
			this.offset += 4;
			byte[] buf = this.block.GetData(this.offset, len); //buf就是需要被反序列化的对象
			this.offset += len;
			object ret = ObjectConverter.BytesToObject(buf, formatter);
			return ret;
		}
		
		/// <summary>
		/// 读出剩余的对象
		/// </summary>
		/// <returns>剩余的对象数组</returns>
		public object[] ReadToEnd()
		{
			ArrayList ret = new ArrayList();
			while (Peek())
				ret.Add(Read());
			
			return ret.ToArray();
		}
		
		/// <summary>
		/// 关闭该输入流
		/// </summary>
		public void Close()
		{
			// Sets the counters to -1; the block itself stays referenced until Dispose.
			this.offset = -1;
			this.count = -1;
			this.currentDataLength = -1;
			this.formatter = null;
		}
		
		/// <summary>
		/// 关闭该输入流并释放所引用的存储块
		/// </summary>
		public void Dispose()
		{
			this.Close();
			this.block = null;
		}
	}
}
