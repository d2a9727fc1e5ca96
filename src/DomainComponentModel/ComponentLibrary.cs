/*
 * Builds a catalogue of the component types in this assembly and attaches them to entities in a
 * fixed order. The constructor reads the attributes of each non-abstract Component subclass into
 * per-entity-type tables for the create and enable events. It also notes which types are
 * persistable or detach on disable, and it registers every type with ComponentOrder. The
 * per-entity graphs are sorted only after all types are read, because Before and After may name
 * types that are registered later. AttachOnCreate, AttachOnLoad and AttachOnEnable then replay the
 * sorted lists onto a given entity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.DomainComponentModel
{
    class ComponentLibrary
    {
        /// <summary>
        /// Only this assembly is scanned, so Component subclasses defined elsewhere are never
        /// attached by this class.
        /// </summary>
        private static Assembly Assembly = typeof(ComponentLibrary).Assembly;

        private Game Game;

        public readonly ComponentOrder ComponentOrder = new ComponentOrder();

        /// <summary>
        /// Keyed by the exact entity type from the attribute, and the attach methods look up
        /// entity.GetType(). A component registered for a base entity type is therefore not
        /// attached to instances of its subclasses.
        /// </summary>
        private Dictionary<Type, TypeData> OnCreateComponents = new Dictionary<Type, TypeData>();
        private Dictionary<Type, TypeData> OnEnableComponents = new Dictionary<Type, TypeData>();

        private HashSet<Type> PersistableComponents = new HashSet<Type>();
        private HashSet<Type> DetachOnDisableComponents = new HashSet<Type>();

        /// <summary>
        /// Ordering data for one entity type and one event. OrderedComponentList is empty until
        /// OrderAttachEvents replaces it with the graph's topological sort.
        /// </summary>
        private class TypeData
        {
            public DirectedGraph<Type> Graph = new DirectedGraph<Type>();
            public List<Type> OrderedComponentList = new List<Type>();

            public HashSet<Type> AttachOnLoadEvenIfPersistable = new HashSet<Type>();
        }

        public ComponentLibrary(Game game)
        {
            this.Game = game;
            var types = Assembly.GetTypes().Where(type => type.IsSubclassOf(typeof(Component)));
            foreach(Type type in types)
            {
                if(!type.IsAbstract)
                {
                    HandleOnCreateComponent(type);
                    HandleOnEnableComponent(type);
                    HandlePersistableComponent(type);
                    HandleDetachOnDisableComponent(type);
                    ComponentOrder.AddType(type);
                }
            }
            OrderAttachEvents(OnCreateComponents);
            OrderAttachEvents(OnEnableComponents);
        }

        private void OrderAttachEvents(Dictionary<Type, TypeData> onEventComponents)
        {
            foreach(var kvp in onEventComponents)
            {
                var list = kvp.Value.Graph.GetTopologicalSort();
                // A null sort means this entity type's components could not be ordered, and
                // construction of the library fails.
                if(list == null)
                {
                    throw new Exception("TODO: Handle gracefully");
                }
                kvp.Value.OrderedComponentList = list.ToList();
            }
        }

        private void HandleOnCreateComponent(Type componentType)
        {
            // Attributes are read with inherit set to true, so a subclass also attaches wherever
            // its base is declared to attach. Each named entity type gets its own TypeData.
            foreach(var attr in componentType.GetCustomAttributes(typeof(AttachOnCreate), true))
            {
                var typedAttr = attr as AttachOnCreate;

                TypeData typeData;
                if(!OnCreateComponents.TryGetValue(typedAttr.ToEntityType, out typeData))
                {
                    typeData = new TypeData();
                    OnCreateComponents.Add(typedAttr.ToEntityType, typeData);
                }

                if(typedAttr.AttachOnLoadEvenIfPersistable)
                {
                    typeData.AttachOnLoadEvenIfPersistable.Add(componentType);
                }

                typeData.Graph.AddNode(componentType);

                // Before gives an edge from this type to the other type, and After gives the
                // reverse. [Before(typeof(B))] on A and [After(typeof(A))] on B therefore add the
                // same edge, and it exists only in this entity type's graph.
                foreach(var beforeAttr in componentType.GetCustomAttributes(typeof(Before), true))
                {
                    typeData.Graph.AddEdge(componentType, (beforeAttr as Before).OtherType);
                }
                foreach(var afterAttr in componentType.GetCustomAttributes(typeof(After), true))
                {
                    typeData.Graph.AddEdge((afterAttr as After).OtherType, componentType);
                }
            }
        }

        /// <summary>
        /// Follows the same steps as HandleOnCreateComponent, but fills the enable-event table.
        /// </summary>
        private void HandleOnEnableComponent(Type componentType)
        {
            foreach(var attr in componentType.GetCustomAttributes(typeof(AttachOnEnable), true))
            {
                var typedAttr = attr as AttachOnEnable;

                TypeData typeData;
                if(!OnEnableComponents.TryGetValue(typedAttr.ToEntityType, out typeData))
                {
                    typeData = new TypeData();
                    OnEnableComponents.Add(typedAttr.ToEntityType, typeData);
                }

                if(typedAttr.AttachOnLoadEvenIfPersistable)
                {
                    typeData.AttachOnLoadEvenIfPersistable.Add(componentType);
                }

                typeData.Graph.AddNode(componentType);

                foreach(var beforeAttr in componentType.GetCustomAttributes(typeof(Before), true))
                {
                    typeData.Graph.AddEdge(componentType, (beforeAttr as Before).OtherType);
                }
                foreach(var afterAttr in componentType.GetCustomAttributes(typeof(After), true))
                {
                    typeData.Graph.AddEdge((afterAttr as After).OtherType, componentType);
                }
            }
        }

        private void HandleDetachOnDisableComponent(Type componentType)
        {
            foreach(var attr in componentType.GetCustomAttributes(typeof(DetachOnDisable), true))
            {
                var typedAttr = attr as DetachOnDisable;

                // [DetachOnDisable(false)] leaves the type out.
                if(typedAttr.IsSet)
                {
                    DetachOnDisableComponents.Add(componentType);
                }
            }
        }

        private void HandlePersistableComponent(Type componentType)
        {
            if(typeof(IPersistable).IsAssignableFrom(componentType))
            {
                PersistableComponents.Add(componentType);
            }
        }

        public void AttachOnCreate(Entity entity)
        {
            var entityType = entity.GetType();

            TypeData typeData;
            if(OnCreateComponents.TryGetValue(entityType, out typeData))
            {
                // The types are added in sorted order, with no check for an existing component of
                // the same type.
                foreach(var typeToAttach in typeData.OrderedComponentList)
                {
                    entity.Add(typeToAttach, false);
                }
            }
        }

        /// <summary>
        /// Create-event components are re-attached unless they are persistable, and enable-event
        /// components are re-attached only if the entity is enabled at load. Example: a persistable
        /// P is skipped unless its attribute passed attachOnLoadEvenIfPersistable as true.
        /// </summary>
        public void AttachOnLoad(Entity entity)
        {
            var entityType = entity.GetType();

            TypeData typeData;
            if(OnCreateComponents.TryGetValue(entityType, out typeData))
            {
                foreach(var typeToAttach in typeData.OrderedComponentList)
                {
                    if(typeData.AttachOnLoadEvenIfPersistable.Contains(typeToAttach) || !PersistableComponents.Contains(typeToAttach))
                    {
                        entity.Add(typeToAttach, false);
                    }
                }
            }

            if(entity.IsEnabled && OnEnableComponents.TryGetValue(entityType, out typeData))
            {
                foreach(var typeToAttach in typeData.OrderedComponentList)
                {
                    // A flagged type is added without the GetExact check. An unflagged
                    // non-persistable type is added only if no component of exactly that type is
                    // already attached, for example one from the create-event list above.
                    if(typeData.AttachOnLoadEvenIfPersistable.Contains(typeToAttach) || (!PersistableComponents.Contains(typeToAttach) && entity.GetExact(typeToAttach) == null))
                    {
                        entity.Add(typeToAttach, false);
                    }
                }
            }
        }

        /// <summary>
        /// Adds, in sorted order, each enable-event component that is missing by exact type, and
        /// appends each new component to the caller's list. Components already present are neither
        /// re-added nor listed.
        /// </summary>
        public void AttachOnEnable(Entity entity, List<Component> addAttachedList)
        {
            var entityType = entity.GetType();

            TypeData typeData;
            if(OnEnableComponents.TryGetValue(entityType, out typeData))
            {
                foreach(var typeToAttach in typeData.OrderedComponentList)
                {
                    if(entity.GetExact(typeToAttach) == null)
                    {
                        addAttachedList.Add(entity.Add(typeToAttach, false));
                    }
                }
            }
        }

        /// <summary>
        /// Matches the exact runtime type; inherited DetachOnDisable attributes were already
        /// counted at registration.
        /// </summary>
        public bool IsDetachOnDisable(Component cmp)
        {
            return DetachOnDisableComponents.Contains(cmp.GetType());
        }
    }
}
