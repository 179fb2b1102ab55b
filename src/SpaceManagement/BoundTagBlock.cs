/*
 * Manages one block of space inside a shared stream: a fixed-size header at the block's position,
 * followed by its data area. Blocks are linked to their neighbours through Left and Right, in the
 * order of their stream positions. Split carves a new free block off the tail of this block, and
 * Merge absorbs the adjacent right-hand block. Each stream access locks the shared stream and
 * seeks relative to the stream's current position. Header changes made through Size, Merge and
 * Split stay in memory until Flush writes them back.
 */
using System;
using System.Text;
using System.IO;

namespace Zendarel.SpaceManagement
{
	/// <summary>
	/// 空间块实例类信息
	/// </summary>
	internal sealed class BoundTagBlock : ISpaceBlock, IComparable
	{
		/// <summary>
		/// Split hands this same stream to the blocks it creates, so every access locks on it.
		/// </summary>
		Stream mStream = null;
		BoundTagBlockHead mHead;
		long mPosition = 0;

		/// <summary>
		/// mNext is the right-hand neighbour and is exposed as Right.
		/// </summary>
		BoundTagBlock mLeft, mNext;

		internal BoundTagBlock(System.IO.Stream s, long pos)
		{
			mStream = null;
			mHead = null;
			mPosition = 0;

			mPosition = pos;
			mStream = s;
			LoadHead();
		}

		void LoadHead()
		{
			byte[] hd = new byte[BoundTagBlockHead.HeadSize];
			long space = 0;
			lock (mStream)
			{
				// The offset from the current position to the target makes this relative seek land
				// exactly on mPosition.
				space = mPosition - mStream.Position;
				mStream.Seek(space, SeekOrigin.Current);
				mStream.Read(hd, 0, hd.Length);
			}
			mHead = new BoundTagBlockHead(hd);
		}

		public ISpaceBlockHead Header
		{
			get { return mHead; }
			set { mHead = value as BoundTagBlockHead; }
		}

		public long Position
		{
			get { return mPosition; }
		}

		public BoundTagBlock Left
		{
			get { return mLeft; }
			set	{ mLeft = value; }
		}

		public BoundTagBlock Right
		{
			get { return mNext; }
			set	{ mNext = value; }
		}

		internal void Merge(BoundTagBlock block)
		{
			System.Diagnostics.Debug.Assert(block.mLeft == this,"两属性块不邻接");

			// The two blocks must be contiguous. For example, a block at position 100 with size 50
			// can only absorb a block at position 150.
			if (mPosition + mHead.BlockSize == block.mPosition)
			{
				mHead.BlockSize += block.mHead.BlockSize;
				mNext = block.mNext;

				if (block.mNext != null)
				{
					block.mNext.mLeft = this;
				}

				block.mLeft = block.mNext = null;
			}
			else
			{
				throw new ArgumentOutOfRangeException("块位置错误");
			}
		}

		internal BoundTagBlock Split(int size)
		{
			// The requested data size plus one header must be strictly smaller than this block, so
			// this block keeps some space.
			if (!(size + BoundTagBlockHead.HeadSize < mHead.BlockSize))
			{
				throw new ArgumentOutOfRangeException("分割块大小错误");
			}

			BoundTagBlockHead addHead = new BoundTagBlockHead();
			addHead.BlockSize = size + BoundTagBlockHead.HeadSize;
			addHead.Used = false;

			byte[] bs = addHead.GetBytes();

			// The new block is taken from the end of this block. For example, if this block is at
			// 0 with size 100 and the new block needs 40, the new block starts at 60 and this
			// block shrinks to 60.
			long addPostion = mPosition + mHead.BlockSize - addHead.BlockSize;
			mHead.BlockSize -= addHead.BlockSize;

			long space = 0;
			lock (mStream)
			{
				space = addPostion - mStream.Position;
				mStream.Seek(space, SeekOrigin.Current);
				mStream.Write(bs, 0, bs.Length);
			}

			// The constructor reads back the header that was just written, so the new block's
			// header matches what is on the stream.
			BoundTagBlock add = new BoundTagBlock(mStream, addPostion);

			add.mLeft = this;
			add.mNext = mNext;

			if (mNext != null)
			{
				mNext.mLeft = add;
			}

			mNext = add;

			return add;
		}

