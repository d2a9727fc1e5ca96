/*
 * Keeps one ordering over all component types and compares components by their position in it.
 * Each AddType call adds the type and its Before/After edges to a shared graph and rejects the
 * type if a cycle results. Otherwise it re-sorts the whole graph and rebuilds the index map that
 * Compare reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.DomainComponentModel
{
    class ComponentOrder : IComparer<Component>
    {
        #region IComparer

        private List<Type> MasterOrdering;
        private Dictionary<Type, int> TypeIndexMap = new Dictionary<Type, int>();

        private DirectedGraph<Type> DirectedGraph = new DirectedGraph<Type>();

        /// <summary>
        /// Nulls sort first. A type that was never passed to AddType throws KeyNotFoundException
        /// from the map. Example: A with [Before(typeof(B))] gets a lower index than B, so
        /// Compare(a, b) is negative.
        /// </summary>
        public int Compare(Component x, Component y)
        {
            if (x == null)
            {
                if (y == null)
                    return 0;
                return -1;
            }
            if (y == null)
                return 1;
            var xType = x.GetType();
            var yType = y.GetType();
            return TypeIndexMap[xType].CompareTo(TypeIndexMap[yType]);
        }

        public void AddType(Type componentType)
        {
            if (componentType == null)
                throw new ArgumentNullException(nameof(componentType));
            if (!typeof(Component).IsAssignableFrom(componentType))
                throw new ArgumentException("componentType is not a type that derives from Component");
            DirectedGraph.AddNode(componentType);
            foreach (var attribute in componentType.GetCustomAttributes(typeof(Before), true))
            {
                DirectedGraph.AddEdge(componentType, (attribute as Before).OtherType);
            }
            foreach (var attribute in componentType.GetCustomAttributes(typeof(After), true))
            {
                DirectedGraph.AddEdge((attribute as After).OtherType, componentType);
            }
            // The new node is removed before throwing, and on this path MasterOrdering and
            // TypeIndexMap are left untouched.
            if (!DirectedGraph.IsAcyclic())
            {
                DirectedGraph.RemoveNode(componentType);
                throw new ArgumentException("It is not possible to order components with that type given the ordering instructions on previously added types", nameof(componentType));
            }
            // The full ordering is recomputed on every call, so the indices of earlier types may
            // shift.
            MasterOrdering = DirectedGraph.GetTopologicalSort().ToList();
            TypeIndexMap.Clear();
            for (int i = 0; i < MasterOrdering.Count; i++)
            {
                TypeIndexMap[MasterOrdering[i]] = i;
            }
        }

        #endregion
    }
}
