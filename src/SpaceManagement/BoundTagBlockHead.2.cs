/*
 * Wraps a 16-byte block header, reading and writing a used flag at byte 0, a 64-bit block size at
 * bytes 1 to 8 and a 32-bit stored size at bytes 9 to 12 with BitConverter. Every setter sets the
 * modified flag, so a caller can persist GetBytes() and then call ResetModifyFlag.
 */
using System;

namespace Zendarel.SpaceManagement
{
	// 已分配存储区块头部，用于描述紧邻它的存储区块及记录其他相关信息
    internal sealed class BoundTagBlockHead : ISpaceBlockHead
	{
		// 头部包含的数据块大小，单位为字节
		internal const int HeadSize = 16;
		// 重要数据
		private byte[] mBytes;
		// 用来判断头部数据是否发生了修改，如果数据发生了修改，则需要重写到缓存
		private bool mModified;
		// 标记对象是否已经被释放
		private bool mDisposed;
		// 用来判断头部数据是否发生了修改，如果数据发生了修改，则需要重写到缓存
		internal bool Modified
		{
			get
			{
				return mModified;
			}
		}
		// 存储区块是否已经被使用
		public bool Used
		{
			get
			{
				// Any byte other than 1, not only 0, reads as unused.
				bool tempUsed = mBytes[0] == 1;
				return tempUsed;
			}
			set
			{
				mBytes[0] = value ? (byte)1 : (byte)0;
				mModified = true;
			}
		}
		// 计算该存储区块的大小(Head 16 Bytes + Block Data)
		public long BlockSize
		{
			get
			{
				long blockSize = System.BitConverter.ToInt64(mBytes, 1);
				return blockSize;
			}
			set
			{
				System.BitConverter.GetBytes(value).CopyTo(mBytes, 1);
				mModified = true;
			}
		}
		// 此存储区块的可用空间大小，单位为字节
		public int Capacity
		{
			get
			{
				// The 16 header bytes are subtracted; for example, a BlockSize of 1040 gives 1024.
				int capacity = (int)(this.BlockSize - BoundTagBlockHead.HeadSize);
				return capacity;
			}
		}
		// 已经存储的数据大小，单位为字节
		public int Size
		{
			get
			{
				int size = System.BitConverter.ToInt32(mBytes, 9);
				return size;
			}
			set
			{
				System.BitConverter.GetBytes(value).CopyTo(mBytes, 9);
				mModified = true;
			}
		}
		// 标记对象是否已经被释放
		public bool Disposed
		{
			get
			{
				return mDisposed;
			}
			set
			{
				mDisposed = value;
			}
		}
		// 初始化一个新创建的存储区块头部
		internal BoundTagBlockHead()
		{
			// BlockSize stays 0 until set, so Capacity on a fresh header is -16.
			mBytes = null;
			mModified = false;
			mDisposed = false;
			// 16 Bytes:
			// 0		1		    9		    13		    16
			// |-1Byte--|-8Bytes----|--4Bytes---|--3Bytes--|
			// | IsUsed | BlockSize | Size      | Unused   |
			mBytes = new byte[BoundTagBlockHead.HeadSize];
			// 默认情况下没有被使用
			mBytes[0] = 0;
			// size
			System.BitConverter.GetBytes(0).CopyTo(mBytes, 9);
		}
		// 重新初始化一个存储区块头部
		internal BoundTagBlockHead(byte[] head)
		{
			mBytes = null;
			mModified = false;
			mDisposed = false;
			// The caller's array is kept by reference, not copied, and needs at least 13 bytes for
			// Size to read.
			mBytes = head;
		}
		// 返回表示存储区块头部的二进制数据
		internal byte[] GetBytes()
		{
			// Returns the live array, so edits made through it do not set Modified.
			return mBytes;
		}
		// 重置修改标记，一般在已经写入缓存后使用
		internal void ResetModifyFlag()
		{
			// Clearing this before the bytes are persisted would hide pending changes.
			mModified = false;
		}
	}
}
