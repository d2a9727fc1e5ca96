/*
 * A binary min-heap priority queue over objects with int priorities, plus a weighted random
 * chooser over outcomes. In the queue, Heap holds nodes in array layout with the smallest priority
 * at index 0, ObjNodeMap finds the node for a queued object, and each node's Index records its
 * current heap slot so updates can start sifting from there. Nodes come from NodePool in order and
 * are handed out again only after Reset or Clear. ProbabilityDistribution keeps outcomes and
 * weights in parallel lists with a lazily recomputed weight sum, and needs a Random set before
 * Sample or Get.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Telmetra.StarDynasties.Engine.Utility
{
    internal class PriorityQueue<T>
    {
        /// <summary>
        /// Holds exactly the objects currently queued; Pop removes the key, so Contains reflects
        /// membership after each call.
        /// </summary>
        private Dictionary<T, PriorityQueueNode> ObjNodeMap;
        /// <summary>
        /// Nodes here are reused: slots below NextFreeNode have been handed out since the last
        /// Reset.
        /// </summary>
        private List<PriorityQueueNode> NodePool;
        /// <summary>
        /// Only the first Count slots are live; later slots may still hold old nodes and are
        /// overwritten by AddUpdate instead of removed.
        /// </summary>
        private List<PriorityQueueNode> Heap;
        private int NextFreeNode;

        public int Count { get; private set; }

        public PriorityQueue()
        {
            ObjNodeMap = new Dictionary<T, PriorityQueueNode>();
            NodePool = new List<PriorityQueueNode>();
            Heap = new List<PriorityQueueNode>();
        }

        /// <summary>
        /// Keeps the pool and heap lists so their node objects are reused by later AddUpdate calls.
        /// </summary>
        public void Reset()
        {
            if( ObjNodeMap.Count > 0 ) {
                ObjNodeMap = new Dictionary<T, PriorityQueueNode>();
            }

            NextFreeNode = 0;
            Count = 0;
        }

        /// <summary>
        /// Unlike Reset, also drops the pool and heap lists, so later inserts allocate fresh nodes.
        /// </summary>
        public void Clear()
        {
            Reset ();

            NodePool = new List<PriorityQueueNode>();
            Heap = new List<PriorityQueueNode>();
        }

        public bool Contains( T node )
        {
            return ObjNodeMap.ContainsKey( node );
        }

        #region Add/Update/Pop Methods
        /// <summary>
        /// A queued object only has its priority changed; it is sifted both up and down because the
        /// new value may be lower or higher, and whichever direction does not apply exits on its
        /// first check.
        /// </summary>
        public void AddUpdate( T obj, int priority )
        {
            if( obj == null )
                throw new ArgumentNullException( "obj" );

            PriorityQueueNode objNode;

            if( ObjNodeMap.TryGetValue(obj, out objNode) ) {
                objNode.Priority = priority;
                CascadeUp (objNode);
                CascadeDown (objNode);
                return;
            }

            if( NextFreeNode == NodePool.Count ) {
                NodePool.Add (new PriorityQueueNode());
            }

            objNode = NodePool[NextFreeNode];
            NextFreeNode++;

            ObjNodeMap[obj] = objNode;

            objNode.Obj = obj;
            objNode.Priority = priority;

            // Fills a slot left behind by Pop or Reset before growing the list.
            if( Count < Heap.Count ) {
                Heap[Count] = objNode;
            } else {
                Heap.Add (objNode);
            }

            Heap[Count].Index = Count;

            Count++;

            CascadeUp (objNode);
        }

        /// <summary>
        /// Sift-up: the parent of slot i is (i - 1) / 2, so slot 5 compares with slot 2. Equal
        /// priority stops the climb, and every move rewrites the displaced node's Index.
        /// </summary>
        private void CascadeUp( PriorityQueueNode node )
        {
            while( node.Index > 0 ) {
                var parentNodeIndex = (node.Index - 1)/2;
                if( node.Priority >= Heap[parentNodeIndex].Priority )
                    break;
                Heap[node.Index] = Heap[parentNodeIndex];
                Heap[node.Index].Index = node.Index;

                Heap[parentNodeIndex] = node;
                node.Index = parentNodeIndex;
            }
        }

        /// <summary>
        /// Sift-down: children of slot i are 2i + 1 and 2i + 2, so slot 2 looks at 5 and 6. The
        /// smaller child is chosen, with ties going to the first, and the node moves only while
        /// strictly larger.
        /// </summary>
        private void CascadeDown( PriorityQueueNode node )
        {
            while( true ) {
                var child1Node = node.Index*2 + 1;
                var child2Node = node.Index*2 + 2;
                int swapIndex = 0;

                if( child1Node < Count ) {
                    swapIndex = child1Node;

                    if( child2Node < Count && Heap[child2Node].Priority < Heap[child1Node].Priority )
                        swapIndex = child2Node;

                    if( node.Priority > Heap[swapIndex].Priority ) {
                        Heap[node.Index] = Heap[swapIndex];
                        Heap[node.Index].Index = node.Index;

                        Heap[swapIndex] = node;
                        node.Index = swapIndex;
                    } else {
                        break;
                    }
                } else {
                    break;
                }
            }
        }

        /// <summary>
        /// Returns default(T) when empty instead of throwing. Otherwise the last live node moves to
        /// the root and sifts down; the removed node keeps its pool slot and is not handed out
        /// again until Reset.
        /// </summary>
        public T Pop()
        {
            if( Count == 0 )
                return default( T );
            
            // With one element no node needs to move; the root slot simply stops being live.
            if( Count == 1 ) {
                Count = 0;
                ObjNodeMap.Remove (Heap[0].Obj);
                return Heap[0].Obj;
            }
            
            Count--;
            var returnObj = Heap[0];

            Heap[0] = Heap[Count];
            Heap[0].Index = 0;
            CascadeDown (Heap[0]);
            ObjNodeMap.Remove ( returnObj.Obj );
            return returnObj.Obj;
        }

        /// <summary>
        /// Throws when empty, unlike Pop, which returns a default value.
        /// </summary>
        public int GetMinPriority()
        {
            if( Count > 0 )
                return Heap[0].Priority;
            throw new Exception( "The priority queue is empty" );
        }

        public int GetPriority( T obj )
        {
            PriorityQueueNode node;

            if( ObjNodeMap.TryGetValue(obj, out node) ) {
                return node.Priority;
            }

            throw new Exception( "That object is not contained within the priority queue" );
        }
        #endregion

        /// <summary>
        /// Checks that every live slot's node records that slot, that no parent has a larger
        /// priority than its children, and that each pool node whose object is in the map is the
        /// mapped node and sits at its recorded slot.
        /// </summary>
        public bool IsConsistent()
        {
            // Check that nodes are in the right place

            if( Count == 0 )
                return true;

            // Check through the heap
            for( var i = 0;i < Count;i++ ) {
                if( Heap[i].Index != i )
                    return false;

                // If there is a child node, check the heap condition
                var j = 2*i + 1;
                var k = 2*i + 2;
                if( j < Count && Heap[i].Priority > Heap[j].Priority )
                    return false;

                if( k < Count && Heap[i].Priority > Heap[k].Priority )
                    return false;
            }

            for (var i = 0; i < NodePool.Count; i++)
            {
                if (Contains(NodePool[i].Obj))
                {
                    if (ObjNodeMap[NodePool[i].Obj] != NodePool[i])
                        return false;
                    if (Heap.Count <= NodePool[i].Index || Heap[NodePool[i].Index] != NodePool[i])
                        return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Index must match the node's position in Heap; every move in CascadeUp, CascadeDown and
        /// Pop updates it.
        /// </summary>
        private class PriorityQueueNode
        {
            // The object the node points to
            public T Obj;

            // The index which points back to this node
            public int Index;

            // The priority value of this node
            public int Priority;
            
            public override string ToString ()
            {
                return "{" + Obj + "}@" + Index + ":" + Priority;
            }
        }
    }

    #region Probability Distribution
    /// <summary>
    /// OutcomeSet gives fast membership tests, while OutcomeList and WeightList stay aligned by
    /// index and keep insertion order.
    /// </summary>
    internal class ProbabilityDistribution<T> : IEnumerable<T>
    {
        /// <summary>
        /// The sum starts valid at zero; Sample and Get throw until a Random is supplied here or by
        /// SetRandom.
        /// </summary>
        internal ProbabilityDistribution(Random random = null)
        {
            Random = random;
            IsSumWeightsCorrect = true;
        }

        public void SetRandom(Random random) { Random = random; }

        /// <summary>
        /// Negative weights become 0. Re-adding an outcome replaces its weight and marks the sum
        /// stale; a new outcome is added to the sum only while the cached sum is still valid.
        /// </summary>
        internal void Add(T outcome, double weight)
        {
            weight = Math.Max(0, weight);
            if (OutcomeSet.Contains(outcome))
            {
                var i = OutcomeList.IndexOf(outcome);
                WeightList[i] = weight;
                IsSumWeightsCorrect = false;
                return;
            }
            OutcomeSet.Add(outcome);
            OutcomeList.Add(outcome);
            WeightList.Add(weight);
            if (IsSumWeightsCorrect)
                SumWeights += weight;
        }

        /// <summary>
        /// Unknown outcomes are ignored; a removal marks the cached sum stale so Sample recomputes
        /// it.
        /// </summary>
        internal void Remove(T outcome)
        {
            if (OutcomeSet.Remove(outcome))
            {
                var i = OutcomeList.IndexOf(outcome);
                WeightList.RemoveAt(i);
                OutcomeList.RemoveAt(i);
                IsSumWeightsCorrect = false;
            }
        }
        internal T Sample()
        {
            if (Random == null)
                throw new InvalidOperationException("A valid Random object has not been set");
            if (IsSumWeightsCorrect == false)
            {
                SumWeights = WeightList.Sum();
                IsSumWeightsCorrect = true;
            }
            if (OutcomeList.Count > 0)
                return GetOutcome(OutcomeList, WeightList, SumWeights);
            else
                return default(T);

        }

        /// <summary>
        /// A null filter keeps every outcome. The filtered weight sum is rebuilt on each call and
        /// the cached sum is not used; default(T) is returned when nothing passes.
        /// </summary>
        internal T Get(Func<T, bool> filter)
        {
            if (Random == null)
                throw new InvalidOperationException("A valid Random object has not been set");
            var outcome = default(T);
            if (OutcomeList.Count > 0)
            {
                var filteredOutcomes = new List<T>();
                var filteredWeights = new List<double>();
                var filteredSumWeights = 0.0;
                for (var i = 0; i < OutcomeList.Count; i++)
                {
                    if (filter != null && !filter(OutcomeList[i]))
                        continue;
                    filteredOutcomes.Add(OutcomeList[i]);
                    filteredWeights.Add(WeightList[i]);
                    filteredSumWeights += WeightList[i];
                }
                if (filteredOutcomes.Count > 0)
                    outcome = GetOutcome(filteredOutcomes, filteredWeights, filteredSumWeights);
            }
            return outcome;
        }

        /// <summary>
        /// Scales one draw in [0, 1) by the sum, then subtracts weights until the remainder falls
        /// below one. With weights 1 and 3 and a draw of 0.5, the target is 2.0: it is not below 1,
        /// so 1.0 remains, which is below 3, giving the second outcome. The last outcome is the
        /// fallback, and it is what all-zero weights produce.
        /// </summary>
        private T GetOutcome(List<T> outcomeList, List<double> weightList, double sumWeights)
        {
            var outcome = outcomeList[outcomeList.Count - 1];
            var cumulativeSum = Random.NextDouble() * sumWeights;
            for (var i = 0; i < weightList.Count; i++)
            {
                if (cumulativeSum < weightList[i])
                {
                    outcome = outcomeList[i];
                    break;
                }
                else
                    cumulativeSum -= weightList[i];
            }
            return outcome;
        }

        private Random Random;
        private bool IsSumWeightsCorrect;
        private double SumWeights;
        private HashSet<T> OutcomeSet = new HashSet<T>();
        private List<T> OutcomeList = new List<T>();
        private List<double> WeightList = new List<double>();

        /// <summary>
        /// Yields outcomes in insertion order; Remove keeps the order of the rest.
        /// </summary>
        public IEnumerator<T> GetEnumerator()
        {
            return OutcomeList.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
    #endregion ProbabilityDistribution
}
