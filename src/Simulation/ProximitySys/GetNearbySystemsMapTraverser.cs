using System.Collections.Generic;

namespace Telmetra.StarDynasties.Engine.Simulation.ProximitySys
{
    /// <summary>
    /// Fills a caller's list with star systems reachable within the maximum nearby distance,
    /// excluding the start system.
    /// </summary>
    class GetNearbySystemsMapTraverser : MapDom.LinkedSystemTraverser
    {
        /// <summary>
        /// Reused across calls and cleared at the start of each one, so an instance must not be
        /// used by two traversals at once.
        /// </summary>
        private HashSet<StarSystem> ExploredSet;
        private IList<StarSystem> NearbySystemList;

        public GetNearbySystemsMapTraverser()
        {
            ExploredSet = new HashSet<StarSystem>();
        }

        public void GetNearbySystemList(StarSystem starSystem, bool isColonizedImpassable, bool isPopulatedImpassable, IList<StarSystem> nearbySystemList)
        {
            ExploredSet.Clear();
            // The caller's list is held only for the duration of the traversal. It is not cleared
            // first, so results are appended.
            NearbySystemList = nearbySystemList;

            //Traverse from the start system up to the maximum nearby distance
            Traverse(starSystem, Engine.ProximitySys.ProximityDom.MaxNearbyDistance, null, isColonizedImpassable, isPopulatedImpassable, true);

            // Drops the reference so the traverser does not keep the caller's list alive.
            NearbySystemList = null;
        }

        protected override void ExploreNode(StarSystem currentNode, int lengthOfShortestPath)
        {
            //Add to nearby systems if it wasn't in the explored set already
            if (ExploredSet.Add(currentNode) && currentNode != StartSystem)
            {
                NearbySystemList.Add(currentNode);
            }
        }
    }
}
