/*
 * Gives a game object its components, storing them in a map keyed by type. Each component is
 * registered under its exact type, every base type, and every interface, so Get and AppendAll can
 * look it up by any of them. Lists for a shared type are sorted lazily by the library's component
 * order. Enable and Disable drive the component lifecycle (OnAttach, OnEnable, OnStart, OnDisable)
 * through ExecuteSafelyForAll. That method walks a copy of the components, skips ones no longer
 * attached, and logs exceptions instead of propagating them. The exact-type components that are
 * persistable are saved, and the map is rebuilt from them on load.
 */
using System;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Utility;
using log4net;
using System.Linq;

namespace Telmetra.StarDynasties.Engine.DomainComponentModel
{
    // an entity is really just an indexed view into the component list
    internal class Entity : IPersistable
    {
        /// <summary>
        /// A new entity gets a fresh ID from the game and starts disabled; its components are
        /// attached later.
        /// </summary>
        internal Entity(Game game)
        {
            Game = game;
            ID = Game.GetNextUniqueID();
            IsEnabled = false;
            Log = LogManager.GetLogger(GetType());
            ComponentBuffer = new List<Component>(ComponentBufferSize);
        }

        /// <summary>
        /// Rebuilds the members that are not persistable properties (Game, Log, ComponentBuffer)
        /// and rebinds every component to this entity. It then lets subclasses finish their setup
        /// in InitializeExt.
        /// </summary>
        internal void Initialize(Game game)
        {
            Game = game;
            Log = LogManager.GetLogger(GetType());
            ComponentBuffer = new List<Component>(ComponentBufferSize);

            ExecuteSafelyForAll<Component>(c => c.SetRefs(Game, this));
            InitializeExt(game);
        }

        internal virtual void InitializeExt(Game game)
        {
        }

        internal virtual void Loaded()
        {
        }

        /// <summary>
        /// Runs in order: mark enabled, notify the game, attach the library's on-enable components
        /// and call their OnAttach, then OnEnable for all, then OnStart for all. A second call
        /// while already enabled does nothing.
        /// </summary>
        internal void Enable()
        {
            if (!IsEnabled)
            {
                if (Log.IsDebugEnabled)
                    Log.Debug(ToString() + "(" + ID + ") has been enabled");

                IsEnabled = true;
                Game.EntityEnabled(this);

                // attach set
                List<Component> attachBuffer = ComponentBuffer.Count > 0 ? new List<Component>() : ComponentBuffer;
                Game.ComponentLibrary.AttachOnEnable(this, attachBuffer);
                // The attach set is in attachBuffer, so it is walked directly;
                // ExecuteSafelyForAll<T>(action) should not run until the buffer is cleared, since it
                // treats a non-empty ComponentBuffer as a nested call.
                ExecuteSafelyForAll(attachBuffer, (Component c) => c.OnAttach());
                attachBuffer.Clear();

                // on enable
                ExecuteSafelyForAll((Component c) =>
                {
                    // IsEnabled is rechecked per component because an earlier handler may have
                    // disabled the entity mid-walk. The remaining components then skip OnEnable.
                    if (IsEnabled)
                        c.OnEnable();
                });

                // after on enable
                ExecuteSafelyForAll((Component c) =>
                {
                    if (IsEnabled)
                        c.OnStart();
                });
            }
        }

        /// <summary>
        /// Calls OnDisable on each component and removes those the library marks detach-on-disable.
        /// Removing during the walk works because the walk goes over a copied list.
        /// </summary>
        internal void Disable()
        {
            if (IsEnabled)
            {
                if (Log.IsDebugEnabled)
                    Log.Debug(ToString() + " has been disabled");

                IsEnabled = false;
                ExecuteSafelyForAll((Component c) =>
                {
                    if (!IsEnabled) // don't bother calling OnDisable if we've been re-enabled
                        c.OnDisable();

                    if (!IsEnabled && Game.ComponentLibrary.IsDetachOnDisable(c)) // don't bother detaching if we've been re-enabled
                        // do removal here instead of just clearing in case the entity was re-enabled before this update cycle
                        //  don't want to put these components out of order by re-adding them
                        Remove(c);
                });
            }
        }

