using System;
using System.Collections;
using System.Runtime.Serialization;

using Zendarel.Helpers;
using Zendarel.SpaceManagement;

namespace Zendarel.IO.ObjectStream
{
	/// <summary>
	/// 专用于空间块的基于对象的读取操作的流类。
	/// </summary>
	internal class SpaceBlockObjectStreamReader : IObjectStreamReader, IDisposable
	{
		#region 字段

		/// <summary>
		/// 数据所存储的空间块对象。
		/// </summary>
		private ISpaceBlock _block;

		/// <summary>
		/// 对象的实例数量。
		/// </summary>
		private int _length;

		/// <summary>
		/// 对象数据的总大小。
		/// </summary>
		private int _dataSize;

		/// <summary>
		/// 指针位置。
		/// </summary>
		private int _position;

		/// <summary>
		/// 序列化对象的指令对象。
		/// </summary>
		private IFormatter _formatter;

		#endregion 字段

		#region 构造

		/// <summary>
		/// 使用指定的空间块和序列化指令对象初始化 SpaceBlockObjectStreamReader 类的新实例。
		/// </summary>
		/// <param name="block">数据所存储的空间块对象。</param>
		/// <param name="formatter">序列化对象的指令对象。</param>
		public SpaceBlockObjectStreamReader( ISpaceBlock block, IFormatter formatter )
		{
			_block = block;
			// Block layout: bytes 0–3 hold the object count and 4–7 the total record size. Records
			// start at offset 8, each a 4-byte length followed by that many payload bytes.
			_length = BitConverter.ToInt32( _block.GetData( 0, 4 ), 0 );
			_dataSize = BitConverter.ToInt32( _block.GetData( 4, 4 ), 0 );
			_position = 8;
			_formatter = formatter;
		}

		#endregion 构造

		#region 公开接口

		/// <summary>
		/// 获取当前流的数据缓冲区。
		/// </summary>
		/// <value>流的数据缓冲区。</value>
		public byte[] Buffer
		{
			get
			{
				return _block.GetData();
			}
		}

		/// <summary>
		/// 对象的实例数量。
		/// </summary>
		/// <value>对象的实例数量。</value>
		public int Length
		{
			get
			{
				return _length;
			}
		}

		/// <summary>
		/// 测试下一位置的对象是否存在。
		/// </summary>
		/// <returns>存在为true，不存在为false。</returns>
		public bool Peek()
		{
			// More than four bytes must remain past the pointer. A zero or negative length prefix
			// counts as the end of data.
			if( _position + 4 < _block.Header.Size )
			{
				int buffer_len = BitConverter.ToInt32( _block.GetData( _position ), 0 );
				return buffer_len > 0;
			}
			return false;
		}

		/// <summary>
		/// 从指针位置读取一建数据。
		/// </summary>
		/// <returns>读取的对象。</returns>
		public object Read()
		{
			// This does not check Peek first, so callers must confirm a record exists before
			// reading.
			int buffer_len = BitConverter.ToInt32( _block.GetData( _position, 4 ), 0 );
			_position += 4;
			byte[] buffer = _block.GetData( _position, buffer_len );
			_position += buffer_len;

			return ObjectConverter.BytesToObject( buffer, _formatter );
		}

		/// <summary>
		/// 从指针位置读取剩下的数据，并以最佳大小的对象数组返回。
		/// </summary>
		/// <returns>读取的对象数组。</returns>
		public object[] ReadToEnd()
		{
			ArrayList list = new ArrayList();
			// Stops at the first non-positive length prefix or when the block runs out.
			while( Peek() )
			{
				list.Add( this.Read() );
			}
			return list.ToArray();
		}

		/// <summary>
		/// 关闭当前流。
		/// </summary>
		public void Close()
		{
			// Fields become -1 but the block is kept; only Dispose drops it.
			_position = -1;
			_length = -1;
			_dataSize = -1;
			_formatter = null;
		}

		#region IDisposable 成员

		/// <summary>
		/// 释放由所有 SpaceBlockObjectStream 使用的任何未托管资源，并可选择性地释放托管资源。
		/// </summary>
		public void Dispose()
		{
			Close();
			_block = null;
		}

		#endregion IDisposable 成员

		#endregion 公开接口
	}
}
