/*
 * A name-to-stream-info dictionary that forwards every call to an inner Dictionary and keeps a
 * modified flag. Each mutating call sets the flag, while reads leave it alone. The Modified getter
 * also reports true when any contained stream info is modified. Setting Modified pushes the same
 * value to every stream info, so assigning false clears the directory flag and all stream flags
 * together.
 */
using System;
using System.Collections.Generic;

namespace Zendarel.IO
{
	/// <summary>
	/// 虚拟目录信息
	/// </summary>
	[Serializable]
	internal class LogicDirectoryInfo : IDictionary<string, LogicStreamInfo>
	{
		IDictionary<string, LogicStreamInfo> innerDict;
		bool modified;

		public string Version
		{
			get { return "1.2"; }
		}

		public bool Modified
		{
			get
			{
				if (modified)
					return true;

				// Each read walks all values, so its cost grows with the number of entries.
				foreach (LogicStreamInfo str in this.Values)
				{
					if (str.Modified)
						return true;
				}

				return false;
			}
			set
			{
				modified = value;
				// Only entries present at the time of the set are updated; entries added later
				// keep their own flags.
				foreach (LogicStreamInfo str in this.Values)
				{
					str.Modified = value;
				}
			}
		}

		public LogicDirectoryInfo()
		{
			innerDict = new Dictionary<string, LogicStreamInfo>();
		}

		#region IDictionary<string,LogicStreamInfo> 成员

		public void Add(string key, LogicStreamInfo value)
		{
			innerDict.Add(key, value);
			modified = true;
		}

		public bool ContainsKey(string key)
		{
			return innerDict.ContainsKey(key);
		}

		public ICollection<string> Keys
		{
			get { return innerDict.Keys; }
		}

		public bool Remove(string key)
		{
			// The flag is set whether or not the key existed, so a failed remove still marks the
			// directory modified.
			bool result = innerDict.Remove(key);
			modified = true;
			return result;
		}

		public bool TryGetValue(string key, out LogicStreamInfo value)
		{
			return innerDict.TryGetValue(key, out value);
		}

		public ICollection<LogicStreamInfo> Values
		{
			get { return innerDict.Values; }
		}

		public LogicStreamInfo this[string key]
		{
			get
			{
				// Follows Dictionary indexing, so a missing key throws rather than returning null;
				// use TryGetValue to probe.
				return innerDict[key];
			}
			set
			{
				innerDict[key] = value;
				modified = true;
			}
		}

		#endregion

		#region ICollection<KeyValuePair<string,LogicStreamInfo>> 成员

		public void Add(KeyValuePair<string, LogicStreamInfo> item)
		{
			innerDict.Add(item);
			modified = true;
		}

		public void Clear()
		{
			innerDict.Clear();
			// Clearing marks the directory modified even when it was already empty.
			modified = true;
		}

		public bool Contains(KeyValuePair<string, LogicStreamInfo> item)
		{
			return innerDict.Contains(item);
		}

		public void CopyTo(KeyValuePair<string, LogicStreamInfo>[] array, int arrayIndex)
		{
			innerDict.CopyTo(array, arrayIndex);
		}

		public int Count
		{
			get { return innerDict.Count; }
		}

		public bool IsReadOnly
		{
			get { return innerDict.IsReadOnly; }
		}

		public bool Remove(KeyValuePair<string, LogicStreamInfo> item)
		{
			bool result = innerDict.Remove(item);
			modified = true;
			return result;
		}

		#endregion

		#region IEnumerable<KeyValuePair<string,LogicStreamInfo>> 成员

		public IEnumerator<KeyValuePair<string, LogicStreamInfo>> GetEnumerator()
		{
			return innerDict.GetEnumerator();
		}

		#endregion

		#region IEnumerable 成员

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return innerDict.GetEnumerator();
		}

		#endregion
	}
}
