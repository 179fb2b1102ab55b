using System;

namespace Zendarel.Search.Caches
{
    /// <summary>
    /// A cache of values by key; Get gives default(TValue) for a key it does not hold.
    /// </summary>
    public interface ICacher<TKey, TValue> : IDisposable
    {
        void Add(TKey key, TValue value);

        TValue Get(TKey key);
    }
}
