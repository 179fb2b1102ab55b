/*
 * Presents one list of objects stored across numbered chunk lists, each a BigListCore in its own
 * subdirectory. The constructor reopens chunks 0, 1, 2 and so on until one is missing, or creates
 * chunk 0 for an empty directory. New items go to the last chunk until it holds SubSize items,
 * after which every chunk is flushed and a new one is started. Members that take an index map it
 * to a chunk by subtracting chunk counts in order. Most members hold a lock on the instance, which
 * SyncRoot also returns.
 */
using System;
using System.Collections;
using System.Runtime.Serialization;
using Zendarel.IO;
using System.Collections.Generic;

namespace Zendarel.Collections
{
	/// <summary>
	/// Summary description for BigList.
	/// </summary>
	public class BigList : IList, IBigList
	{
		#region Construction
		/// <summary>
		/// Initializes a new instance of the <see cref="BigList"/> class.
		/// </summary>
		/// <param name="dir">The dir.</param>
		/// <param name="formatter">The formatter.</param>
		public BigList(IDirectory dir, IFormatter formatter)
		{
			m_dir = dir;
			m_formatter = formatter;
			m_listGroup = new List<IBigList>();

			int index = 0;
			IDirectory subDir;
			// Stops at the first missing number, so chunks numbered after a gap are not loaded.
			while (m_dir.ExistsDirectory(string.Format("BigList_S{0}", index)))
			{
				subDir = m_dir.OpenDirectory(string.Format("BigList_S{0}", index++));
				m_listGroup.Add(new BigListCore(subDir, m_formatter));
			}

			// Empty folder
			if (m_listGroup.Count == 0)
			{
				subDir = m_dir.NewDirectory("BigList_S0");
				m_listGroup.Add(new BigListCore(subDir, m_formatter));
			}
		}

		/// <summary>
		/// Constructor WithData
		/// </summary>
		/// <param name="dir"></param>
		/// <param name="array"></param>
		/// <param name="formatter"></param>
		public BigList(IDirectory dir, ICollection array, IFormatter formatter)
			: this(dir, formatter)
		{
			foreach (object value in array)
				Add(value);
		}

		#endregion

		#region Member

		private IDirectory m_dir;
		private IFormatter m_formatter;
		private List<IBigList> m_listGroup;
		/// <summary>
		/// Number of items per chunk before Add starts a new one; a change affects only later
		/// additions.
		/// </summary>
		private int _subsize = 100000;

		public int SubSize
		{
			get { lock (this) { return _subsize; } }
			set { lock (this) { _subsize = value; } }
		}

		#endregion

		#region Methods

		/// <summary>
		/// Get the index by form
		/// </summary>
		/// <param name="index"></param>
		/// <param name="formatter"></param>
		/// <returns></returns>
		public object Get(int index, IFormatter formatter)
		{
			lock (this)
			{
				int bigIndex = 0;
				// Walks the chunks subtracting their counts, and the last chunk takes whatever
				// index remains. With counts 100000, 100000 and 5, index 200003 becomes 3 in the
				// third chunk, and index 100000 becomes 0 in the second.
				while (index - m_listGroup[bigIndex].Count >= 0 && bigIndex < m_listGroup.Count - 1)
					index -= m_listGroup[bigIndex++].Count;
				return m_listGroup[bigIndex].Get(index, formatter);
			}
		}

		/// <summary>
		/// Flush the writer
		/// </summary>
		public void Flush()
		{
			foreach (IBigList list in m_listGroup)
			{
				list.Flush();
			}
		}

		/// <summary>
		/// Close the writer
		/// </summary>
		public void Close()
		{
			Flush();

			foreach (IBigList list in m_listGroup)
			{
				list.Close();
			}
		}

		/// <summary>
		/// ToArray
		/// </summary>
		/// <returns></returns>
		public object[] ToArray()
		{
			object[] values = new object[Count];
			this.CopyTo(values, 0);
			return values;
		}

		/// <summary>
		/// Add a range
		/// </summary>
		/// <param name="array"></param>
		public void AddRange(ICollection array)
		{
			foreach (object value in array)
				Add(value);
		}

		/// <summary>
		/// Convert like list
		/// </summary>
		/// <typeparam name="TOutput"></typeparam>
		/// <returns></returns>
		public List<TOutput> ConvertTo<TOutput>()
		{
			// Each item is cast to TOutput, so an item of another type throws
			// InvalidCastException.
			List<TOutput> list = new List<TOutput>(Count);
			foreach (object value in this)
			{
				list.Add((TOutput)value);
			}
			return list;
		}