        /// <summary>
        /// At most one component per exact type: a repeated Add&lt;T&gt; returns the existing
        /// instance and fires no events.
        /// </summary>
        public T Add<T>() where T : Component
        {
            Type type = typeof (T);
            return Add(type, true) as T;
        }

        internal Component Add(Type typeofT, bool doAttachStart)
        {
            TypeData typeData;
            if (!ComponentMap.TryGetValue(typeofT, out typeData))
            {
                typeData = new TypeData();
                ComponentMap[typeofT] = typeData;
            }

            if (typeData.ComponentOfExactType != null)
                return typeData.ComponentOfExactType;

            // The type needs a public parameterless constructor for Activator.CreateInstance.
            Component cmp = Activator.CreateInstance(typeofT) as Component;
            cmp.SetRefs(Game, this);
            typeData.ComponentOfExactType = cmp;

            AddToComponentMap(cmp, typeofT);

            // fire events
            if (doAttachStart)
            {
                try
                {
                    cmp.OnAttach();

                    // OnAttach may have removed the component again, so OnEnable and OnStart run
                    // only while it is still attached and the entity is enabled.
                    if (cmp.Entity == this && IsEnabled)
                        cmp.OnEnable();

                    if (cmp.Entity == this && IsEnabled)
                        cmp.OnStart();
                }
                catch (Exception ex)
                {
                    // The exception is only logged, and the component is still returned and stays
                    // registered.
                    Log.Error("Exception while adding a component", ex);
                }
            }

            return cmp;
        }

        private void AddToComponentMap(Component cmp, Type exactType)
        {
            // add to type specific first so components are added ordered
            AddToTypeData(cmp, exactType, exactType);

            for (Type altType = exactType.BaseType; altType != null; altType = altType.BaseType)
                AddToTypeData(cmp, exactType, altType);

            foreach (var iface in exactType.GetInterfaces())
                AddToTypeData(cmp, exactType, iface);
        }

        private void AddToTypeData(Component cmp, Type exactType, Type altType)
        {
            TypeData typeData;
            if (!ComponentMap.TryGetValue(altType, out typeData))
            {
                typeData = new TypeData();
                ComponentMap[altType] = typeData;
            }

            typeData.ComponentList.Add(cmp);
            // The list is marked dirty rather than sorted now; EnsureComponentListCorrect sorts it
            // on the next read.
            typeData.IsComponentListDirty = true;
        }

        /// <summary>
        /// Only removes a component registered under T as its exact type; calling this with a base
        /// type or interface type does nothing.
        /// </summary>
        public void Remove<T>() where T : Component
        {
            Type type = typeof (T);
            TypeData typeData;
            if (ComponentMap.TryGetValue(typeof (T), out typeData) && typeData.ComponentOfExactType != null)
                Remove(typeData.ComponentOfExactType, type);
        }

        internal void Remove(Component component)
        {
            if (component != null)
                Remove(component, component.GetType());
        }

        private void Remove(Component component, Type type)
        {
            // Passing null as the entity means ExecuteSafely's check cmp.Entity == this fails for
            // this component, so any walk already in progress skips it.
            component.SetRefs(Game, null);

            using (PooledList<Type> buffer = PooledList<Type>.Get(ComponentBufferSize))
            {
                foreach (var pair in ComponentMap)
                {
                    if (pair.Key == type)
                        pair.Value.ComponentOfExactType = null;

                    if (pair.Value.ComponentList.Remove(component))
                    {
                        pair.Value.IsComponentListDirty = true;

                        // Emptied type keys are collected and deleted after the loop, because the
                        // dictionary cannot be changed while it is being enumerated.
                        if (pair.Value.ComponentList.Count == 0)
                            buffer.Add(pair.Key);
                    }
                }

                for (int i = 0; i < buffer.Count; i++)
                    ComponentMap.Remove(buffer[i]);
            }
        }

