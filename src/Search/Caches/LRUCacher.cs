/*
 * Keeps values in a dictionary of timestamped items, and a background thread trims it every 30
 * seconds to MaxSize. Each sweep sorts keys by access count, then last access time, then creation
 * time, and removes from the low end. Add, Get, Clear and each sweep lock on the instance. Get
 * counts every lookup and every hit, which HitRate divides. Between sweeps the buffer can grow
 * past MaxSize.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Zendarel.Search.Caches
{
	/// <summary>
	/// 最近最少使用缓存器
	/// </summary>
	/// <typeparam name="TKey">Key类型</typeparam>
	/// <typeparam name="TValue">Value类型</typeparam>
	public class LRUCacher<TKey,TValue>:ICacher<TKey,TValue>, IDisposable
	{
		#region Inner Classes

		public class CacheItem
		{
			/// <summary>
			/// 创建时间
			/// </summary>
			public DateTime CreateTime{get;internal set;}

			/// <summary>
			/// 最后访问时间
			/// </summary>
			public DateTime LastAccessTime{get;internal set;}

			/// <summary>
			/// 访问次数
			/// </summary>
			public int AccessTimes{get;internal set;}

			/// <summary>
			/// 值
			/// </summary>
			public TValue Value{get;internal set;}

			/// <summary>
			/// 构造
			/// </summary>
			public CacheItem()
			{
				CreateTime = DateTime.Now;
				LastAccessTime = CreateTime;
				AccessTimes = 0;
			}
		}
		#endregion

		/// <summary>
		/// 默认最大缓存项目数，缺省为1000
		/// </summary>
		private const int DefaultMaxSize = 1000;

		protected Thread m_Thread;
		
		protected IDictionary<TKey,CacheItem> buffer;

		private int totalCount=0;

		private int totalHit=0;

		private int _maxSize;

		public int Count
		{
			get
			{
				return this.buffer.Count;
			}
		}

		public List<TKey> Keys
		{
			get
			{
				return new List<TKey>(this.buffer.Keys);
			}
		}

		/// <summary>
		/// 最大缓存项目
		/// </summary>
		public int MaxSize
		{
			get{return _maxSize;}
			set{_maxSize=value;}
		}

		public double HitRate
		{
			get
			{
				if(totalCount==0) return 0D;
				return (double)totalHit/ (double)totalCount;
			}
		}

		/// <summary>
		/// 构造方法
		/// </summary>
		public LRUCacher():this(DefaultMaxSize)
		{
		}

		/// <summary>
		/// 构造方法
		/// </summary>
		public LRUCacher(int maxSize)
		{
			this.m_Thread = null;
			this.totalCount = 0;
			this.totalHit = 0;

			this.MaxSize = maxSize;
			this.buffer = new Dictionary<TKey,CacheItem>();
			
			// The sweep thread starts as soon as the cache is built, and as a background thread it
			// does not keep the process alive.
			this.m_Thread = new Thread(new ThreadStart(this.Proc));
			m_Thread.IsBackground = true;
			m_Thread.Start();
		}

		virtual public void Add(TKey key, TValue value)
		{
			lock (this)
			{
				if (this.buffer.ContainsKey(key))
				{
					// Replacing a key drops the old item, so the new value starts again with fresh
					// times and zero accesses.
					this.buffer.Remove(key);
				}
				CacheItem item = new CacheItem();
				item.Value = value;
				this.buffer.Add(key, item);
			}
		}

		virtual public TValue Get(TKey key)
		{
			lock (this)
			{
				// Misses count too. For example, 3 hits in 4 lookups gives a HitRate of 0.75.
				this.totalCount++;

				if (this.buffer.ContainsKey(key))
				{
					CacheItem item=this.buffer[key];
					item.LastAccessTime = DateTime.Now;
					item.AccessTimes += 1;

					this.totalHit++;
					return item.Value;
				}
				// A miss returns default(TValue), which looks the same as a stored default value.
				return default(TValue);
			}
		}

		virtual public void Clear()
		{
			lock (this)
			{
				this.buffer.Clear();
				this.totalCount = 0;
				this.totalHit = 0;
			}
		}

		protected virtual void Proc()
		{
			while (true)
			{
				lock (this)
				{
					// 超出最大限度，清除不经常用的键对
					List<TKey> keys = new List<TKey>(this.buffer.Keys);
					//按照 访问次数，最后访问时间，产生时间排序
					keys.Sort(delegate(TKey a, TKey b)
					{
						CacheItem itemA = this.buffer[a];
						CacheItem itemB = this.buffer[b];
						int cmp=itemA.AccessTimes.CompareTo(itemB.AccessTimes);
						if(cmp==0)
						{
							cmp=itemA.LastAccessTime.CompareTo(itemB.LastAccessTime);
							if(cmp==0)
							{
								return itemA.CreateTime.CompareTo(itemB.CreateTime);
							}
							return cmp;
						}
						return cmp;
					});
					// The sort is ascending, so index 0 is the least used key. With MaxSize 1000
					// and 1005 entries, the first five keys are removed.
					while (keys.Count > this.MaxSize)
					{
						this.buffer.Remove(keys[0]);
						keys.RemoveAt(0);
					}
				}
				// The sleep happens outside the lock, so Add and Get can run while the thread
				// waits for the next sweep.
				Thread.Sleep(30000);
			}
		}

		#region IDisposable 成员

		virtual public void Dispose()
		{
			// The sweep thread is stopped and joined before the entries are cleared.
			this.m_Thread.Abort();
			this.m_Thread.Join();
			lock (this)
			{
				this.buffer.Clear();
			}
		}

		#endregion
	}
}