		public void SetData(byte[] data)
		{
			if (mHead.Disposed)
			{
				throw new Exception("空间块已经释放，不能进行操作");
			}

			if (data.Length > mHead.Capacity)
			{
				throw new ArgumentOutOfRangeException("数据区容量不足");
			}

			// Only the in-memory header records the new size; Flush persists it.
			mHead.Size = data.Length;

			long space = 0;
			lock (mStream)
			{
				space = mPosition - mStream.Position + BoundTagBlockHead.HeadSize;
				mStream.Seek(space, SeekOrigin.Current);
				mStream.Write(data, 0, data.Length);
			}
		}

		public void SetData(byte[] data, int index)
		{
			if (mHead.Disposed)
			{
				throw new Exception("空间块已经释放，不能进行操作");
			}

			if (data.Length + index > mHead.Capacity)
			{
				throw new ArgumentOutOfRangeException("数据区容量不足");
			}

			// Size only grows, so a write inside the existing data leaves the recorded length
			// unchanged.
			if (mHead.Size < index + data.Length)
			{
				mHead.Size = index + data.Length;
			}

			long space = 0;
			lock (mStream)
			{
				space = mPosition - mStream.Position + index + BoundTagBlockHead.HeadSize;
				mStream.Seek(space, SeekOrigin.Current);
				mStream.Write(data, 0, data.Length);
			}
		}

		public void SetData(byte[] data, int sourceIndex, int index, int length)
		{
			if (mHead.Disposed)
			{
				throw new Exception("空间块已经释放，不能进行操作");
			}

			if (sourceIndex + length > data.Length)
			{
				throw new ArgumentOutOfRangeException("数据溢出");
			}

			if (index + length > mHead.Capacity)
			{
				throw new ArgumentOutOfRangeException("数据区容量不足");
			}

			if (mHead.Size < index + length)
			{
				mHead.Size = index + length;
			}

			long space = 0;
			lock (mStream)
			{
				space = mPosition - mStream.Position + index + BoundTagBlockHead.HeadSize;
				mStream.Seek(space, SeekOrigin.Current);
				mStream.Write(data, sourceIndex, length);
			}
		}

		public byte[] GetData()
		{
			if (mHead.Disposed)
			{
				throw new Exception("空间块已经释放，不能进行操作");
			}

			if (!mHead.Used)
			{
				throw new Exception("空间不能读取，空间块未使用");
			}

			byte[] data = new byte[mHead.Size];

			long space = 0;
			lock (mStream)
			{
				space = mPosition - mStream.Position + BoundTagBlockHead.HeadSize;
				mStream.Seek(space, SeekOrigin.Current);
				mStream.Read(data, 0, data.Length);
			}

			return data;
		}

		/// <summary>
		/// Reads from index to the end of the recorded data.
		/// </summary>
		public byte[] GetData(int index)
		{
			int length = mHead.Size - index;

			return GetData(index, length);
		}

		public byte[] GetData(int index, int length)
		{
			if (mHead.Disposed)
			{
				throw new Exception("空间块已经释放，不能进行操作");
			}

			if (!mHead.Used)
			{
				throw new Exception("空间不能读取，空间块未使用");
			}

			// The length is clamped to the recorded size. For example, with Size 10, index 4 and
			// length 20, only 6 bytes are read.
			if (index + length > Header.Size)
			{
				length = Header.Size - index;
			}

			byte[] data = new byte[length];

			long space = 0;
			lock (mStream)
			{
				space = mPosition - mStream.Position + BoundTagBlockHead.HeadSize + index;
				mStream.Seek(space, SeekOrigin.Current);
				mStream.Read(data, 0, data.Length);
			}

			return data;
		}

		public int CompareTo(object obj)
		{
			// Orders blocks by their stream position.
			return mPosition.CompareTo((obj as BoundTagBlock).mPosition);
		}

		public void Flush()
		{
			// The header is written only when it has changed, and the flag is then cleared so
			// repeated flushes do nothing.
			if (mHead.Modified)
			{
				byte[] data = mHead.GetBytes();

				lock (mStream)
				{
					long pos = mPosition - mStream.Position;
					mStream.Seek(pos, SeekOrigin.Current);
					mStream.Write(data, 0, data.Length);
				}

				mHead.ResetModifyFlag();
			}
		}
	}
}
