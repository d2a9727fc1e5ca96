/*
 * Finds the faction that owns the nearest owned star system, using a breadth-first search over
 * linked systems. The result comes from the first owned system by link count, with ties going to
 * list order. The start system is tested first, so an owned start returns its own faction. The
 * method returns null when every reachable system is unowned. The frontier list, set and index are
 * instance fields, so two calls must not run on one instance at once.
 */
using Telmetra.StarDynasties.Engine.Configuration;
using Telmetra.StarDynasties.Engine.Data.Entities;
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;

namespace Telmetra.StarDynasties.Engine.Simulation.Map {
    internal class NearestFactionFinder {
        private int NextFrontierIndex;
        private HashSet<StarSystem> FrontierSet = new HashSet<StarSystem>();
        private List<StarSystem> FrontierList = new List<StarSystem>();
        private static ILog Log = LogManager.GetLogger(typeof(NearestFactionFinder));
        public Faction GetNearestFaction(StarSystem starSystem) {
            if (starSystem == null)
                throw new ArgumentNullException("starSystem");

            try {
                FrontierList.Add(starSystem);
                FrontierSet.Add(starSystem);
                // The index walks FrontierList as a queue; the loop stops, without expanding, at
                // the first dequeued system that has a faction, or stops when the queue runs out.
                while (NextFrontierIndex < FrontierList.Count && FrontierList[NextFrontierIndex].Faction == null) {
                    var planet = FrontierList[NextFrontierIndex++];
                    foreach (var linkedStarSystem in planet.LinkedSystemList) {
                        if (linkedStarSystem == null) {
                            throw new NullReferenceException("StarSystem.GetLinkedSystems contained a null value");
                        }
                        else if (!FrontierSet.Contains(linkedStarSystem)) {
                            FrontierList.Add(linkedStarSystem);
                            FrontierSet.Add(linkedStarSystem);
                        }
                    }
                }
                // An index equal to Count means every reached system was examined and none had a
                // faction.
                if (NextFrontierIndex == FrontierList.Count)
                    return null;
                else
                    return FrontierList[NextFrontierIndex].Faction;
            }
            finally {
                // Reset runs even when the null-link exception is thrown, so the next call starts
                // from an empty frontier.
                FrontierSet.Clear();
                FrontierList.Clear();
                NextFrontierIndex = 0;
            }
        }
    }
}
