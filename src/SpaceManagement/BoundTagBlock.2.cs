/*
 * Manages one block of a stream-backed storage space: a 16-byte header at the block's position,
 * followed by the block's data. Blocks are chained to their neighbours through Left and Right.
 * Split carves a new block off the end of this one and Merge absorbs the adjacent block to the
 * right, so the chain follows stream order. Every stream access locks the shared stream object and
 * seeks relative to the current stream position. Changes to the header stay in memory until Flush
 * writes them back.
 */
using System.Text;
using System.IO;
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Resources;
using ICSharpCode.SharpZipLib.Zip;
using System.Runtime.Remoting;
using System.Management;
using System.Threading;
using System.Data;
using System.Runtime.Serialization.Formatters.Binary;
using System.Diagnostics;
using System.Security.Principal;

namespace Zendarel.SpaceManagement
{
	/// <summary>
	/// Blocks sort by stream offset through CompareTo.
	/// </summary>
	internal sealed class BoundTagBlock : ISpaceBlock, System.IComparable
	{
		/// <summary>
		/// The stream is shared by all blocks of the chain; it doubles as the lock object for every
		/// seek-and-read or seek-and-write pair.
		/// </summary>
		private System.IO.Stream stream;
		private BoundTagBlockHead head;
		private long position;
		private BoundTagBlock left;
		/// <summary>
		/// Left and Right form a doubly linked chain; Split and Merge keep both directions
		/// consistent.
		/// </summary>
		private BoundTagBlock right;

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal BoundTagBlock(System.IO.Stream s, long pos)
		{
			eoP53YVgQa1lbB0Xy6.eGujxxQN0KjsXHehk2.BxbonfBzpPCFR();
			this.stream = null;
			this.head = null;
			this.position = 0L;
			this.position = pos;
			this.stream = s;
			// ReadHead must run last, because it needs both stream and position already assigned.
			this.ReadHead();
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		private void ReadHead()
		{
			byte[] array = new byte[16];
			long num;
			bool flag = false;
			System.IO.Stream stream = default(System.IO.Stream);
			try
			{
				if (!flag)
				{
					// With this Monitor.Enter overload, flag is set only once the lock is taken,
					// so the finally block releases only a lock that was actually acquired.
					System.Threading.Monitor.Enter(stream = this.stream, ref flag);
				}
				// Seeking by (target minus current) from SeekOrigin.Current lands on the absolute
				// offset position, the same as seeking from the beginning.
				num = this.position - this.stream.Position;
				this.stream.Seek(num, System.IO.SeekOrigin.Current);
				this.stream.Read(array, 0, array.Length);
			}
			finally
			{
				if (flag)
				{
					System.Threading.Monitor.Exit(stream);
				}
			}
			this.head = new BoundTagBlockHead(array);
		}

		public ISpaceBlockHead Header
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get
			{
				ISpaceBlockHead result = this.head;
				return result;
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			set
			{
				// The as cast stores any head that is not a BoundTagBlockHead as null.
				this.head = (value as BoundTagBlockHead);
			}
		}

		public long Position
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get
			{
				long result = this.position;
				return result;
			}
		}

		public BoundTagBlock Left
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get
			{
				BoundTagBlock result = this.left;
				return result;
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			set
			{
				this.left = value;
			}
		}

