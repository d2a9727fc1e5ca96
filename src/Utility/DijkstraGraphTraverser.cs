using System.Collections.Generic;

namespace Telmetra.StarDynasties.Engine.Utility
{
    /// <summary>
    /// Base for bounded shortest-path searches. Subclasses supply neighbours and edge costs; one
    /// instance keeps its frontier and explored set between calls, so it is not reentrant.
    /// </summary>
    internal abstract class DijkstraGraphTraverser<T>
    where T : class
    {
        private readonly PriorityQueue<T> Frontier;
        private readonly HashSet<T> Explored;
        private int MaxTraversalDistance;

        /// <summary>
        /// Constructor.
        /// </summary>
        public DijkstraGraphTraverser()
        {
            Frontier = new PriorityQueue<T>();
            Explored = new HashSet<T>();
        }

        /// <summary>
        /// Traverses the graph (broadly speaking) using a breadth first search manner, returns the shortest distance from startNode to halt node if it exists, traverses to, but doesn't explore beyond,
        /// maxTraversalDistance - also early breaks if haltnode reached
        /// </summary>
        protected int Traverse(T startNode, int maxTraversalDistance, T haltNode)
        {
            MaxTraversalDistance = maxTraversalDistance;
            Explored.Clear();
            Frontier.Reset();

            // The start node gets distance 0 and reports a visit with a null parent, so overrides
            // of VisitUpdateAction must accept a null parent.
            Frontier.AddUpdate(startNode, 0);
            VisitUpdateAction(null, startNode);
            do
            {
                var distance = Frontier.GetMinPriority();
                var currentNode = Frontier.Pop();

                // ExploreNode runs before the halt check, so the halt node is itself explored
                // exactly once.
                ExploreNode(currentNode, distance);

                if (currentNode == haltNode)
                {
                    return distance;
                }

                // A node is marked explored only after its distance is final, because it was the
                // minimum in the frontier. A later, longer path to it is then ignored.
                Explored.Add(currentNode);

                AddAllNeighboursToFrontier(currentNode, distance);
            }
            while (Frontier.Count > 0);

            // No path within range. Callers get one past the limit, e.g. 11 for a limit of 10,
            // rather than a sentinel such as -1.
            return maxTraversalDistance + 1;
        }

        /// <summary>
        /// Adds the neighbour of a current node to the frontier unless it has already been explored. If the neighbour exists in the frontier and the new path is shorter, update it.
        /// </summary>
        protected void AddNeighbourToFrontier(T currentNode, T neighbour, int distance)
        {
            // Nodes beyond the limit never enter the frontier, which is what bounds the search. A
            // neighbour at exactly the limit is still added.
            if (distance > MaxTraversalDistance)
            {
                return;
            }
            if (Explored.Contains(neighbour))
            {
                return;
            }
            var frontierContainsNeighbour = Frontier.Contains(neighbour);

            // An existing frontier entry is only lowered, never raised. Equal distances keep the
            // first parent reported.
            if (frontierContainsNeighbour && Frontier.GetPriority(neighbour) > distance)
            {
                Frontier.AddUpdate(neighbour, distance);
                VisitUpdateAction(currentNode, neighbour);
            }
            else if (!frontierContainsNeighbour)
            {
                Frontier.AddUpdate(neighbour, distance);
                VisitUpdateAction(currentNode, neighbour);
            }
        }

        /// <summary>
        /// Enumerates all the neighbours of the currentNode and determines their path distances based on the move speed, then calls AddNeighbourToFrontier.
        /// </summary>
        protected abstract void AddAllNeighboursToFrontier(T currentNode, int distance);

        /// <summary>
        /// Optional action performed when a node is to be explored (i.e. has been the shortest non explored node still in the frontier)
        /// </summary>
        protected virtual void ExploreNode(T currentNode, int lengthOfShortestPath) { }

        /// <summary>
        /// Optional action performed when a node is visited, i.e. ever added to the frontier/updated on the frontier.
        /// </summary>
        protected virtual void VisitUpdateAction(T parentNode, T thisNode) { }
    }
}
