/*
 * Holds the bookkeeping for one logical stream: an ordered list of long block addresses, plus a
 * length, a capacity and a list of block offsets. The list interface passes every call on to the
 * inner list. Each call that can change the list also sets the Modified flag, so callers can tell
 * the entry changed; reads leave the flag alone. Length, Capacity and BlockOffset are plain
 * storage that the list operations never touch, and setting them does not mark the object
 * modified.
 */
using System;
using System.Collections.Generic;
using Zendarel.Exceptions;

namespace Zendarel.IO
{
	[Serializable]
	class LogicStreamInfo : ICollection<long>, IList<long>
	{
		IList<long> LBA;
		bool modified = false;
		long length;
		long capacity;
		List<long> blockOffset;

		public bool Modified
		{
			get
			{
				return modified;
			}
			set
			{
				modified = value;
			}
		}

		public long Length
		{
			get
			{
				return length;
			}
			set
			{
				length = value;
			}
		}

		public long Capacity
		{
			get
			{
				return capacity;
			}
			set
			{
				capacity = value;
			}
		}

		/// <summary>
		/// Returns the live list, so changes made through it are not reflected in Modified.
		/// </summary>
		public List<long> BlockOffset
		{
			get
			{
				return blockOffset;
			}
		}

		public LogicStreamInfo()
		{
			LBA = null;
			modified = false;
			length = 0;
			capacity = 0;
			blockOffset = null;

			LBA = new List<long>();
			blockOffset = new List<long>();
		}

		#region IList 成员

		public int IndexOf(long item)
		{
			return LBA.IndexOf( item );
		}

		public void Insert(int index, long item)
		{
			LBA.Insert( index, item );
			modified = true;
		}

		public void RemoveAt(int index)
		{
			LBA.RemoveAt( index );
			modified = true;
		}

		public long this[int index]
		{
			get
			{
				return LBA[index];
			}
			set
			{
				LBA[index] = value;
				modified = true;
			}
		}

		#endregion

		#region ICollection 成员

		public void Add(long item)
		{
			LBA.Add( item );
			modified = true;
		}

		public void Clear()
		{
			LBA.Clear();
			modified = true;
		}

		public bool Contains(long item)
		{
			return LBA.Contains( item );
		}

		public void CopyTo(long[] array, int arrayIndex)
		{
			LBA.CopyTo( array, arrayIndex );
		}

		public int Count
		{
			get
			{
				return LBA.Count;
			}
		}

		public bool IsReadOnly
		{
			get
			{
				return LBA.IsReadOnly;
			}
		}

		/// <summary>
		/// Sets the flag even when the item was not found and nothing was removed.
		/// </summary>
		public bool Remove(long item)
		{
			bool result = LBA.Remove( item );
			modified = true;
			return result;
		}

		#endregion

		#region IEnumerable<long> 成员

		public IEnumerator<long> GetEnumerator()
		{
			return LBA.GetEnumerator();
		}

		#endregion
		#region IEnumerable 成员

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return LBA.GetEnumerator();
		}

		#endregion
	}
}
