using System.Collections.Generic;
using System.Linq;

namespace Telmetra.StarDynasties.Engine.Utility
{
    /// <summary>
    /// Graph with TKeys as node ids, TVal as node values - properly exists both as DAG and cyclic graph. I.e. while it can track whether or not it is acyclic,
    /// it is equally happy being cyclic, and will properly return when the graph becomes acyclic (it returns lazily).
    /// </summary>
    internal class DirectedGraph<TKey, TValue>
        where TKey : class
        where TValue : class
    {
        /// <summary>
        /// Subclass representing the graph node.
        /// </summary>
        private class Node
        {
            public bool IsActive { get { return Value != null; } }
            public TKey Key;
            public TValue Value;

            public List<Edge> IncomingEdgeList = new List<Edge>();
            public List<Edge> OutgoingEdgeList = new List<Edge>();

            public Node(TKey key, TValue value) { Key = key; Value = value; }
        }

        /// <summary>
        /// Subclass representing an edge of the graph.
        /// </summary>
        private class Edge
        {
            public Node StartNode;
            public Node EndNode;
            public bool IsEnabled;

            public Edge(Node startNode, Node endNode)
            {
                StartNode = startNode;
                EndNode = endNode;
            }
        }

        /// <summary>
        /// Number of nodes that exist in the Graph.
        /// </summary>
        public int NumActiveNodes { get { return ActiveNodeList.Count; } }

        public void AddNode(TKey key, TValue value)
        {
            if (key == null || value == null) { return; }
            CreateNode(key, value);
        }

        public bool RemoveNode(TKey key)
        {
            // Removal only clears the value and keeps the node and its edges, so re-adding the key
            // restores its earlier edges.
            if (key == null || !KeyNodeMap.TryGetValue(key, out var node) || !node.IsActive) { return false; }

            node.Value = null;
            var removed = ActiveNodeList.Remove(node);

            // Removing a node from a sorted order leaves the order valid, so the sorted state is
            // kept.
            if (!removed) { return false; } 
            else if (SortState == SortStateEnum.Sorted) 
            {
                SortedNodeList.Remove(node);
                return removed;
            }
            else if (SortState == SortStateEnum.Cyclic)
            {
                // A cycle may run through the removed node only if it had active edges in both
                // directions. In that case the cycle may be broken, so a lazy re-sort is forced.
                // Otherwise the graph stays cyclic.
                if (node.IncomingEdgeList.Any(e => e.StartNode.IsActive))
                {
                    if (node.OutgoingEdgeList.Any(e => e.EndNode.IsActive))
                    {
                        SortState = SortStateEnum.Unsorted;
                    }
                }
            }

            return removed;
        }

        /// <summary>
        /// Adds a new, directional edge to the graph from one node to another. Does so by implicit node creation.
        /// </summary>
        public void AddEdge(TKey from, TKey to)
        {
            if (from == null || to == null) { return; }

            // Passing a null value creates inactive placeholder nodes. They take part in sorting
            // only once AddNode gives them a value.
            var fromNode = CreateNode(from, null);
            var toNode = CreateNode(to, null);

            // Duplicate edges are ignored.
            if (fromNode.OutgoingEdgeList.Exists(e => e.EndNode == toNode)) { return; }

            var edge = new Edge(fromNode, toNode);
            EdgeList.Add(edge);
            fromNode.OutgoingEdgeList.Add(edge);
            toNode.IncomingEdgeList.Add(edge);

            // If the edge goes from earlier to later in the current order, the order still holds.
            // If the target comes first, or the edge loops back to its source, the order must be
            // recomputed. Edges touching inactive nodes do not affect the order.
            if (SortState == SortStateEnum.Sorted && fromNode.IsActive && toNode.IsActive)
            {
                foreach (var node in SortedNodeList)
                {
                    if (node == fromNode && node != toNode) { return; }
                    if (node == toNode)
                    {
                        SortState = SortStateEnum.Unsorted;
                        return;
                    }
                }
            }
        }

        private Node CreateNode(TKey key, TValue value)
        {
            if (KeyNodeMap.TryGetValue(key, out var node))
            {
                if (value != null)
                {
                    if (node.Value == null)
                    {
                        // Only a change from inactive to active adds the node to the active list.
                        // Replacing the value of an active node does not add it twice. The value is
                        // set first so that a loop back to the node itself counts as active.
                        node.Value = value;
                        MarkNodeActive(node);
                    }
                    node.Value = value;
                }
            }
            else
            {
                node = new Node(key, value);
                if (value != null) { MarkNodeActive(node); }
                KeyNodeMap[key] = node;
            }
            return node;
        }

        private void MarkNodeActive(Node node)
        {
            ActiveNodeList.Add(node);
            if (SortState == SortStateEnum.Sorted)
            {
                // A node with no active successors can go last, and one with no active
                // predecessors can go first. Anything else needs a full re-sort.
                if (!node.OutgoingEdgeList.Any(e => e.EndNode.IsActive)) { SortedNodeList.Add(node); }
                else if (!node.IncomingEdgeList.Any(e => e.StartNode.IsActive)) { SortedNodeList.Insert(0, node); }
                else { SortState = SortStateEnum.Unsorted; }
            }
        }

        public bool IsAcyclic()
        {
            // Sorting is lazy and runs only when the state is Unsorted. The Cyclic and Sorted
            // results are cached until a change invalidates them.
            if (SortState == SortStateEnum.Unsorted) { TopologicalSort(); }
            return SortState == SortStateEnum.Sorted;
        }

        /// <summary>
        /// Returns the nodes as a topologically ordered list.
        /// </summary>
        public IEnumerable<TValue> GetTopologicalSort()
        {
            if (SortState == SortStateEnum.Unsorted) { TopologicalSort(); }
            if (SortState == SortStateEnum.Cyclic) { return null; }
            return SortedNodeList.Select(n => n.Value);
        }

        /// <summary>
        /// Internal method that actually performs the sort. Also determines if the graph is acyclic.
        /// </summary>
        private void TopologicalSort()
        {
            // Kahn's algorithm: an edge is disabled once its source has been placed. A node is
            // queued when none of its incoming edges from active nodes remain enabled.
            foreach (var e in EdgeList) { e.IsEnabled = true; }
            SortedNodeList = new List<Node>();
            var queue = new Queue<Node>(ActiveNodeList.Where(n => !n.IncomingEdgeList.Any(e => e.StartNode.IsActive)));
            while (queue.Count > 0)
            {
                var n = queue.Dequeue();
                SortedNodeList.Add(n);

                foreach (var e in n.OutgoingEdgeList.Where(e => e.EndNode.IsActive))
                {
                    e.IsEnabled = false;
                    if (!e.EndNode.IncomingEdgeList.Any(edge => edge.IsEnabled && edge.StartNode.IsActive))
                    {
                        queue.Enqueue(e.EndNode);
                    }
                }
            }

            // Nodes left unplaced lie on or behind a cycle, so fewer sorted nodes than active
            // nodes means the graph is cyclic.
            if (SortedNodeList.Count != ActiveNodeList.Count)
            {
                SortState = SortStateEnum.Cyclic;
                return;
            }

            SortState = SortStateEnum.Sorted;
        }

        private List<Node> ActiveNodeList = new List<Node>();
        private List<Edge> EdgeList = new List<Edge>();
        private Dictionary<TKey, Node> KeyNodeMap = new Dictionary<TKey, Node>();
        private List<Node> SortedNodeList = new List<Node>();

        /// <summary>
        /// Possible states for the graph.
        /// </summary>
        private enum SortStateEnum
        {
            Unsorted,
            Cyclic,
            Sorted
        }

        /// <summary>
        /// An empty graph starts out sorted.
        /// </summary>
        private SortStateEnum SortState = SortStateEnum.Sorted;
    }

