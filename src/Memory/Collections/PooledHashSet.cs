/*
 * HashSet instances are borrowed from a pool with one pool per element type through Get and handed
 * back by Dispose. Dispose clears the set first and uses IsInPool to ignore repeated calls.
 */
using System;
using System.Collections.Generic;

namespace Telmetra.StarDynasties.Engine.Memory.Collections
{
    public class PooledHashSet<T> : HashSet<T>, IDisposable
    {
        private const int MaxPoolSize = 16;
        private static readonly SimpleSafePool<PooledHashSet<T>> Pool = new SimpleSafePool<PooledHashSet<T>>(() => new PooledHashSet<T>(), maxPoolSize: 128, canRetainManagedResources: true);

        public static PooledHashSet<T> Get()
        {
            var collection = Pool.Get();
            collection.IsInPool = false;
            return collection;
        }

        public bool IsInPool { get; private set; }

        private PooledHashSet() { }

        public void Dispose()
        {
            if (!IsInPool)
            {
                IsInPool = true;

                Clear();
                Pool.Release(this);
            }
        }
    }

    public static class PooledHashSetHelpers
    {
        /// <summary>
        /// Copies the list into a freshly borrowed set, dropping duplicates. The caller owns the
        /// result and returns it to the pool by disposing it.
        /// </summary>
        public static PooledHashSet<T> ToPooledHashSet<T>(this IList<T> list)
        {
            var pooledHashSet = PooledHashSet<T>.Get();
            for (int i = 0; i < list.Count; ++i)
            {
                pooledHashSet.Add(list[i]);
            }
            return pooledHashSet;
        }
    }
}
