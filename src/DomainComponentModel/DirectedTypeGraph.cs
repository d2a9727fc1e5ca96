/*
 * Stores instances as nodes keyed by their type and returns them ordered by the Before and After
 * attributes on those types. Each instance is accepted once, its type's attributes supply the
 * edges, and GetOrdered yields the graph's topological sort.
 */
using System;
using System.Collections.Generic;

using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.DomainComponentModel
{
    public class DirectedTypeGraph<TBaseType>
        where TBaseType : class
    {
        private DirectedGraph<Type, TBaseType> Graph = new DirectedGraph<Type, TBaseType>();

        private HashSet<TBaseType> Instances = new HashSet<TBaseType>();

        public bool AddInstance(TBaseType instance)
        {
            // Uses the runtime type; the other overload lets the caller choose whose attributes
            // are read.
            return AddInstance(instance.GetType(), instance);
        }

        public bool AddInstance(Type instanceType, TBaseType instance)
        {
            // Returns false and changes nothing when this instance was already added.
            if (!Instances.Contains(instance))
            {
                Instances.Add(instance);
                Graph.AddNode(instanceType, instance);

                foreach (var attribute in instanceType.GetCustomAttributes(typeof(Before), true))
                {
                    var beforeAttribute = attribute as Before;
                    // An attribute with a null type is skipped instead of adding an edge.
                    if (beforeAttribute.OtherType != null)
                    {
                        Graph.AddEdge(instanceType, beforeAttribute.OtherType);
                    }
                }
                foreach (var attribute in instanceType.GetCustomAttributes(typeof(After), true))
                {
                    var afterAttribute = attribute as After;
                    if (afterAttribute.OtherType != null)
                    {
                        Graph.AddEdge(afterAttribute.OtherType, instanceType);
                    }
                }
                return true;
            }
            return false;
        }

        public IEnumerable<TBaseType> GetOrdered()
        {
            return Graph.GetTopologicalSort();
        }
    }
}
