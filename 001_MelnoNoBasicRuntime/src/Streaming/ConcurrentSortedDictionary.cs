/*
 * Sorted dictionary that takes lock(this) around its indexer and its add, clear, lookup and remove
 * calls before passing them to the base, ordering keys by the comparer given at construction. The
 * members are hidden with new rather than overridden, so the lock is taken only when calls go
 * through a ConcurrentSortedDictionary reference. Enumeration, TryGetValue and Count are inherited
 * unchanged and take no lock.
 */
using System.Collections.Generic;

namespace MelnoNo.BasicRuntime.Streaming
{
    class ConcurrentSortedDictionary<TKey, TValue> : SortedDictionary<TKey, TValue>
    {
        public ConcurrentSortedDictionary(IComparer<TKey> Comparer)
            : base(Comparer)
        {
        }

        new public TValue this[TKey key]
        {
            get { lock (this) return base[key]; }
            set
            {
                lock (this)
                {
                    base[key] = value;
                }
            }

        }
        new public void Add(TKey key, TValue value)
        {
            lock (this)
                base.Add(key, value);
        }
        new public void Clear()
        {
            lock (this)
                base.Clear();
        }
        new public bool ContainsKey(TKey key)
        {
            lock (this)
                return base.ContainsKey(key);
        }
        new public bool ContainsValue(TValue value)
        {
            lock (this)
                return base.ContainsValue(value);
        }
        new public void Remove(TKey key)
        {
            lock (this)
                base.Remove(key);
        }
    }
}
