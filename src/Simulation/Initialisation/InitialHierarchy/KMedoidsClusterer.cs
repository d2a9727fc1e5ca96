/*
 * Splits star systems into k groups by k-medoids, each group carrying a random similarity
 * multiplier between 0.25 and 1. The first k systems seed the medoids and the rest start in group
 * 0. Each round reassigns non-medoid systems to the group whose medoid scores lowest. Groups that
 * are too small, or whose members are not linked by hops of 3 steps or fewer, are then dissolved
 * and reseeded from random systems. Rounds stop after 8 or once neither check changes anything,
 * and the caller owns the returned pooled list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.ProximitySys;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Simulation.Initialisation.InitialHierarchy;

internal static class KMedoidsClusterer
{
    private const int MaxSystems = 115;
    public const int MaxIters = 8;
    private const float MinSimilarityMultiplier = 0.25f;
    private const float MaxSimilarityMultiplier = 1f;
    
    /// <summary>
    /// One shared traverser keeps per-call state in its fields, so calls on it must not overlap.
    /// </summary>
    private static ClusterTraverser Traverser = new();
    
    private class ClusterTraverser : DijkstraGraphTraverser<StarSystem>
    {
        private readonly HashSet<StarSystem> ClusterSet = new();
        private readonly HashSet<StarSystem> TraversedSet = new();

        /// <summary>
        /// Runs Dijkstra from the medoid through group members only and returns true when every
        /// member was reached; the finally block clears the shared fields even if traversal throws.
        /// </summary>
        public bool IsClusterFullyNearby(Group group)
        {
            try
            {
                Group = group;
                ClusterSet.AddFromList(group.SystemList);
                TraversedSet.Add(group.Medoid);
                Traverse(group.Medoid, int.MaxValue, null);
                
                // Count match example: in a group of 4 where one system is more than 3 steps from
                // every other member, only 3 are reached and the result is false.
                return group.SystemList.Count == TraversedSet.Count;
            }
            finally
            {
                Group = null;
                ClusterSet.Clear();
                TraversedSet.Clear();
            }
        }

        private Group Group;
        
        protected override void ExploreNode(StarSystem currentNode, int lengthOfShortestPath)
        {
            base.ExploreNode(currentNode, lengthOfShortestPath);
            TraversedSet.Add(currentNode);
        }

        protected override void AddAllNeighboursToFrontier(StarSystem currentNode, int distance)
        {
            // Add all its neighbors to the frontier.
            for (int i = 0; i < Group.SystemList.Count; i++)
            {
                // Edges exist only between members within 3 steps of each other, weighted by step
                // distance.
                int stepDistance = currentNode.GetStepDistance(Group.SystemList[i]);
                // micro optimisation to prevent comparing against self.
                if (Group.SystemList[i] != currentNode && stepDistance <= 3)
                {
                    AddNeighbourToFrontier(currentNode, Group.SystemList[i], distance + stepDistance);
                }
            }
        }
    }
    
    public static PooledList<Group> Do(Random random, IList<StarSystem> systemList, int k, int minGroupSize)
    {
        // k is checked before systemList, so a zero k throws first even when the list is null.
        if (k == 0)
            throw new ArgumentException("k must be > 0");
        if (systemList == null)
            throw new ArgumentNullException(nameof(systemList));
        if (systemList.Count < k)
            throw new ArgumentException("systemList must contain at least k items");
        
        PooledList<Group> groupList = PooledList<Group>.Get(k);
        for (int i = 0; i < k; i++)
        {
            // The multiplier is NextDouble() * 0.75 + 0.25, so it falls in [0.25, 1).
            groupList.Add(Group.Get(systemList[i], (float)random.NextDouble() * (MaxSimilarityMultiplier - MinSimilarityMultiplier) + MinSimilarityMultiplier));
        }

        for (int i = k; i < systemList.Count; i++)
        {
            groupList[0].AddPoint(systemList[i]);
        }
        
        int iters = 0;
        // The || means the connectivity check only runs in a round where no small group was
        // dissolved.
        do
        {
            Partition(groupList);
            iters++;
        } while (iters < MaxIters && (RemoveSmallClusters(random, groupList, minGroupSize) || RemoveDisjointedClusters(random, groupList)));

        return groupList;
    }

    private static void Partition(IList<Group> groupList)
    {
        using PooledList<StarSystem> removedList = PooledList<StarSystem>.Get(MaxSystems);
        for (int i = 0; i < groupList.Count; i++)
        {
            // Medoids stay in their groups; only the other members are pulled out and reassigned,
            // each to the lowest-scoring group, with ties keeping the earlier group.
            groupList[i].AppendAllNonMedoidAndClear(removedList);
        }
        
        for (int j = 0; j < removedList.Count; j++)
        {
            float minSimilarity = float.MaxValue;
            Group closestGroup = null;
            for (int i = 0; i < groupList.Count; i++)
            {
                float similarity = groupList[i].GetSimilarityToMedoid(removedList[j]);
                if (similarity < minSimilarity)
                {
                    minSimilarity = similarity;
                    closestGroup = groupList[i];
                }
            }
            closestGroup.AddPoint(removedList[j]);
        }
    }

    private static bool UpdateMedoids(IList<Group> groupList)
    {
        bool medoidChanged = false;
        for (int i = 0; i < groupList.Count; i++)
        {
            // Every group is updated even after a change is found, and the result is true if any
            // medoid moved.
            if (groupList[i].UpdateMedoid())
                medoidChanged = true;
        }
        return medoidChanged;
    }

    private static bool RemoveSmallClusters(Random random, IList<Group> groupList, int minGroupSize)
    {
        bool changed = false;
        
        using PooledList<StarSystem> removedList = PooledList<StarSystem>.Get(MaxSystems);
        int changes = 0;
        for (int i = 0; i < groupList.Count; i++)
        {
            if (groupList[i].SystemList.Count < minGroupSize)
            {
                changes++;
                // Members are collected before the group is disposed, and i-- stops RemoveAt from
                // skipping the next group.
                removedList.AddFromList(groupList[i].SystemList);
                groupList[i].Dispose();
                groupList.RemoveAt(i);
                i--;
            }
        }

        if (changes > 0)
        {
            changed = true;
            
            // Surviving groups also give up their non-medoid members so the whole pool can be
            // redistributed.
            for (int i = 0; i < groupList.Count; i++)
            {
                // I think it's safe enough to not remove the medoids here.
                groupList[i].AppendAllNonMedoidAndClear(removedList);
            }
            
            // As many new groups are seeded as were removed, which keeps the group count: with 5
            // groups and 1 dissolved, 5 remain, one of them seeded from a random pooled system.
            for (int i = 0; i < changes; i++)
            {
                StarSystem system = removedList[random.Next(removedList.Count)];
                removedList.Remove(system);
                
                // new candidate medoids should have relatively low similarity so no viable neighbour systems stay with old groups.
                groupList.Add(Group.Get(system, (float)random.NextDouble() * (MaxSimilarityMultiplier - MinSimilarityMultiplier) + MinSimilarityMultiplier));
            }

            for (int i = 0; i < removedList.Count; i++)
            {
                // place the removed items into the first group so at least there's somewhere to stick them for now - the next iteration will try to sort them out.
                groupList[0].AddPoint(removedList[i]);
            }
        }

        return changed;
    }

    private static bool RemoveDisjointedClusters(Random random, IList<Group> groupList)
    {
        bool changed = false;
        
        using PooledList<StarSystem> removedList = PooledList<StarSystem>.Get(MaxSystems);
        int changes = 0;
        for (int i = 0; i < groupList.Count; i++)
        {
            if (!Traverser.IsClusterFullyNearby(groupList[i]))
            {
                changes++;
                // Same dissolve-and-reseed steps as for small groups, but triggered by a group
                // whose members are not all connected.
                removedList.AddFromList(groupList[i].SystemList);
                groupList[i].Dispose();
                groupList.RemoveAt(i);
                i--;
            }
        }

        if (changes > 0)
        {
            changed = true;
            
            for (int i = 0; i < groupList.Count; i++)
            {
                // I think it's safe enough to not remove the medoids here.
                groupList[i].AppendAllNonMedoidAndClear(removedList);
            }
            
            for (int i = 0; i < changes; i++)
            {
                StarSystem system = removedList[random.Next(removedList.Count)];
                removedList.Remove(system);
                
                // new candidate medoids should have relatively low similarity so no viable neighbour systems stay with old groups.
                groupList.Add(Group.Get(system, (float)random.NextDouble() * (MaxSimilarityMultiplier - MinSimilarityMultiplier) + MinSimilarityMultiplier));
            }

            for (int i = 0; i < removedList.Count; i++)
            {
                // place the removed items into the first group so at least there's somewhere to stick them for now - the next iteration will try to sort them out.
                groupList[0].AddPoint(removedList[i]);
            }
        }

        return changed;
    }
}
