using System;
using System.Collections.Generic;

using System.Threading;

namespace Zendarel.Search.Caches
{
    /// <summary>
    /// Least Recently Used Cacher.
    /// </summary>
    /// <typeparam name="TKey">Type of Key</typeparam>
    /// <typeparam name="TValue">Type of Value</typeparam>
    public class LRUCacher<TKey, TValue> : ICacher<TKey, TValue>, IDisposable
    {
        /// <summary>
        /// Item stored in cache
        /// </summary>
        public class CacheItem
        {
            /// <summary>
            /// The time that item created.
            /// </summary>
            public DateTime CreateTime { get; internal set; }
            /// <summary>
            /// The last time that item accessed.
            /// </summary>
            public DateTime LastAccessTime { get; internal set; }
            /// <summary>
            /// Times of access to the item.
            /// </summary>
            public int AccessTimes { get; internal set; }
            /// <summary>
            /// The value of item.
            /// </summary>
            public TValue Value { get; internal set; }

            /// <summary>
            /// ctor of CacheItem
            /// </summary>
            public CacheItem()
            {
                // A new item's last-access time equals its creation time, so an item that is never
                // read sorts by creation time during cleanup.
                CreateTime = DateTime.Now;
                LastAccessTime = CreateTime;
                AccessTimes = 0;
            }
        }

        /// <summary>
        /// This is the item limit used by the parameterless constructor.
        /// </summary>
        private const int DEFAULT_MAX_SIZE = 1000;

        /// <summary>
        /// Buffer of cache items.
        /// </summary>
        protected IDictionary<TKey, CacheItem> buffer;
        /// <summary>
        /// Clean up thread.
        /// </summary>
        protected Thread m_Thread;

        /// <summary>
        /// Count of times to access the items.
        /// </summary>
        private int count;
        /// <summary>
        /// How many times match the item.
        /// </summary>
        private int match;
        private int maxSize;

        /// <summary>
        /// Count of items in cache.
        /// </summary>
        public int Count { get { return buffer.Count; } }
        /// <summary>
        /// Snapshot of keys of items in cache.
        /// </summary>
        public List<TKey> Keys { get { return new List<TKey>(buffer.Keys); } }
        /// <summary>
        /// Maximum size of items in cache.
        /// </summary>
        public int MaxSize
        {
            get { return maxSize; }
            set { maxSize = value; }
        }
        /// <summary>
        /// Hit rate of cache
        /// </summary>
        public double HitRate
        {
            get
            {
                // This avoids dividing by zero, so the hit rate reads 0 before the first Get.
                if (count == 0) return 0;
                else return (double)match / (double)count;
            }
        }

        /// <summary>
        /// Ctor
        /// </summary>
        public LRUCacher()
            : this(DEFAULT_MAX_SIZE)
        {
        }

        /// <summary>
        /// Ctor
        /// </summary>
        public LRUCacher(int maxSize)
        {
            count = 0;
            match = 0;
            MaxSize = maxSize;

            buffer = new Dictionary<TKey, CacheItem>();

            // The cleanup thread runs as a background thread, so it does not keep the process
            // alive on exit.
            m_Thread = new Thread(new ThreadStart(Proc));
            m_Thread.IsBackground = true;
            m_Thread.Start();
        }

        /// <summary>
        /// Add an item to cache
        /// </summary>
        public virtual void Add(TKey key, TValue value)
        {
            lock (this)
            {
                // Re-adding a key replaces its item, which resets the access count to 0 and the
                // timestamps to now.
                if (buffer.ContainsKey(key))
                    buffer.Remove(key);

                var item = new CacheItem();
                item.Value = value;

                buffer.Add(key, item);
            }
        }

        /// <summary>
        /// Get an item from cache
        /// </summary>
        public virtual TValue Get(TKey key)
        {
            lock (this)
            {
                // Every lookup is counted whether it hits or misses, and only hits raise match.
                // For example, 3 hits in 4 lookups gives a hit rate of 0.75.
                count++;

                if (buffer.ContainsKey(key))
                {
                    CacheItem item = buffer[key];
                    item.LastAccessTime = DateTime.Now;
                    item.AccessTimes++;

                    match++;

                    return item.Value;
                }
                else
                {
                    // A miss returns default(TValue), which cannot be told apart from a stored
                    // default value.
                    return default(TValue);
                }
            }
        }

        /// <summary>
        /// Clear buffer
        /// </summary>
        public virtual void Clear()
        {
            lock (this)
            {
                buffer.Clear();

                // Clearing also resets the hit-rate counters.
                count = 0;
                match = 0;
            }
        }

        /// <summary>
        /// Clean up processing:
        /// - Remove the least frequently and least recently accessed items beyond the maximum size
        /// </summary>
        protected virtual void Proc()
        {
            while (true)
            {
                lock (this)
                {
                    List<TKey> keys = new List<TKey>(buffer.Keys);

                    // Keys are sorted ascending by access count, then last access time, then
                    // creation time, so keys[0] is the least used and oldest entry.
                    keys.Sort(delegate(TKey a, TKey b)
                    {
                        CacheItem ia = buffer[a];
                        CacheItem ib = buffer[b];

                        int vl = ia.AccessTimes.CompareTo(ib.AccessTimes);
                        if (vl == 0)
                        {
                            vl = ia.LastAccessTime.CompareTo(ib.LastAccessTime);
                            if (vl == 0)
                            {
                                return ia.CreateTime.CompareTo(ib.CreateTime);
                            }
                            else return vl;
                        }
                        else return vl;
                    });


                    // Trimming happens only on this pass, so Count can exceed MaxSize for up to 30
                    // seconds. For example, 1005 items with MaxSize 1000 lose 5 entries.
                    while (keys.Count > MaxSize)
                    {
                        buffer.Remove(keys[0]);
                        keys.RemoveAt(0);
                    }
                }

                // The sleep happens outside the lock, so Add and Get are not blocked between
                // passes.
                Thread.Sleep(30 * 1000); // 30s
            }
        }

        /// <summary>
        /// Dispose
        /// </summary>
        public virtual void Dispose()
        {
            // The cleanup loop never exits on its own, so the thread is aborted and then joined
            // before the buffer is cleared.
            m_Thread.Abort();

            m_Thread.Join();

            lock (this)
            {
                buffer.Clear();
            }
        }
    }
}
