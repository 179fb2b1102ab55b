/*
 * Appends serialized objects to a space block laid out as a 4-byte object count, a 4-byte total
 * record size, then records made of a 4-byte length prefix and the formatter's bytes. The
 * constructor positions the writer after the last record, so writes append. Write updates the
 * block body and the in-memory counts, but only Flush writes the header, so Close or Dispose is
 * needed for the stored counts to match the records.
 */
using System;
using System.Runtime.Serialization;

using Zendarel.Helpers;
using Zendarel.SpaceManagement;

namespace Zendarel.IO.ObjectStream
{
	/// <summary>
	/// 专用于空间块的基于对象的写入操作的流类。
	/// </summary>
	internal class SpaceBlockObjectStreamWriter : IObjectStreamWriter, IDisposable
	{
		#region 字段

		/// <summary>
		/// 数据所存储的空间块对象。
		/// </summary>
		private ISpaceBlock _block;

		/// <summary>
		/// 序列化对象的指令对象。
		/// </summary>
		private IFormatter _formatter;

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

		#endregion 字段

		#region 构造

		/// <summary>
		/// 使用指定的空间块和序列化指令对象初始化 SpaceBlockObjectStreamWriter 类的新实例。
		/// </summary>
		/// <param name="block">数据所存储的空间块对象。</param>
		/// <param name="formatter">序列化对象的指令对象。</param>
		public SpaceBlockObjectStreamWriter( ISpaceBlock block, IFormatter formatter )
		{
			_block = block;
			_formatter = formatter;
			// A block of size zero has no header yet, so Flush writes count 0 and size 0 first.
			if( _block.Header.Size == 0 )
			{
				_length = 0;
				_dataSize = 0;
				this.Flush();
			}
			else
			{
				_length = BitConverter.ToInt32( _block.GetData( 0, 4 ), 0 );
				_dataSize = BitConverter.ToInt32( _block.GetData( 4, 4 ), 0 );
			}
			// Skips the 8 header bytes plus all existing records; a stored size of 30 puts the
			// next record at offset 38.
			_position = _dataSize + 8;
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
		/// 清空当前缓冲区的所有数据。
		/// </summary>
		public void Clear()
		{
			_block.SetData( new byte[ 0 ] );
			_length = _dataSize = 0;
			// The header bytes are written again only on the next Flush.
			_position = 8;
		}

		/// <summary>
		/// 将指定的对象作为一行数据写入当前指针位置。
		/// </summary>
		/// <param name="value">要写入的对象。</param>
		/// <returns>返回写入的字节量。</returns>
		public int Write( object value )
		{
			byte[] buffer = ObjectConverter.ObjectToBytes( value, _formatter );
			// The 4-byte prefix must fit in the capacity along with the payload.
			if( _position + buffer.Length + 4 <= _block.Header.Capacity )
			{
				_block.SetData( BitConverter.GetBytes( buffer.Length ), _position );
				_position += 4;

				_block.SetData( buffer, _position );
				_position += buffer.Length;

				_length++;
				_dataSize += 4 + buffer.Length;

				return buffer.Length;
			}
			else
			{
				// Nothing is written on this path; for example position 8, a 20-byte payload and
				// capacity 30 give -(8 + 20 + 12 - 30) = -10.
				return -( _position + buffer.Length + 12 - _block.Header.Capacity );
			}
		}

		/// <summary>
		/// 立即更新流的数据内容。
		/// </summary>
		public void Flush()
		{
			_block.SetData( BitConverter.GetBytes( _length ), 0 );
			_block.SetData( BitConverter.GetBytes( _dataSize ), 4 );
			_block.Flush();
		}

		/// <summary>
		/// 关闭当前流并写入所有缓冲的数据。
		/// </summary>
		public void Close()
		{
			// A position of -1 marks a closed writer, so a second Close, or the one inside
			// Dispose, does not flush again.
			if( _position == -1 )
				return;
			Flush();
			_position = -1;
			_length = -1;
			_dataSize = -1;
			_formatter = null;
		}

		#region IDisposable 成员

		/// <summary>
		/// 释放由所有 SpaceBlockObjectStreamWriter 使用的任何未托管资源，并可选择性地释放托管资源。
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
