/*
 * Appends serialized objects to a space block as length-prefixed records after an 8-byte header
 * that holds the object count and the total record bytes. The constructor either writes a zeroed
 * header to an unused block or reads both header values back, then places the write offset after
 * the existing records. Write only updates the in-memory count and length, so Flush must run
 * before the header matches the records. A negative Write result reports how much more capacity is
 * needed.
 */
namespace Zendarel.IO.ObjectStream
{
	using System;
	using System.Runtime.Serialization;
	
	using Zendarel.Helpers;
	using Zendarel.SpaceManagement;

	/// <summary>
	/// <see cref="ISpaceBlock"/>对象的引用覆盖对象输出流
	/// </summary>
	/// <remarks>数据格式为：ISpaceBlock的前4个字节是以int表示的对象个数，
	/// 随后4个字节是以int表示的所有已写入对象占用的字节数；从第8个字节开始，
	/// 每一个对象均由头部4字节的对象序列化之后的byte[]数组的长度后跟对象序列化之后的byte[]数组组成。</remarks>
	internal class SpaceBlockObjectStreamWriter : IObjectStreamWriter
	{
		private ISpaceBlock block;              //用于存储数据的存储块
		private IFormatter formatter;           //用于格式化对象
		
		private int count;                      //当前SpaceBlock中对象的个数
		private int currentDataLength;          //当前数据占用的空间大小(字节)
		/// <summary>
		/// While open this equals 8 plus currentDataLength; -1 marks a closed writer.
		/// </summary>
		private int offset;                     //下一个写偏移量, =正在使用容量+8(count实体+currentDataLength实体), first is 8
		
		/// <summary>
		/// 用一个SpaceBlock对象作为对象输出流的实体和一个格式化方式构造一个 SpaceBlockObjectStreamWriter对象
		/// </summary>
		/// <param name="block">具体的<see cref="ISpaceBlock"/>对象</param>
		/// <param name="formatter">序列化对象的串行器对象</param>
		public SpaceBlockObjectStreamWriter(ISpaceBlock block, IFormatter formatter)
		{
			this.block = block;
			this.formatter = formatter;

			// A header size of zero is treated as a fresh block, and Flush writes a zero count and
			// length so later readers find a valid header.
			if (this.block.Header.Size == 0)//说明block还没有用过
			{
				this.count = 0;
				this.currentDataLength = 0;
				Flush();
			}
			else
			{
				//初始化count和currentDataLength
				this.count = BitConverter.ToInt32(this.block.GetData(0, 4), 0);
				this.currentDataLength = BitConverter.ToInt32(this.block.GetData(4, 4), 0);
			}
			this.offset = this.currentDataLength + 8;
		}
		
		/// <summary>
		/// 获取实际存储写入数据的内存区
		/// </summary>
		public byte[] Buffer
		{
			get { return this.block.GetData(); }
		}
		
		/// <summary>
		/// 获取已写入的对象个数
		/// </summary>
		public int Length
		{
			get { return this.count; }
		}
		
		/// <summary>
		/// 清空该对象实际指向的 ISpaceBlock 实例中的所有内容
		/// </summary>
		public void Clear()
		{
			this.block.SetData(new byte[0]);
			this.count = this.currentDataLength = 0;
			this.offset = 8;
		}
		
		/// <summary>
		/// 写入对象
		/// </summary>
		/// <param name="value">本次要写入的对象</param>
		/// <returns>正值:已经写入的字节数, 负值:BUFFER实际需要扩充的字节数</returns>
		public int Write(object value)
		{
		    byte[] buf = ObjectConverter.ObjectToBytes(value, formatter);

		    // A record needs 4 bytes for its length prefix plus the payload; e.g. offset 8, a
		    // 20-byte payload and capacity 30 need 32 bytes, so this fails and returns
		    // -(8+20+12-30) = -10.
		    if (this.offset + buf.Length + 4 <= this.block.Header.Capacity)//数据区剩余足够空间
			{
				this.block.SetData(BitConverter.GetBytes(buf.Length), this.offset);
				this.offset += 4;
				this.block.SetData(buf, this.offset);
				this.offset += buf.Length;
				this.count ++;
				// The header stored on the block stays stale until Flush.
				this.currentDataLength += 4 + buf.Length;
				// The returned count excludes the 4-byte prefix.
				return buf.Length;
			}
            //存储容量需求超过实际申请的存储空间时，返回负数，这将在底层引发存储扩充
			return -(this.offset + buf.Length + 12 - this.block.Header.Capacity);
		}
		
		/// <summary>
		/// 将实际位置指针刷新为目前最新位置
		/// </summary>
		public void Flush()
		{
			this.block.SetData(BitConverter.GetBytes(this.count), 0);
			this.block.SetData(BitConverter.GetBytes(this.currentDataLength), 4);
			this.block.Flush();
		}
		
		/// <summary>
		/// 关闭该输出流，释放对象所引用的资源
		/// </summary>
		public void Close()
		{
			// Offset -1 is set below, so repeated Close calls do nothing.
			if (this.offset == -1)
				return;
			this.Flush();
			this.offset = -1;
			this.count = -1;
			this.currentDataLength = -1;
			this.formatter = null;
		}
		
		/// <summary>
		/// 关闭该输出流并释放所引用的存储块
		/// </summary>
		public void Dispose()
		{
		    this.Close();
			this.block = null;
		}
	}
}
