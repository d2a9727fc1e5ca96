using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Memory.Collections
{
    /// <summary>
    /// Contains a managed, real, List.  See the 
    /// <see cref="PooledList{T}.Get"/> method.  Also see the
    /// <see cref="PooledListHelper"/> class.
    /// </summary>
    /// <example>
    /// <para>The recommended way to use this class is inside a using block:</para>
    /// <code>
    /// using (var pList = PooledList&lt;int&gt;.Get())
    /// {
    ///   Random random = new Random();
    /// 
    ///   for (int n = 0; n &lt; 10; n++)
    ///   {
    ///     pList.Add(random.Next());
    ///   }
    /// 
    ///   // You can use extension methods on a PooledList that require IEnumerable
    ///   int max = pList.Max();
    /// }
    /// </code>
    /// 
    /// <para>If you want to use it for less memory management tasks, see <see cref="PooledListHelper"/>.</para>
    /// </example>
    [DebuggerDisplay("Count = {Count}")]
    public class PooledList<T> : IList<T>, IDisposable
    {
        #region Constants

        /// <summary>
        /// The minimum size of any PooledList list's internal memory buffer.
        /// </summary>
        public const int MinCapacity = 4;

        /// <summary>
        /// The base-2 logarithm of MinCapacity
        /// </summary>
        private const int MinCapacityIs2ToPowerOf = 2;

        /// <summary>
        /// The number of buffers intended to be retained at MaxCapacity.
        /// </summary>
        protected const int MaxRetainedBuffersAtMaxCapacity = 1;

        /// <summary>
        /// The maximum amount of buffers to retain in any one sub pool
        /// </summary>
        protected const int MaxRetainedBuffersAtAnyCapacity = 1024;

        /// <summary>
        /// The maximum capacity any one PooledList will allocate.
        /// </summary>
        public const int MaxCapacity = 1024 * 1024; // 2^20

        /// <summary>
        /// The maximum number of PooledLists retained at any one time in the global pool.
        /// </summary>
        private const int MaxRetainedPooledLists = 1024;

        /// <summary>
        /// The base 2 logarithm of MaxCapacity.
        /// </summary>
        private const int MaxCapacityIs2ToPowerOf = 20;

        #endregion

        #region Global/Static

        #region Global/Static List Management

        /// <summary>
        /// An object used to lock all internal list management.
        /// </summary>
        private static readonly object PoolLock = new object();

        /// <summary>
        /// A pool of pooled lists
        /// </summary>
        private static readonly List<PooledList<T>> Pool = new List<PooledList<T>>(MaxRetainedPooledLists);

        /// <summary>
        /// The maximum retained buffers to keep in each sub pool
        /// </summary>
        private static readonly List<int> MaxRetainedInSubPool;

        /// <summary>
        /// A list that, by index, contains a List of List objects that are available for
        /// use when a PooledList object requests a buffer.
        /// </summary>
        private static readonly List<List<List<T>>> ListSubPoolList;

        /// <summary>
        /// This list holds for each index (which should be a capacity) what capacity the 
        /// buffer that is associated with a PoolList is allowed to be.  This list is designed
        /// to be indexed by anything between 0 (inclusive) and MaxCapacity (not inclusive).
        /// </summary>
        private static readonly List<int> RoundedUpCapacity;

        /// <summary>
        /// This list holds for each index (which should be a requested capacity) which index
        /// into ListSubPoolList that will supply the necessary buffer to match that capacity.
        /// </summary>
        private static readonly List<int> CapacityToSubPool;

        /// <summary>
        /// The static constructor fills capacities 0 through MinCapacity up front, so any request
        /// of 4 or less maps to sub pool 0 with a 4-slot buffer; larger capacities are added on
        /// demand by EnsureCapacityCanBeHandled.
        /// </summary>
        static PooledList()
        {
            // Initialize internal pools
            RoundedUpCapacity = new List<int>();
            CapacityToSubPool = new List<int>();
            // One sub pool per power of two from 2^2 up to 2^20, each entry a stack of spare
            // buffers of exactly that capacity.
            ListSubPoolList = new List<List<List<T>>>(MaxCapacityIs2ToPowerOf - 1);
            MaxRetainedInSubPool = new List<int>();

            // Initialize 0 (just lists.  i.e. not used)
            int maxToRetain = CalculateMaxToRetain(MinCapacityIs2ToPowerOf);
            ListSubPoolList.Add(new List<List<T>>(maxToRetain));
            MaxRetainedInSubPool.Add(maxToRetain);

            // Initialize 0 (not used) indexes in capacity arrays
            for (int i = 0; i <= MinCapacity; i++)
            {
                // Indexes 0 through 4 all round up to MinCapacity, so Get(0) still hands out a
                // 4-slot buffer.
                RoundedUpCapacity.Add(MinCapacity);
                CapacityToSubPool.Add(0);
            }
        }
        #endregion

        #region Global/Static Public Methods

        /// <summary>
        /// Get a PooledList that is empty or (if <paramref name="initialCapacity">initialCapacity</paramref> 
        /// is greater than zero) has an initial capacity of
        /// initialCapacity.  This routine will as often as possible supply a PooledList from
        /// a separate pool, and if not it will supply a newly allocated object.
        /// 
        /// The actual amount of memory that will be allocated will be rounded up to the next 
        /// power of 2.
        /// </summary>
        /// <param name="initialCapacity"></param>
        /// <returns></returns>
        public static PooledList<T> Get(int initialCapacity = MinCapacity)
        {
            // Both the pool of wrappers and the buffer sub pools are shared by every caller of
            // this T, so all access goes through PoolLock.
            lock (PoolLock)
            {
                PooledList<T> list;

                // Wrappers are taken from the end of Pool so removal is constant time.
                int poolIndex = Pool.Count - 1;
                if (poolIndex < 0)
                {
                    list = new PooledList<T>();
                }
                else
                {
                    list = Pool[poolIndex];
                    Pool.RemoveAt(poolIndex);
                }

                // Every wrapper, new or recycled, gets a fresh buffer here; a wrapper in Pool
                // never holds one.
                list.OnGet(GetList(initialCapacity));

                return list;
            }
        }

        /// <summary>
        /// Puts <i>list</i> back in the memory manager and recycles the memory.
        /// </summary>
        /// <param name="list"></param>
        private static void Release(PooledList<T> list)
        {
            lock (PoolLock)
            {
                // IsInPool guards against a second Dispose, which would otherwise release the same
                // buffer twice and put the wrapper in Pool twice, letting two callers share it.
                if (list.IsInPool == false)
                {
                    Release(list.Buffer);
                    list.OnRelease();
                    // Wrappers past MaxRetainedPooledLists are dropped and left to the garbage
                    // collector.
                    if (Pool.Count < MaxRetainedPooledLists)
                    {
                        Pool.Add(list);
                    }
                }
            }
        }
        #endregion

        #region Subclasses

        #region List Enumerator class
        /// <summary>
        /// Enumerators are recycled through their own pool, so a foreach over a PooledList
        /// allocates nothing once the pool is warm.
        /// </summary>
        private class PooledListEnumerator : IEnumerator<T>
        {
            private PooledList<T> List;
            private int CurrentIndex;
            private int Version;

            T _Current;

            public static PooledListEnumerator Get(PooledList<T> list)
            {
                PooledListEnumerator pooledListEnumerator = Pool.Get();
                pooledListEnumerator.List = list;
                pooledListEnumerator.Version = list.Version;
                pooledListEnumerator.CurrentIndex = -1;
                return pooledListEnumerator;
            }

            #region IEnumerator<T> members

            public T Current
            {
                get { return _Current; }
            }

            object IEnumerator.Current
            {
                get { return Current; }
            }

            public void Dispose()
            {
                // Clearing the list and current item stops a pooled enumerator from keeping a
                // disposed list or its last element alive.
                List = null;
                _Current = default(T);

                Pool.Release(this);
            }

            public bool MoveNext()
            {
                // Any Add, Insert, Remove, RemoveAt or Clear bumps Version, so changing the list
                // during enumeration throws here as List<T> does.
                if (Version != List.Version)
                {
                    throw new InvalidOperationException();
                }

                CurrentIndex++;
                if (CurrentIndex >= List.Buffer.Count)
                {
                    _Current = default(T);
                    // Resetting to -1 at the end means a further MoveNext starts over from the
                    // first element rather than staying at the end.
                    CurrentIndex = -1;
                    return false;
                }

                _Current = List.Buffer[CurrentIndex];

                return true;
            }

            public void Reset()
            {
                _Current = default(T);
                CurrentIndex = -1;
                Version = List.Version;
            }

            #endregion

            #region Pool Members

            static SimpleSafePoolNew<PooledListEnumerator> Pool =
                new SimpleSafePoolNew<PooledListEnumerator>(MaxRetainedPooledLists);

            #endregion
        }

        #endregion

        #endregion

        #region Static Methods

        /// <summary>
        /// Gets a list of the requested initial capacity, or larger.
        /// </summary>
        /// <param name="capacity"></param>
        /// <returns></returns>
        protected static List<T> GetList(int capacity)
        {
            lock (PoolLock)
            {
                // Capacities not yet seen extend the lookup tables first; the tables only grow,
                // never shrink.
                if (capacity >= RoundedUpCapacity.Count)
                {
                    EnsureCapacityCanBeHandled(capacity);
                }

                List<List<T>> subPool = ListSubPoolList[CapacityToSubPool[capacity]];

                int count = subPool.Count;
                int index = count - 1;
                if (index < 0)
                {
                    // An empty sub pool means a new buffer, sized to the rounded-up power of two
                    // so it can later be returned to the same sub pool; for example 5 becomes 8.
                    return new List<T>(RoundedUpCapacity[capacity]);
                }

                List<T> list = subPool[index];
                subPool.RemoveAt(index);
                return list;
            }
        }

        /// <summary>
        /// Puts <i>List</i> back in the memory manager and recycles the memory.
        /// </summary>
        /// <param name="list"></param>
        protected static void Release(List<T> list)
        {
            lock (PoolLock)
            {
                // Only buffers whose capacity is exactly one of the power-of-two sizes are taken
                // back; a List<T> that grew by itself to another size, or past the largest tracked
                // capacity, is dropped.
                if (list.Capacity < RoundedUpCapacity.Count &&
                    RoundedUpCapacity[list.Capacity] == list.Capacity)
                {
                    // Clearing before pooling releases references held by the buffer, so pooled
                    // memory keeps no game objects alive.
                    list.Clear();

                    int subPoolIndex = CapacityToSubPool[list.Capacity];

                    List<List<T>> subPool = ListSubPoolList[subPoolIndex];

                    // Each sub pool is capped so a burst of large lists cannot pin memory forever.
                    if (subPool.Count < MaxRetainedInSubPool[subPoolIndex])
                    {
                        subPool.Add(list);
                    }
                }
            }
        }

        /// <summary>
        /// Sets up all of the internal pools required to allocate and return lists of
        /// <paramref name="maxCapacity"/>
        /// </summary>
        private static void EnsureCapacityCanBeHandled(int maxCapacity)
        {
            // Round up to next power of two
            maxCapacity = ExtraMath.GetNextLargerOrEqualPowerOf2(maxCapacity);

            // Continues from the last capacity already filled, so each capacity gets exactly one
            // table entry and repeated calls are cheap.
            for (int capacity = CapacityToSubPool.Count; capacity <= maxCapacity; capacity++)
            {
                int nextLargerOrEqualPowerOf2, powerOf2;
                ExtraMath.GetNextLargerOrEqualPowerOf2(capacity, out nextLargerOrEqualPowerOf2, out powerOf2);

                RoundedUpCapacity.Add(nextLargerOrEqualPowerOf2);

                // Sub pool 0 holds buffers of MinCapacity (2^2), so the index
                //  is the power of 2 minus 2
                int subPoolIndex = powerOf2 - 2;
                CapacityToSubPool.Add(subPoolIndex);

                // Sub pools are added in order of increasing power of two, so this index is at
                // most one past the end.
                if (subPoolIndex >= ListSubPoolList.Count)
                {
                    int maxToRetain = CalculateMaxToRetain(powerOf2);
                    ListSubPoolList.Add(new List<List<T>>(maxToRetain));
                    MaxRetainedInSubPool.Add(maxToRetain);
                }
            }
        }
        #endregion

        private static int CalculateMaxToRetain(int capacityAs2ToPowerOf)
        {
            // Retention falls as buffers grow: 2^20 / capacity, capped at 1024. A 4-slot buffer
            // keeps min(1024, 2^18) = 1024 spares, a 2^16 buffer keeps 16 and a 2^20 buffer keeps
            // 1.
            return Math.Min(MaxRetainedBuffersAtAnyCapacity, (int)Math.Pow(2, (MaxCapacityIs2ToPowerOf - capacityAs2ToPowerOf)));
        }
        #endregion

        #region Constructors/Initializers/Finalizers

        // Constructor is not public...  Use Get
        protected PooledList()
        {
        }
        
        #endregion

        #region Properties/Fields/Events/Indexer

        #region Public/Protected

        #region Buffer
        public List<T> Buffer { get; protected set; }
        #endregion

        #region IsInPool
        public bool IsInPool { get; private set; }
        #endregion

        #region StandaloneReadOnly
        private ReadOnlyCollection<T> SingleReadOnlyWrapper;
        #endregion
        #endregion

        #region Protected Internal
        /// <summary>
        /// Version is -1 while the wrapper sits in the pool and restarts at 0 on each Get.
        /// </summary>
        protected int Version { get; private set; }
        #endregion

        #region IList<T> Properties
        public int Count
        {
            get { return Buffer.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        #endregion

        #region Indexer
        public T this[int index]
        {
            get { return Buffer[index]; }
            set { Buffer[index] = value; }
        }
        #endregion

        #endregion

        #region Methods

        #region Public/Protected

        #region IList<T> Implementation

        #region IndexOf
        public int IndexOf(T item)
        {
            return Buffer.IndexOf(item);
        }
        #endregion

        #region Insert
        public void Insert(int index, T item)
        {
            EnsureHasAdditionalCapacity(1);
            Buffer.Insert(index, item);
            ++Version;
        }

        #endregion

        #region RemoveAt
        public void RemoveAt(int index)
        {
            Buffer.RemoveAt(index);
            ++Version;
        }
        #endregion

        #region Add
        public void Add(T item)
        {
            EnsureHasAdditionalCapacity(1);
            Buffer.Add(item);
            ++Version;
        }

        /// <summary>
        /// Each element goes through Add, so Version and capacity growth are handled per item; the
        /// count of the source is not used to presize.
        /// </summary>
        public void AddRange(IEnumerable<T> enumerable)
        {
            foreach (var element in enumerable)
            {
                Add(element);
            }
        }
        #endregion

        #region Clear
        public void Clear()
        {
            Buffer.Clear();
            ++Version;
        }
        #endregion

        #region Contains
        public bool Contains(T item)
        {
            return Buffer.Contains(item);
        }
        #endregion

        #region CopyTo
        public void CopyTo(T[] array, int arrayIndex)
        {
            Buffer.CopyTo(array, arrayIndex);
        }
        #endregion

        #region Remove
        public bool Remove(T item)
        {
            if (Buffer.Remove(item))
            {
                ++Version;
                return true;
            }

            return false;
        }
        #endregion

        #region Enumeration
        public virtual IEnumerator<T> GetEnumerator()
        {
            return PooledListEnumerator.Get(this);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
        #endregion

        #region Dispose
        public virtual void Dispose()
        {
            Release(this);
        }
        #endregion

        #endregion

        #region OnGet
        protected virtual void OnGet(List<T> buffer)
        {
            Buffer = buffer;
            IsInPool = false;
            Version = 0;
        }
        #endregion

        #region OnRelease
        protected virtual void OnRelease()
        {
            // Dropping Buffer makes any use of a disposed wrapper fail with a
            // NullReferenceException rather than quietly touching a buffer now owned by another
            // list.
            Buffer = null;
            IsInPool = true;
            Version = -1;
        }
        #endregion

        #region AsReadOnly
        /// <summary>
        /// Returns a read-only wrapper around this list.  The wrapper is created once and
        /// reused, and it reads through to the current Buffer, so it must not be used
        /// after this list has been disposed.
        /// </summary>
        /// <returns></returns>
        public IList<T> AsReadOnly()
        {
            if (SingleReadOnlyWrapper == null)
            {
                // The wrapper reads through this PooledList rather than Buffer, so it sees buffer
                // swaps caused by growth.
                SingleReadOnlyWrapper = new ReadOnlyCollection<T>(this);
            }
            return SingleReadOnlyWrapper;
        }
        #endregion

        #region CountAndDispose
        public int CountAndDispose(bool disposeContents = false)
        {
            // Count is read before Dispose because Dispose nulls Buffer.
            int count = Buffer.Count;

            if (disposeContents)
            {
                MemoryHelper.DisposeContentsAndClear(this);
            }

            // Contents are disposed before the list itself, while Buffer still refers to them.
            Dispose();

            return count;
        }
        #endregion

        #endregion

        #region Private

        #region EnsureHasAdditionalCapacity
        private void EnsureHasAdditionalCapacity(int additionalCapacity)
        {
            // Growth goes through the pool instead of letting List<T> double itself, so the new
            // buffer has a pooled power-of-two size; for example 9 items in an 8-slot buffer get a
            // 16-slot buffer.
            int requestedCapacity = Buffer.Count + additionalCapacity;

            if (requestedCapacity > Buffer.Capacity)
            {
                // Resize the buffer and copy over

                if (requestedCapacity > MaxCapacity)
                {
                    // Above 2^20 elements the pool cannot supply a buffer, so the operation fails
                    // before anything is copied.
                    throw new ArgumentOutOfRangeException("That operation would exceed the maximum allowed capacity");
                }

                List<T> newList = GetList(requestedCapacity);

                for (int i = 0; i < Buffer.Count; i++)
                {
                    newList.Add(Buffer[i]);
                }

                // The old buffer is released only after every element has been copied out of it,
                // since Release clears it.
                Release(Buffer);
                Buffer = newList;
            }
        }
        #endregion

        #endregion

        #endregion
    }

    public static class PooledListHelper
    {
        /// <summary>
        /// The caller owns the returned list and must dispose it to return its memory.
        /// </summary>
        public static PooledList<T> ToPooledList<T>(this IEnumerable<T> source)
        {
            IList<T> ilist = source as IList<T>;
            if (ilist != null)
            {
                // An IList is read by index so its count can presize the buffer and no enumerator
                // is allocated.
                PooledList<T> toReturn = PooledList<T>.Get(ilist.Count);
                for (int i = 0; i < ilist.Count; i++)
                {
                    toReturn.Add(ilist[i]);
                }

                return toReturn;
            }

            int count = 0;

            ICollection<T> collection = source as ICollection<T>;
            if (collection != null)
            {
                count = collection.Count;
            }

            // A count of 0, for sources that are not collections, still yields a MinCapacity
            // buffer, and the list grows through the pool as items arrive.
            PooledList<T> result = PooledList<T>.Get(count);

            foreach (var item in source)
            {
                result.Add(item);
            }

            return result;
        }
    }
}
