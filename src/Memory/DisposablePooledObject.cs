/*
 * Lets subclasses pool their instances per concrete type, so Dispose hands an object back to a
 * static stack for reuse instead of ending its life. A subclass factory calls the protected Get,
 * which pops an idle instance from Pool<T> or builds one with the first create delegate it was
 * given. Dispose runs OnRelease, optionally resets fields by reflection, and pushes the object
 * unless the stack is full. Get and Dispose both hold GlobalLock, and each Pool<T> registers its
 * counters with SimpleSafePoolTelemetry when it is first used.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using Telmetra.StarDynasties.Engine.Reflection;

namespace Telmetra.StarDynasties.Engine.Memory
{
    /// <summary>
    /// Obtain instances through a subclass factory built on Get and return them with Dispose. After
    /// Dispose, a later Get may hand the same object to another caller, so no reference to it
    /// should be kept. Objects made with new are adopted into their runtime type's pool when
    /// disposed.
    /// </summary>
    public abstract class DisposablePooledObject : IDisposable
    {
        /// <summary>
        /// True from release until the next Get returns the object. It is also set for an instance
        /// the full pool discarded.
        /// </summary>
        public bool IsInPool { get; private set; }
        private Action<DisposablePooledObject> ReleaseToPool;
        /// <summary>
        /// Shared by every pool type. Release takes no lock itself and relies on Dispose holding
        /// this one.
        /// </summary>
        private static readonly object GlobalLock = new object();

        #region Static Cache To Help Pool Release
        
        /// <summary>
        /// Maps each concrete type to its Pool&lt;T&gt;.Release. Each Pool&lt;T&gt; static
        /// constructor fills in its entry, so Dispose can find a pool from the runtime type alone.
        /// </summary>
        private static readonly Dictionary<Type, Action<DisposablePooledObject>> ReleaseDelegateByType = new Dictionary<Type, Action<DisposablePooledObject>>();
        
        private class CachedTypeData
        {
            private const int MaxCaches = 128;
            public readonly Type Type;
            /// <summary>
            /// True only when the type implements ICollection&lt;&gt; and has a public instance
            /// method named Clear. Clear then holds a delegate for that method, and such values are
            /// emptied in place rather than dropped.
            /// </summary>
            public readonly bool HasPublicICollectionTDotClear;
            public readonly bool IsIListT;
            public readonly Action<object> Clear;
            public readonly Action<object> DisposeContentsAndClear;

            /// <summary>
            /// Found by name. Renaming MemoryHelper.DisposeContentsAndClear leaves this null, and
            /// adding a second public static method of that name makes GetMethod throw an
            /// ambiguous-match error when CachedTypeData is first used.
            /// </summary>
            private static readonly MethodInfo DisposeContentsMethod = typeof(MemoryHelper).GetMethod("DisposeContentsAndClear", BindingFlags.Public | BindingFlags.Static);
            private static readonly Dictionary<Type, CachedTypeData> Cache = new Dictionary<Type, CachedTypeData>();

            public static CachedTypeData Get(Type type)
            {
                CachedTypeData result = null;
                if (!Cache.TryGetValue(type, out result))
                {
                    result = new CachedTypeData(type);
                    
                    Cache[type] = result;
                }

                return result;
            }            

            /// <summary>
            /// Scans the type's interfaces once. For ICollection&lt;&gt; it looks for Clear on the
            /// concrete type rather than on the interface. For IList&lt;&gt; it closes
            /// DisposeContentsAndClear over the element type, e.g. List&lt;string&gt; yields
            /// DisposeContentsAndClear&lt;string&gt;.
            /// </summary>
            private CachedTypeData(Type type)
            {
                this.Type = type;
                this.HasPublicICollectionTDotClear = false;
                this.IsIListT = false;
                Type[] implementedInterfaces = type.GetInterfaces();
                for (int i = 0; i < implementedInterfaces.Length; i++)
                {
                    if (implementedInterfaces[i].IsGenericType)
                    {
                        Type genericTypeDefinition = implementedInterfaces[i].GetGenericTypeDefinition();

                        if (!HasPublicICollectionTDotClear && genericTypeDefinition == typeof(ICollection<>))
                        {
                            MethodInfo clearMethod = type.GetMethod("Clear", BindingFlags.Public | BindingFlags.Instance);
                            if (clearMethod != null)
                            {
                                HasPublicICollectionTDotClear = true;
                                Clear = ReflectionHelper.GetMethodDelegate(clearMethod);
                            }
                        }
                        else if (!IsIListT && genericTypeDefinition == typeof(IList<>))
                        {
                            IsIListT = true;
                            MethodInfo disposableContentsMethod = DisposeContentsMethod.MakeGenericMethod(implementedInterfaces[i].GetGenericArguments()[0]);
                            DisposeContentsAndClear = ReflectionHelper.GetStaticGenericMethodDelegate(disposableContentsMethod);
                        }
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// For subclass factories, e.g. Get(() =&gt; new Foo()). createDelegate and maxPoolSize
        /// only take effect on the first call for T.
        /// </summary>
        protected static T Get<T>(Func<T> createDelegate, int maxPoolSize = Pool<T>.DefaultMaxPoolSize) where T : DisposablePooledObject
        {
            return Pool<T>.Get(createDelegate, maxPoolSize);
        }

        public static int GetCountInPool<T>() where T : DisposablePooledObject
        {
            return Pool<T>.Count;
        }

        #region Pool Helper Class
        /// <summary>
        /// One stack per closed type T: an array whose top index is NextIndex, which is -1 when the
        /// stack is empty. The counters change only inside Get and Release.
        /// </summary>
        static class Pool<T> where T : DisposablePooledObject
        {
            public const int DefaultMaxPoolSize = 128;

            public static int MaxPoolSize { get; private set; }

            public static int NumGet { get; private set; }
            public static int NumCreated { get; private set; }
            public static int NumRelease { get; private set; }
            public static int NumDiscarded { get; private set; }

            private static readonly bool IsAutoReset;
            private static readonly List<Action<object>> CachedReleaseActionList = new List<Action<object>>();

            /// <summary>
            /// Requests served from the stack, e.g. 5 gets with 2 creations gives 3.
            /// </summary>
            public static int NumRetrieved { get { return NumGet - NumCreated; } }
            public static int NumKept { get { return NumRelease - NumDiscarded; } }
            /// <summary>
            /// NextIndex -1 gives 0; NextIndex 3 means four instances are waiting.
            /// </summary>
            public static int Count { get { return NextIndex + 1; } }

            private static T[] PooledInstanceArray;
            private static Func<T> Create;
            private static int NextIndex = -1;

            /// <summary>
            /// Runs once per T before the pool is first used, whether from Get, GetCountInPool or
            /// the RunClassConstructor call in Dispose. It sizes the stack to 128 slots and
            /// registers Release and telemetry.
            /// </summary>
            static Pool()
            {
                MaxPoolSize = DefaultMaxPoolSize;
                PooledInstanceArray = new T[MaxPoolSize];

                // inherit is false and the attribute is declared non-inherited, so each concrete
                // pooled class needs its own AutoResetOnRelease.
                object[] attributes =  typeof(T).GetCustomAttributes(typeof(AutoResetOnRelease), false);
                if (attributes.Length > 0)
                {
                    IsAutoReset = true;
                    CacheAutoReleaseActions();
                }
                else
                {
                    IsAutoReset = false;
                }

                lock (GlobalLock)
                {
                    ReleaseDelegateByType[typeof(T)] = Release;
                }
                SimpleSafePoolTelemetry.RegisterPool(new Stats() {
                    NumGetDelegate = () => NumGet
                    , NumCreatedDelegate = () => NumCreated
                    , NumRetrievedDelegate = () => NumRetrieved
                    , NumReleaseDelegate = () => NumRelease
                    , NumDiscardedDelegate = () => NumDiscarded
                    , NumKeptDelegate = () => NumKept
                    , CountDelegate = () => Count
                });
            }

            /// <summary>
            /// Reads the live static counters through delegates instead of copying them. Because it
            /// is nested in Pool&lt;T&gt;, its type carries T as a generic argument, which the
            /// telemetry report uses to name the pool.
            /// </summary>
            private class Stats : ISimpleSafePoolStats
            {
                public Func<int> NumGetDelegate;
                public Func<int> NumCreatedDelegate;
                public Func<int> NumRetrievedDelegate;
                public Func<int> NumReleaseDelegate;
                public Func<int> NumDiscardedDelegate;
                public Func<int> NumKeptDelegate;
                public Func<int> CountDelegate;

                public int NumGet
                {
                    get { return NumGetDelegate(); }
                }

                public int NumCreated
                {
                    get { return NumCreatedDelegate(); }
                }

                public int NumRetrieved
                {
                    get { return NumRetrievedDelegate(); }
                }

                public int NumRelease
                {
                    get { return NumReleaseDelegate(); }
                }

                public int NumDiscarded
                {
                    get { return NumDiscardedDelegate(); }
                }

                public int NumKept
                {
                    get { return NumKeptDelegate(); }
                }

                public int Count
                {
                    get { return CountDelegate(); }
                }
            }

            public static T Get(Func<T> createDelegate, int maxPoolSize = DefaultMaxPoolSize)
            {
                lock (GlobalLock)
                {                 
                    // Validation and configuration happen only here, so an invalid createDelegate
                    // or maxPoolSize passed after the first call is never checked.
                    if (Create == null)
                    {
                        if (createDelegate == null)
                        {
                            throw new ArgumentNullException("createDelegate");
                        }
                        if (maxPoolSize <= 0)
                        {
                            throw new ArgumentException("maxPoolSize can not be equal to or smaller than zero");
                        }
                        Create = createDelegate;
                        MaxPoolSize = maxPoolSize;
                        // The array only grows. maxPoolSize 50 keeps 128 slots but MaxPoolSize
                        // caps storage at 50, while 300 resizes the array to 300.
                        if (MaxPoolSize > PooledInstanceArray.Length)
                        {
                            Array.Resize(ref PooledInstanceArray, MaxPoolSize);
                        }
                    }

                    NumGet++;                 

                    if (NextIndex == -1)
                    {
                        T tempInstance;

                        NumCreated++;
                        tempInstance = Create();
                        tempInstance.ReleaseToPool = Release;
                        tempInstance.IsInPool = false;
                        return tempInstance;
                    }
                    else
                    {
                        T tempInstance = PooledInstanceArray[NextIndex];
                        PooledInstanceArray[NextIndex] = null;
                        NextIndex -= 1;
                        tempInstance.IsInPool = false;
                        return tempInstance;
                    }
                }                
            }

            /// <summary>
            /// Runs from Dispose with GlobalLock held and after OnRelease. It resets fields when
            /// auto-reset is on, even if the object is then discarded, and pushes obj while there
            /// is room. With MaxPoolSize 2 and NextIndex 1, a third release fails 1 &lt; 1, so it
            /// only raises NumDiscarded and the pool keeps no reference.
            /// </summary>
            public static void Release(DisposablePooledObject obj)
            {
                if (IsAutoReset)
                {
                    for (int i = 0; i < CachedReleaseActionList.Count; i++)
                    {
                        CachedReleaseActionList[i](obj);
                    }
                }
                NumRelease++;
                if (NextIndex < MaxPoolSize - 1)
                {
                    PooledInstanceArray[++NextIndex] = obj as T;
                }
                else
                {
                    NumDiscarded++;
                }
                obj.IsInPool = true;
            }

            /// <summary>
            /// Builds one reset action per non-primitive instance field of T. Value-type fields
            /// such as structs and enums go back to their default, and reference fields use the
            /// helpers below. Fields marked IgnoreOnReset keep their values, and primitive fields
            /// such as int, float and bool are never reset.
            /// </summary>
            private static void CacheAutoReleaseActions()
            {
                FieldInfo[] fieldInfos = typeof(T).GetFields(BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic);
                for (int i = 0; i < fieldInfos.Length; i++)
                {
                    if (!fieldInfos[i].FieldType.IsPrimitive)
                    {
                        object[] attributes = fieldInfos[i].GetCustomAttributes(false);
                        bool ignoreOnRelease = false;
                        bool disposeContentsAndClearOnRelease = false;
                        for (int j = 0; j < attributes.Length; j++)
                        {
                            if (attributes[j] is IgnoreOnReset)
                            {
                                ignoreOnRelease = true;
                            }
                            else if (attributes[j] is DisposeContentsAndClearOnReset)
                            {
                                disposeContentsAndClearOnRelease = true;
                            }
                        }
                        if (!ignoreOnRelease)
                        {
                            Action<object> setFieldDefault = ReflectionHelper.GetSetFieldDefaultDelegate(fieldInfos[i]);
            
                            if (fieldInfos[i].FieldType.IsValueType)
                            {
                                CachedReleaseActionList.Add(setFieldDefault);
                            }
                            else
                            {
                                Func<object, object> getFieldValue = ReflectionHelper.GetFieldDelegate(fieldInfos[i]);
            
                                if (disposeContentsAndClearOnRelease)
                                {
                                    CachedReleaseActionList.Add((obj) =>
                                    {
                                        ResetReferenceField_DisposeListContents(obj, getFieldValue, setFieldDefault);
                                    });
                                }
                                else
                                {
                                    CachedReleaseActionList.Add((obj) =>
                                    {
                                        ResetReferenceField(obj, getFieldValue, setFieldDefault);
                                    });
                                }
                            }
                        }
                    }
                }
            }
            
            /// <summary>
            /// Null stays null. A collection with a public Clear is emptied and kept for reuse,
            /// without disposing its elements. Any other value is disposed if it is IDisposable,
            /// and the field is set to null.
            /// </summary>
            private static void ResetReferenceField(object pooledObject, Func<object, object> getFieldValue, Action<object> setFieldNull)
            {
                object memberValue = getFieldValue(pooledObject);
                if (memberValue != null)
                {
                    CachedTypeData cachedData = CachedTypeData.Get(memberValue.GetType());
                    if (cachedData.HasPublicICollectionTDotClear)
                    {
                        cachedData.Clear(memberValue);
                    }
                    else
                    {
                        IDisposable memberAsDisposable = memberValue as IDisposable;
                        if (memberAsDisposable != null)
                        {
                            memberAsDisposable.Dispose();
                        }
                        setFieldNull(pooledObject);
                    }
                }
            }
            
            /// <summary>
            /// Same as ResetReferenceField, except that an IList&lt;&gt; first has each IDisposable
            /// element disposed and is then cleared and kept.
            /// </summary>
            private static void ResetReferenceField_DisposeListContents(object pooledObject, Func<object, object> getFieldValue, Action<object> setFieldNull)
            {
                object memberValue = getFieldValue(pooledObject);
                if (memberValue != null)
                {
                    CachedTypeData cachedData = CachedTypeData.Get(memberValue.GetType());
                    // Checked first because every IList<> also implements ICollection<>, so the
                    // Clear branch would otherwise skip disposing the elements.
                    if (cachedData.IsIListT)
                    {
                        cachedData.DisposeContentsAndClear(memberValue);
                    }
                    else if (cachedData.HasPublicICollectionTDotClear)
                    {
                        cachedData.Clear(memberValue);
                    }
                    else
                    {
                        IDisposable memberAsDisposable = memberValue as IDisposable;
                        if (memberAsDisposable != null)
                        {
                            memberAsDisposable.Dispose();
                        }
                        setFieldNull(pooledObject);
                    }
                }
            }
        }
        #endregion

        public void Dispose()
        {
            lock (GlobalLock)
            {
                // Keeps a double Dispose from pushing one object twice, which would let two later
                // Gets share it.
                if (!IsInPool)
                {
                    OnRelease();
                    if (ReleaseToPool != null)
                    {
                        ReleaseToPool(this);
                    }
                    else if (ReleaseDelegateByType.TryGetValue(GetType(), out ReleaseToPool))
                    {
                        ReleaseToPool(this);
                    }
                    else
                    {
                        // Reached when neither the object nor the pool for its type has been set
                        // up yet. Forcing the Pool<runtime type> static constructor registers its
                        // Release, so the indexer on the next line finds it. Monitor locks are
                        // re-entrant, so the constructor's own lock on GlobalLock does not block
                        // this thread.
                        RuntimeHelpers.RunClassConstructor(typeof(Pool<>).MakeGenericType(GetType()).TypeHandle);
                        ReleaseToPool = ReleaseDelegateByType[GetType()];
                        ReleaseToPool(this);
                    }
                }
            }
        }

        /// <summary>
        /// Subclass hook that runs before field auto-reset and before the object is pushed, once
        /// for each Dispose that actually releases, so fields still hold their values here.
        /// </summary>
        protected virtual void OnRelease() { }

        [AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
        protected class IgnoreOnReset : Attribute
        {
        }

        [AttributeUsage(AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
        protected class DisposeContentsAndClearOnReset : Attribute
        {
        }
    }

    /// <summary>
    /// Opts a class into reflection-based field reset on release. It must be placed on the concrete
    /// class, because neither the attribute usage nor the lookup inherits it.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public class AutoResetOnRelease : Attribute { }
}