    /// <summary>
    /// Node values as keys, renders the graph structure identical to just a list of directed edges.
    /// </summary>
    public class DirectedGraph<TKey>
    where TKey : class
    {
        private DirectedGraph<TKey, TKey> Graph = new DirectedGraph<TKey, TKey>();

        /// <summary>
        /// Adds the node to the graph if it doesn't exist already.
        /// </summary>
        public void AddNode(TKey key)
        {
            Graph.AddNode(key, key);
        }

        /// <summary>
        /// Is a no-op if node with specified key doesn't exist.
        /// </summary>
        public void RemoveNode(TKey key)
        {
            Graph.RemoveNode(key);
        }

        /// <summary>
        /// Adds a directional edge starting from 'from' translating into the object the graph is attached to, to type 'to', also translating into an instance of the type
        /// of object the graph is attached to, implicitly adding the two objects as graph nodes if they do not already exist.
        /// </summary>
        public void AddEdge(TKey from, TKey to)
        {
            Graph.AddEdge(from, to);
        }

        /// <summary>
        /// Returns false if the graph contains a cycle.
        /// </summary>
        public bool IsAcyclic()
        {
            return Graph.IsAcyclic();
        }

        /// <summary>
        /// Attempts to return a topological ordering of the nodes.
        /// </summary>
        public IEnumerable<TKey> GetTopologicalSort()
        {
            return Graph.GetTopologicalSort();
        }
    }
}
