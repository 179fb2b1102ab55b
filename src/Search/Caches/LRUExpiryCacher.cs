/*
 * Extends the LRU cache with expiry measured from each entry's LastAccessTime. A background thread
 * started by the constructor sweeps buffer roughly once per Expiry interval. Before delegating to
 * the base class, Add and Get also drop their own key if it has expired. All three hold lock(this)
 * while touching buffer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Zendarel.Search.Caches
{
    public class LRUExpiryCacher<TKey, TValue> : LRUCacher<TKey, TValue>
    {
        private Thread expiryThread;
        public TimeSpan Expiry { get; set; }

        public LRUExpiryCacher(int maxSize)
            : base(maxSize)
        {
            Expiry = TimeSpan.FromSeconds(30);
            expiryThread = new Thread(ExpiryProc);
            expiryThread.IsBackground = true;
            expiryThread.Start();
        }

        public LRUExpiryCacher()
            : this(1000)
        {
        }

        public override void Add(TKey key, TValue value)
        {
            lock (this)
            {
                CheckExpired(key);
                base.Add(key, value);
            }
        }

        public override TValue Get(TKey key)
        {
            lock (this)
            {
                CheckExpired(key);
                return base.Get(key);
            }
        }

        protected virtual void ExpiryProc()
        {
            while (true)
            {
                lock (this)
                {
                    // Expired keys are gathered first and removed afterwards so buffer is not
                    // modified while being enumerated.
                    List<TKey> expiredKeys = new List<TKey>();
                    foreach (var v in buffer)
                    {
                        if ((v.Value.LastAccessTime + Expiry) < DateTime.Now)
                        {
                            expiredKeys.Add(v.Key);
                        }
                    }

                    foreach (var k in expiredKeys)
                    {
                        buffer.Remove(k);
                    }
                }

                // Sleeping outside the lock lets Add and Get run. Because sweeps are one Expiry
                // apart, an untouched entry can linger almost twice Expiry: at the default 30 s,
                // an entry accessed just after a sweep survives the next one and is removed 60 s
                // later.
                Thread.Sleep((int)Expiry.TotalMilliseconds);
            }
        }

        public override void Dispose()
        {
            base.Dispose();
            expiryThread.Abort();
            expiryThread.Join();
        }

        private void CheckExpired(TKey key)
        {
            if (buffer.ContainsKey(key))
            {
                var item = buffer[key];
                if ((DateTime.Now - item.LastAccessTime) > Expiry)
                {
                    //! expired
                    buffer.Remove(key);
                }
            }
        }
    }
}
