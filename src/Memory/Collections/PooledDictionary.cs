/*
 * Two collections that reuse instances instead of allocating new ones. PooledDictionary instances
 * come from the static Get and go back through Dispose, which empties the dictionary before
 * returning it to a shared pool. PooledEnumeratorList wraps a List and counts every mutation in
 * Version. Its enumerators come from a pool of their own, copy that count when issued and refuse
 * to continue once the list has changed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

namespace Telmetra.StarDynasties.Engine.Memory.Collections
{
    public class PooledDictionary<TKey, TValue> : Dictionary<TKey, TValue>, IDisposable
    {
        private const int MaxPoolSize = 16;
        /// <summary>
        /// As a static field of a generic class, one pool exists for each TKey/TValue pair, so
        /// dictionaries of different types never share instances.
        /// </summary>
        private static readonly SimpleSafePool<PooledDictionary<TKey, TValue>> Pool = new SimpleSafePool<PooledDictionary<TKey, TValue>>(() => new PooledDictionary<TKey, TValue>(), maxPoolSize: MaxPoolSize, canRetainManagedResources: true);

        public static PooledDictionary<TKey, TValue> Get()
        {
            var collection = Pool.Get();
            collection.IsInPool = false;
            return collection;
        }


        public bool IsInPool { get; private set; }

        protected PooledDictionary() { }

        public void Dispose()
        {
            if (!IsInPool)
            {
                // Set before Clear and Release so that a repeated Dispose on the same instance
                // cannot put it into the pool twice.
                IsInPool = true;

                // Emptied so that the next caller of Get receives no stale entries.
                Clear();
                Pool.Release(this);
            }
        }
    }


    [DebuggerDisplay("Count = {Count}")]
    public class PooledEnumeratorList<T> : IList<T>
    {
        /// <summary>
        /// The backing list. Changes made directly through Buffer do not advance Version, so open
        /// enumerators will not notice them.
        /// </summary>
        public List<T> Buffer { get; private set; }

        public int Count { get { return Buffer.Count; } }

        public bool IsReadOnly { get { return false; } }

        public T this[int index]
        {
            get
            {
                return Buffer[index];
            }

            set
            {
                // Every mutating member bumps Version, so an enumerator created before the change
                // throws on its next MoveNext.
                ++Version;
                Buffer[index] = value;
            }
        }

        public PooledEnumeratorList()
        {
            Buffer = new List<T>();
        }

        public PooledEnumeratorList(int capacity)
        {
            Buffer = new List<T>(capacity);
        }

        public PooledEnumeratorList(IEnumerable<T> collection)
        {
            Buffer = new List<T>(collection);
        }


        public IEnumerator<T> GetEnumerator()
        {
            // Returns a pooled enumerator. foreach disposes it when the loop ends, and that
            // Dispose is what sends it back to the pool.
            return PooledListEnumerator.Get(this);
        }
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Add(T item)
        {
            ++Version;
            Buffer.Add(item);
        }

        public void Clear()
        {
            ++Version;
            Buffer.Clear();
        }

        public bool Contains(T item)
        {
            return Buffer.Contains(item);
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            Buffer.CopyTo(array, arrayIndex);
        }

        public int IndexOf(T item)
        {
            return Buffer.IndexOf(item);
        }

        public void Insert(int index, T item)
        {
            ++Version;
            Buffer.Insert(index, item);
        }

        public bool Remove(T item)
        {
            if (Buffer.Remove(item))
            {
                // Version moves only when an item was actually removed, so a Remove that finds
                // nothing leaves running enumerators valid.
                ++Version;
                return true;
            }
            return false;
        }

        public void RemoveAt(int index)
        {
            ++Version;
            Buffer.RemoveAt(index);
        }

        public void AddRange(IEnumerable<T> collection)
        {
            ++Version;
            Buffer.AddRange(collection);
        }

        private System.Collections.ObjectModel.ReadOnlyCollection<T> ReadOnlyWrapper;
        /// <summary>
        /// The wrapper is created once and cached. It wraps this list rather than a copy, so later
        /// edits show through it.
        /// </summary>
        public IList<T> AsReadOnly()
        {
            if (ReadOnlyWrapper == null)
            {
                ReadOnlyWrapper = new System.Collections.ObjectModel.ReadOnlyCollection<T>(this);
            }

            return ReadOnlyWrapper;
        }

        /// <summary>
        /// Mutation counter read by PooledListEnumerator. It may wrap on overflow, and only
        /// equality with the enumerator's copy matters.
        /// </summary>
        private int Version;

        // We specifically limit the pool size because this is a simple non-garbage-generating thing to create, but enumerating these can be done quite frequently
        private class PooledListEnumerator : IEnumerator<T>
        {
            private static SimpleSafePoolNew<PooledListEnumerator> Pool = new SimpleSafePoolNew<PooledListEnumerator>(128);

            /// <summary>
            /// Every field is reset here because a pooled instance still holds the values from its
            /// previous use.
            /// </summary>
            public static PooledListEnumerator Get(PooledEnumeratorList<T> list)
            {
                var enumerator = Pool.Get();
                enumerator.List = list;
                enumerator.CurrentIndex = -1;
                enumerator.Version = list.Version;
                enumerator.IsInPool = false;
                enumerator.Current = default(T);
                return enumerator;
            }

            private bool IsInPool;
            private PooledEnumeratorList<T> List;
            private int Version;
            private int CurrentIndex;
            public T Current { get; private set; }
            object IEnumerator.Current { get { return Current; } }

            public void Dispose()
            {
                if (!IsInPool)
                {
                    IsInPool = true;
                    List = null;
                    // A null List and a Version of -1 mark the instance as released. MoveNext
                    // checks IsInPool first, so it throws before dereferencing the null List.
                    Version = -1;
                    Pool.Release(this);
                }
            }

            public bool MoveNext()
            {
                // Throws when the enumerator has been disposed, or when the list changed after Get
                // or Reset took its Version snapshot.
                if (IsInPool || Version != List.Version)
                {
                    throw new InvalidOperationException();
                }

                ++CurrentIndex;
                // Past the end, Current is cleared and the index goes back to -1, so another
                // MoveNext without Reset starts again at element 0.
                if (CurrentIndex >= List.Buffer.Count)
                {
                    Current = default(T);
                    CurrentIndex = -1; // May be unnecessary
                    return false;
                }
                Current = List.Buffer[CurrentIndex];
                return true;
            }

            public void Reset()
            {
                if (IsInPool)
                {
                    throw new InvalidOperationException();
                }

                Current = default(T);
                CurrentIndex = -1;
                // Takes a new snapshot of the list's Version, so edits made before Reset no longer
                // cause MoveNext to throw.
                Version = List.Version;
            }
        }
    }
}