		#endregion

		#region IList Members

		public int Add(object value)
		{
			lock (this)
			{
				// Only the last chunk receives appended items.
				if (m_listGroup[m_listGroup.Count - 1].Count < _subsize)
				{
					return m_listGroup[m_listGroup.Count - 1].Add(value);
				}
				else
				{
					// Existing chunks are flushed before the new chunk directory is created, and
					// the recursive call then appends to it; the lock is reentrant, so the nested
					// call does not block.
					Flush();
					IDirectory subDir = m_dir.NewDirectory(string.Format("BigList_S{0}", m_listGroup.Count));
					m_listGroup.Add(new BigListCore(subDir, m_formatter));
					return Add(value);
				}
			}
		}

		public void Clear()
		{
			foreach (IBigList list in this.m_listGroup)
			{
				list.Clear();
			}
		}

		public bool Contains(object value)
		{
			foreach (IBigList list in this.m_listGroup)
				if (list.Contains(value))
					return true;
			return false;
		}

		public int IndexOf(object value)
		{
			lock (this)
			{
				// Count and this[i] lock again and walk the chunks on every step, which the
				// reentrant lock allows; a null value throws at Equals.
				for (int i = 0; i < Count; i++)
					if (value.Equals(this[i]))
						return i;
				return -1;
			}
		}

		public void Insert(int index, object value)
		{
			lock (this)
			{
				int bigIndex = 0;
				while (index - m_listGroup[bigIndex].Count >= 0 && bigIndex < m_listGroup.Count - 1)
					index -= m_listGroup[bigIndex++].Count;
				// The value goes into the chunk found by the walk, and that chunk is not split, so
				// it can hold more than SubSize items.
				this.m_listGroup[bigIndex].Insert(index, value);
			}
		}

		public bool IsFixedSize
		{
			get { return false; }
		}

		public bool IsReadOnly
		{
			get { return false; }
		}

		public void Remove(object value)
		{
			// Remove runs only on the first chunk holding the value.
			foreach (IBigList list in this.m_listGroup)
			{
				if (list.Contains(value))
				{
					list.Remove(value);
					return;
				}
			}
		}

		public void RemoveAt(int index)
		{
			lock (this)
			{
				int bigIndex = 0;
				while (index - m_listGroup[bigIndex].Count >= 0 && bigIndex < m_listGroup.Count - 1)
					index -= m_listGroup[bigIndex++].Count;
				this.m_listGroup[bigIndex].RemoveAt(index);
			}
		}

		public object this[int index]
		{
			get
			{
				lock (this)
				{
					int bigIndex = 0;
					while (index - m_listGroup[bigIndex].Count >= 0 && bigIndex < m_listGroup.Count - 1)
						index -= m_listGroup[bigIndex++].Count;
					return this.m_listGroup[bigIndex][index];
				}
			}
			set
			{
				lock (this)
				{
					// The chunk is cast to IList to reach its indexer setter.
					int bigIndex = 0;
					while (index - m_listGroup[bigIndex].Count >= 0 && bigIndex < m_listGroup.Count - 1)
						index -= m_listGroup[bigIndex++].Count;
					((IList)this.m_listGroup[bigIndex])[index] = value;
				}
			}
		}

		#endregion

		#region ICollection Members

		public void CopyTo(Array array, int index)
		{
			lock (this)
				for (int i = 0; i < Count; i++)
				{
					// Items are copied in global index order, starting at the given position in
					// the array.
					array.SetValue(this[i], index + i);
				}
		}

		public int Count
		{
			get
			{
				lock (this)
				{
					int sum = 0;
					// The total is recomputed from the chunks on every call and is not cached.
					for (int i = 0; i < m_listGroup.Count; )
						sum += m_listGroup[i++].Count;
					return sum;
				}
			}
		}

		public bool IsSynchronized
		{
			get { return false; }
		}

		public object SyncRoot
		{
			// Returns the same object the members lock on, so outside code that locks SyncRoot
			// excludes them.
			get { return this; }
		}

		#endregion

		#region IEnumerable Members

		public IEnumerator GetEnumerator()
		{
			return new BigListEnumerator(this);
		}

		#endregion
	}
}