		public BoundTagBlock Right
		{
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			get
			{
				BoundTagBlock result = this.right;
				return result;
			}
			[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
			set
			{
				this.right = value;
			}
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal void Merge(BoundTagBlock block)
		{
			// The caller must pass this block's right-hand neighbour; the offset check below then
			// confirms the two are physically contiguous.
			System.Diagnostics.Debug.Assert(block.left == this, eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(30716));
			// Example: a block at 100 with BlockSize 64 can merge only with a block at 164;
			// afterwards it has BlockSize 64 plus the absorbed size. The change stays in memory
			// until Flush.
			if (this.position + this.head.BlockSize == block.position)
			{
				this.head.BlockSize += block.head.BlockSize;
				this.right = block.right;
				if (block.right != null)
				{
					block.right.left = this;
				}
				// The absorbed block is fully unlinked, so stale neighbour references cannot reach
				// back into the chain.
				block.left = (block.right = null);
				return;
			}
			throw new System.ArgumentOutOfRangeException(eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(30780));
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		internal BoundTagBlock Split(int size)
		{
			// The requested size excludes the 16-byte header, so the new block needs size + 16
			// bytes. An equal or larger request throws, so this block always keeps a positive
			// remainder.
			if (size + 16 >= this.head.BlockSize)
			{
				throw new System.ArgumentOutOfRangeException(eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(30856));
			}
			BoundTagBlockHead boundTagBlockHead = new BoundTagBlockHead();
			boundTagBlockHead.BlockSize = size + 16;
			boundTagBlockHead.Used = false;
			byte[] bytes = boundTagBlockHead.GetBytes();
			// The new block is taken from the tail. Example: position 0, BlockSize 100, size 20
			// gives a new block of 36 bytes at offset 64, and this block shrinks to 64.
			long num = this.position + (long)this.head.BlockSize - (long)boundTagBlockHead.BlockSize;
			this.head.BlockSize -= boundTagBlockHead.BlockSize;
			bool flag = false;
			System.IO.Stream stream = default(System.IO.Stream);
			try
			{
				if (!flag)
				{
					System.Threading.Monitor.Enter(stream = this.stream, ref flag);
				}
				long num2 = num - this.stream.Position;
				this.stream.Seek(num2, System.IO.SeekOrigin.Current);
				// The new header is written to the stream now, because the constructor below reads
				// the header back from that offset.
				this.stream.Write(bytes, 0, bytes.Length);
			}
			finally
			{
				if (flag)
				{
					System.Threading.Monitor.Exit(stream);
				}
			}
			// The new block is inserted between this block and its old right neighbour, keeping
			// the chain in ascending offset order.
			BoundTagBlock boundTagBlock = new BoundTagBlock(this.stream, num);
			boundTagBlock.left = this;
			boundTagBlock.right = this.right;
			if (this.right != null)
			{
				this.right.left = boundTagBlock;
			}
			this.right = boundTagBlock;
			BoundTagBlock result = boundTagBlock;
			return result;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public void SetData(byte[] data)
		{
			if (!this.head.Disposed)
			{
				// A disposed block throws instead of writing; otherwise data must fit in Capacity.
				if (data.Length > this.head.Capacity)
				{
					throw new System.ArgumentOutOfRangeException(eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(30982));
				}
				// Size becomes exactly the data length, so this overload can also shrink the
				// stored content.
				this.head.Size = data.Length;
				bool flag = false;
				System.IO.Stream stream = default(System.IO.Stream);
				try
				{
					if (!flag)
					{
						System.Threading.Monitor.Enter(stream = this.stream, ref flag);
					}
					// Data begins 16 bytes past the block offset, right after the header.
					long num = this.position - this.stream.Position + 16L;
					this.stream.Seek(num, System.IO.SeekOrigin.Current);
					this.stream.Write(data, 0, data.Length);
				}
				finally
				{
					if (flag)
					{
						System.Threading.Monitor.Exit(stream);
					}
				}
				return;
			}
			throw new System.Exception(eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(30930));
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public void SetData(byte[] data, int index)
		{
			if (!this.head.Disposed)
			{
				if (data.Length + index > this.head.Capacity)
				{
					throw new System.ArgumentOutOfRangeException(eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(31084));
				}
				// Size only grows here. Example: with Size 10, writing 3 bytes at index 4 leaves
				// Size at 10, while writing 5 bytes at index 8 raises it to 13.
				if (this.head.Size < index + data.Length)
				{
					this.head.Size = index + data.Length;
				}
				bool flag = false;
				System.IO.Stream stream = default(System.IO.Stream);
				try
				{
					if (!flag)
					{
						System.Threading.Monitor.Enter(stream = this.stream, ref flag);
					}
					long num = this.position - this.stream.Position + (long)index + 16L;
					this.stream.Seek(num, System.IO.SeekOrigin.Current);
					this.stream.Write(data, 0, data.Length);
				}
				finally
				{
					if (flag)
					{
						System.Threading.Monitor.Exit(stream);
					}
				}
				return;
			}
			throw new System.Exception(eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(31032));
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public void SetData(byte[] data, int sourceIndex, int index, int length)
		{
			if (!this.head.Disposed)
			{
				// The first check bounds the slice taken from the source array; the second bounds
				// where it lands in the block.
				if (sourceIndex + length > data.Length)
				{
					throw new System.ArgumentOutOfRangeException(eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(31186));
				}
				if (index + length > this.head.Capacity)
				{
					throw new System.ArgumentOutOfRangeException(eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(31222));
				}
				if (this.head.Size < index + length)
				{
					this.head.Size = index + length;
				}
				bool flag = false;
				System.IO.Stream stream = default(System.IO.Stream);
				try
				{
					if (!flag)
					{
						System.Threading.Monitor.Enter(stream = this.stream, ref flag);
					}
					long num = this.position - this.stream.Position + (long)index + 16L;
					this.stream.Seek(num, System.IO.SeekOrigin.Current);
					// Only length bytes starting at sourceIndex are copied, written at data offset
					// index.
					this.stream.Write(data, sourceIndex, length);
				}
				finally
				{
					if (flag)
					{
						System.Threading.Monitor.Exit(stream);
					}
				}
				return;
			}
			throw new System.Exception(eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(31134));
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public byte[] GetData()
		{
			if (!this.head.Disposed)
			{
				// Reading requires a block that is not disposed and is marked Used; each case
				// throws its own exception.
				if (this.head.Used)
				{
					// Exactly Size bytes are read, not the full capacity.
					byte[] array = new byte[this.head.Size];
					bool flag = false;
					System.IO.Stream stream = default(System.IO.Stream);
					try
					{
						if (!flag)
						{
							System.Threading.Monitor.Enter(stream = this.stream, ref flag);
						}
						long num = this.position - this.stream.Position + 16L;
						this.stream.Seek(num, System.IO.SeekOrigin.Current);
						this.stream.Read(array, 0, array.Length);
					}
					finally
					{
						if (flag)
						{
							System.Threading.Monitor.Exit(stream);
						}
					}
					byte[] result = array;
					return result;
				}
				throw new System.Exception(eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(31324));
			}
			throw new System.Exception(eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(31272));
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public byte[] GetData(int index)
		{
			// Reads from index to the end of the stored content.
			int length = this.head.Size - index;
			byte[] data = this.GetData(index, length);
			return data;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public byte[] GetData(int index, int length)
		{
			if (!this.head.Disposed)
			{
				if (this.head.Used)
				{
					// An over-long request is clamped instead of rejected. Example: Size 10, index
					// 6, length 8 reads 4 bytes.
					if (index + length > this.Header.Size)
					{
						length = this.Header.Size - index;
					}
					byte[] array = new byte[length];
					bool flag = false;
					System.IO.Stream stream = default(System.IO.Stream);
					try
					{
						if (!flag)
						{
							System.Threading.Monitor.Enter(stream = this.stream, ref flag);
						}
						long num = this.position - this.stream.Position + 16L + (long)index;
						this.stream.Seek(num, System.IO.SeekOrigin.Current);
						this.stream.Read(array, 0, array.Length);
					}
					finally
					{
						if (flag)
						{
							System.Threading.Monitor.Exit(stream);
						}
					}
					byte[] result = array;
					return result;
				}
				throw new System.Exception(eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(31420));
			}
			throw new System.Exception(eIOTCwgtN7fvJXNYMS.emYpxP33xAq8jO8oJ1.eopWKtZX1(31368));
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public int CompareTo(object obj)
		{
			// The argument must be another BoundTagBlock; the order is by stream offset only.
			int result = this.position.CompareTo((obj as BoundTagBlock).position);
			return result;
		}

		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public void Flush()
		{
			// The header is rewritten only when it is marked modified; otherwise Flush does no
			// I/O.
			if (this.head.Modified)
			{
				byte[] bytes = this.head.GetBytes();
				bool flag = false;
				System.IO.Stream stream = default(System.IO.Stream);
				try
				{
					if (!flag)
					{
						System.Threading.Monitor.Enter(stream = this.stream, ref flag);
					}
					long num = this.position - this.stream.Position;
					this.stream.Seek(num, System.IO.SeekOrigin.Current);
					this.stream.Write(bytes, 0, bytes.Length);
				}
				finally
				{
					if (flag)
					{
						System.Threading.Monitor.Exit(stream);
					}
				}
				// The flag is cleared only after the write, so an exception during the write
				// leaves the header marked for the next Flush.
				this.head.ResetModifyFlag();
			}
		}
	}
}
