/*
 * Thread-safe stack of reusable objects of a reference type. Get pops the most recently released
 * object or, when the stack is empty, calls the create delegate. Release pushes an object back, or
 * drops it once MaxPoolSize objects are held. Both lock one shared object that guards the array,
 * the index and the counters. Objects are stored as given and nothing here resets them. The
 * constructor can register the pool with SimpleSafePoolTelemetry, and Dispose or the finalizer
 * unregisters it.
 */
using System;
using System.Threading;
using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Memory
{
    public class SimpleSafePool<T> : ISimpleSafePoolStats, IDisposable where T : class
    {
        #region Constants
        public const int DefaultMaxPoolSize = 128;
        #endregion

        #region Properties
        public int MaxPoolSize { get; private set; }


        public int NumGet { get; private set; }
        public int NumCreated { get; private set; }
        public int NumRelease { get; private set; }
        public int NumDiscarded { get; private set; }
        /// <summary>
        /// Gets that were served from the pool; for example, 10 gets with 3 creations means 7
        /// reused objects.
        /// </summary>
        public int NumRetrieved { get { return NumGet - NumCreated; } }
        /// <summary>
        /// Releases that were stored rather than dropped.
        /// </summary>
        public int NumKept { get { return NumRelease - NumDiscarded; } }
        /// <summary>
        /// NextIndex is the top slot and -1 when empty, so Count runs from 0 to MaxPoolSize.
        /// </summary>
        public int Count { get { return NextIndex + 1; } }
        #endregion

        #region PrivateFields
        private object Lock = new object();
        private T[] PooledInstanceArray;
        /// <summary>
        /// Slots 0 through NextIndex hold objects, and every slot above it is null.
        /// </summary>
        private int NextIndex = -1;
        private Func<T> Create;

        #endregion

        #region Constructors

        /// <summary>
        /// maxPoolSize must be positive, since the array is allocated with that size.
        /// createDelegate is not checked until Get has to create an object.
        /// canRetainManagedResources tells that pooled objects keep their managed memory (such as a
        /// cleared collection's buckets) while they wait in the pool.
        /// </summary>
        public SimpleSafePool(Func<T> createDelegate, int maxPoolSize = DefaultMaxPoolSize, bool registerWithTelemetry = true, bool canRetainManagedResources = false)
        {
            this.Create = createDelegate;
            this.MaxPoolSize = maxPoolSize;
            this.PooledInstanceArray = new T[MaxPoolSize];
            if (registerWithTelemetry)
            {
                SimpleSafePoolTelemetry.RegisterPool(this);
            }
        }
        #endregion

        #region Finalizer
        ~SimpleSafePool()
        {
            Dispose();
        }
        #endregion

        #region Public Disposable and Pool Methods
        public void Dispose()
        {
            SimpleSafePoolTelemetry.UnregisterPool(this);
        }

        public T Get()
        {
            lock (Lock)
            {
                NumGet++;
                if(NextIndex == -1)
                {
                    NumCreated++;
                    // Create runs inside the lock, so a slow factory holds up other callers; the
                    // new object is handed out and not stored.
                    return Create();
                }
                else
                {
                    T tempInstance = PooledInstanceArray[NextIndex];
                    // Clearing the slot stops the array from keeping a reference to an object now
                    // in use.
                    PooledInstanceArray[NextIndex] = null;
                    NextIndex -= 1;
                    return tempInstance;
                }
            }
        }

        public void Release(T obj)
        {
            lock(Lock)
            {
                NumRelease++;
                // With MaxPoolSize 128, a release when NextIndex is 127 finds the array full and
                // only counts a discard.
                if (NextIndex < MaxPoolSize - 1)
                {
                    PooledInstanceArray[++NextIndex] = obj;
                }
                else
                {
                    NumDiscarded++;
                }
            }
        }
        #endregion
    }

    public class SimpleSafePoolNew<T> : SimpleSafePool<T> where T : class, new()
    {
        /// <summary>
        /// Objects come from the parameterless constructor, and telemetry registration stays on
        /// through the base defaults.
        /// </summary>
        public SimpleSafePoolNew(int maxPoolSize = DefaultMaxPoolSize) : base(() => new T(), maxPoolSize) {  }        
    }
}