        /// <summary>
        /// Returns the exact-type component if there is one. Otherwise it returns the first
        /// component registered under T in library order, or null if none.
        /// </summary>
        public T Get<T>() where T : class
        {
            Type typeofT = typeof (T);

            TypeData typeData;
            if (ComponentMap.TryGetValue(typeofT, out typeData))
            {
                if (typeData.ComponentOfExactType != null)
                    return typeData.ComponentOfExactType as T;

                EnsureComponentListCorrect(typeofT, typeData);

                if (typeData.ComponentList.Count == 0)
                    return null;

                return typeData.ComponentList[0] as T;
            }

            return null;
        }

        public T GetChecked<T>() where T : class
        {
            T cmp = Get<T>();
            if (cmp == null)
                throw new ComponentNotFoundException("Could not find component of type " + typeof(T).Name);
            return cmp;
        }

        /// <summary>
        /// Unlike Get&lt;T&gt;, this logs an error when nothing is registered under the type.
        /// </summary>
        internal Component Get(Type typeofT)
        {
            TypeData typeData;
            if (ComponentMap.TryGetValue(typeofT, out typeData))
            {
                if (typeData.ComponentOfExactType != null)
                    return typeData.ComponentOfExactType;

                EnsureComponentListCorrect(typeofT, typeData);

                if (typeData.ComponentList.Count == 0)
                    return null;

                return typeData.ComponentList[0];
            }

            Log.Error(typeofT.FullName + " cannot be returned because a Component of that type is not attached");
            return null;
        }

        internal Component GetExact(Type typeOfT)
        {
            TypeData typeData;
            if (ComponentMap.TryGetValue(typeOfT, out typeData) && typeData.ComponentOfExactType != null)
                return typeData.ComponentOfExactType;
            return null;
        }

        /// <summary>
        /// With no list given, a pooled list is returned and the caller must dispose it. A given
        /// list is appended to, not cleared. Every entry is registered under T, so each as-cast
        /// succeeds.
        /// </summary>
        public IList<T> AppendAll<T>(IList<T> cmpList = null) where T : class
        {
            Type typeofT = typeof (T);

            TypeData typeData;
            if (ComponentMap.TryGetValue(typeofT, out typeData))
            {
                EnsureComponentListCorrect(typeofT, typeData);
                if (cmpList == null)
                    cmpList = PooledList<T>.Get(typeData.ComponentList.Count);

                for (int i = 0; i < typeData.ComponentList.Count; i++)
                    cmpList.Add(typeData.ComponentList[i] as T);
            }
            else
            {
                if (cmpList == null)
                    cmpList = PooledList<T>.Get(0);
            }

            return cmpList;
        }

        private void GetAll<T>(List<Component> cmpList)
        {
            Type typeofT = typeof(T);

            TypeData typeData;
            if (ComponentMap.TryGetValue(typeofT, out typeData))
            {
                EnsureComponentListCorrect(typeofT, typeData);

                for (int i = 0; i < typeData.ComponentList.Count; i++)
                    cmpList.Add(typeData.ComponentList[i]);
            }
        }

        /// <summary>
        /// Sorts at most once per change: dirty is set by every add and remove, and cleared here
        /// after sorting.
        /// </summary>
        private void EnsureComponentListCorrect(Type typeofT, TypeData typeData)
        {
            if (typeData.IsComponentListDirty)
            {
                typeData.ComponentList.Sort(Game.ComponentLibrary.ComponentOrder);
                typeData.IsComponentListDirty = false;
            }
        }

        /// <summary>
        /// The entity's own Trim runs first, then Trim on each ITrimmable component.
        /// </summary>
        internal void TrimAll()
        {
            Trim();
            ExecuteSafelyForAll((ITrimmable c) => c.Trim());
        }

        protected virtual void Trim()
        {
        }

        /// <summary>
        /// Shares ComponentBuffer with every caller, so a nested call from inside an action walks a
        /// separate list instead of overwriting the list being walked. The components are copied first so actions
        /// may add or remove components during the walk.
        /// </summary>
        internal void ExecuteSafelyForAll<T>(Action<T> action) where T : class
        {
            // A non-empty buffer means an outer walk is still using it, so this call builds its
            // own list.
            if (ComponentBuffer.Count > 0)
            {
                List<Component> nested = new List<Component>();
                GetAll<T>(nested);
                ExecuteSafelyForAll(nested, action);
                return;
            }
            GetAll<T>(ComponentBuffer);
            ExecuteSafelyForAll(ComponentBuffer, action);
            ComponentBuffer.Clear();
        }

        internal void ExecuteSafelyForAll<T>(List<Component> componentList, Action<T> action) where T : class
        {
            // Entries that are not T become null here, and ExecuteSafely skips them.
            foreach (object cmp in componentList)
                ExecuteSafely(cmp as T, action);
        }

        private void ExecuteSafely<T>(T handler, Action<T> action)
        {
            Component cmp = handler as Component;
            // Components removed or moved since the snapshot was taken no longer report this
            // entity and are skipped. A throwing handler is logged, so the rest of the walk
            // continues.
            if ((cmp != null) && (cmp.Entity == this))
            {
                try
                {
                    action(handler);
                }
                catch (Exception ex)
                {
                    Log.Error("Exception while executing an event on entity", ex);
                }
            }
        }

        #region fields

        public Game Game { get; private set; }

        [PersistableProperty]
        public int ID { get; private set; }

        [PersistableProperty]
        public bool IsEnabled { get; private set; }

        /// <summary>
        /// ComponentOfExactType is set only under the key equal to the component's own type.
        /// ComponentList holds everything registered under the key, whether by exact type, base
        /// type, or interface.
        /// </summary>
        private class TypeData
        {
            public Component ComponentOfExactType;
            public readonly XList<Component> ComponentList = new XList<Component>(4);
            public bool IsComponentListDirty;
        }

        private Dictionary<Type, TypeData> ComponentMap = new Dictionary<Type, TypeData>();

        protected ILog Log { get; private set; }

        #endregion

        #region persistence

        /// <summary>
        /// Initial capacity for ComponentBuffer and for the pooled type list used in Remove.
        /// </summary>
        const int ComponentBufferSize = 32;
        List<Component> ComponentBuffer;

        [PersistableProperty]
        private IEnumerable<IPersistable> ComponentPersistence
        {
            get
            {
                if (ComponentMap == null)
                    return null;

                // Only exact-type entries are taken, so each component is saved once even though
                // it appears under several keys.
                return ComponentMap
                    .Values
                    .Select(t => t.ComponentOfExactType)
                    .Where(c => c != null && c is IPersistable)
                    .Cast<IPersistable>();
            }

            set
            {
                if (value != null)
                {
                    // Loading replaces the whole map and re-registers each saved component under
                    // all of its types, just as Add would, but no lifecycle events fire.
                    ComponentMap = new Dictionary<Type, TypeData>();

                    foreach (IPersistable persistable in value)
                    {
                        Type type = persistable.GetType();

                        TypeData typeData;
                        if (!ComponentMap.TryGetValue(type, out typeData))
                        {
                            typeData = new TypeData();
                            ComponentMap[type] = typeData;
                        }

                        Component cmp = persistable as Component;
                        typeData.ComponentOfExactType = cmp;
                        cmp.SetRefs(Game, this);
                        AddToComponentMap(cmp, type);
                    }
                }
            }
        }

        #endregion
    }
}
