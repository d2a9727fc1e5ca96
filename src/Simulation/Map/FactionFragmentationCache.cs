/*
 * Answers, per house and star system, whether the system connects to the house's territory capital
 * through systems of the same faction or league. It has two variants: one reads ownership through
 * CoreDom.MaskedTraversal, the other reads it from the live entities. CanReachCapital and
 * CanReachCapitalMasked keep one pooled dictionary of answers per house and ask the nested
 * TerritoryTraverser on a miss. The traverser keeps the faction, the league and the masked switch
 * for the current query in fields that its neighbour expansion reads, so each query sets them
 * before calling Traverse. Clearing disposes the pooled dictionaries before emptying the outer
 * maps.
 */
using Telmetra.StarDynasties.Engine.Configuration;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.ProximitySys;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Negotiation;
using Telmetra.StarDynasties.Engine.Simulation.Negotiation.Utility;
using Telmetra.StarDynasties.Engine.Simulation.Roles;
using Telmetra.StarDynasties.Engine.Utility;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Telmetra.StarDynasties.Engine.Simulation.Map {
    internal class FactionFragmentationCache : IResettableMask {
        private readonly Game Game;
        private readonly MaskResetter Resetter;
        private readonly TerritoryTraverser Traverser;
        /// <summary>
        /// Unmasked answers per house, keyed by start system; each inner dictionary comes from the
        /// pool and is disposed when ClearCache runs.
        /// </summary>
        private readonly Dictionary<House, PooledDictionary<StarSystem, bool>> IsFragmentedCache = new Dictionary<House, PooledDictionary<StarSystem, bool>>();
        /// <summary>
        /// Masked counterpart of IsFragmentedCache, emptied by ClearMasking rather than by
        /// ClearCache.
        /// </summary>
        private readonly Dictionary<House, PooledDictionary<StarSystem, bool>> IsFragmentedMaskedCache = new Dictionary<House, PooledDictionary<StarSystem, bool>>();
        /// <summary>
        /// Compared with the galaxy's current time on every query; when the two differ, the query
        /// takes the clearing branch.
        /// </summary>
        private WorldTime CachedTime = new WorldTime(-1, 0);
        public FactionFragmentationCache(Game game) {
            this.Game = game;
            this.Resetter = Game.Domains.Get<NegotiationDom>().MaskResetter;
            this.Traverser = new TerritoryTraverser(Game);
        }
        /// <summary>
        /// IResettableMask entry point: disposes each house's masked dictionary to release its
        /// pooled storage, then empties the map.
        /// </summary>
        public void ClearMasking() {
            foreach (var pair in IsFragmentedMaskedCache) {
                pair.Value.Dispose();
            }
            IsFragmentedMaskedCache.Clear();
        }
        /// <summary>
        /// If the time matches and the house already has a dictionary, a system missing from it is
        /// computed and stored there, and later questions for that system read the stored bool.
        /// Otherwise a time mismatch runs ClearCache, which empties the unmasked map, and a new
        /// pooled dictionary holding only this answer is stored for the house.
        /// </summary>
        public bool CanReachCapitalMasked(StarSystem starSystem, House house) {
            PooledDictionary<StarSystem, bool> houseCache;
            if (CachedTime.IsTheSameAs(Game.Galaxy.CurrentTime)) {
                if (IsFragmentedMaskedCache.TryGetValue(house, out houseCache)) {
                    bool result;
                    if (!houseCache.TryGetValue(starSystem, out result)) {
                        result = Traverser.IsReachableMasked(starSystem, house);
                        houseCache[starSystem] = result;
                    }
                    return result;
                }
            }
            else {
                ClearCache();
            }
            houseCache = PooledDictionary<StarSystem, bool>.Get();
            {
                var result = Traverser.IsReachableMasked(starSystem, house);
                houseCache[starSystem] = result;
                IsFragmentedMaskedCache[house] = houseCache;
                return result;
            }
        }
        /// <summary>
        /// Same flow as CanReachCapitalMasked, but it uses the unmasked traversal and
        /// IsFragmentedCache, and a time mismatch clears this same cache.
        /// </summary>
        public bool CanReachCapital(StarSystem starSystem, House house) {
            PooledDictionary<StarSystem, bool> houseCache;
            if (CachedTime.IsTheSameAs(Game.Galaxy.CurrentTime)) {
                if (IsFragmentedCache.TryGetValue(house, out houseCache)) {
                    bool result;
                    if (!houseCache.TryGetValue(starSystem, out result)) {
                        result = Traverser.IsReachable(starSystem, house);
                        houseCache[starSystem] = result;
                    }
                    return result;
                }
            }
            else {
                ClearCache();
            }
            houseCache = PooledDictionary<StarSystem, bool>.Get();
            {
                var result = Traverser.IsReachable(starSystem, house);
                houseCache[starSystem] = result;
                IsFragmentedCache[house] = houseCache;
                return result;
            }
        }
        private void ClearCache() {
            foreach (var pair in IsFragmentedCache) {
                pair.Value.Dispose();
            }
            IsFragmentedCache.Clear();
        }
        /// <summary>
        /// Counts link hops from the start system toward the capital and enters only systems that
        /// belong to the chosen faction or league.
        /// </summary>
        internal class TerritoryTraverser : DijkstraGraphTraverser<StarSystem> {
            private readonly CoreDom CoreDom;
            private Faction TerritoryFaction;
            private League TerritoryLeague;
            private bool UseMasked;

            public TerritoryTraverser(Game game) {
                this.CoreDom = game.Domains.Get<CoreDom>();
            }

            /// <summary>
            /// An Archon house searches across its league, with the master faction's capital as the
            /// target; a Leading house searches within its own faction toward that faction's
            /// capital. Both compare Traverse's result with the same 314 that they pass as its
            /// limit. Other house types run no search: a Ruling house gets true only for its own
            /// home system, and every other type gets false.
            /// </summary>
            public bool IsReachableMasked(StarSystem startSystem, House house) {
                var house_type = CoreDom.MaskedTraversal.GetHouseType(house);
                StarSystem territoryCapital;
                if (house_type == HouseType.Archon) {
                    // Exactly one of the two territory fields is set, and
                    // AddAllNeighboursToFrontier uses it to decide whether to match neighbours by
                    // faction or by league.
                    TerritoryFaction = null;
                    TerritoryLeague = CoreDom.MaskedTraversal.GetLeague(house);
                    territoryCapital = CoreDom.MaskedTraversal.GetCapitalSystem(CoreDom.MaskedTraversal.GetMasterFaction(TerritoryLeague));
                    UseMasked = true;
                    return Traverse(startSystem, 314, territoryCapital) <= 314;
                }
                else if (house_type == HouseType.Leading) {
                    TerritoryFaction = CoreDom.MaskedTraversal.GetFaction(house);
                    TerritoryLeague = null;
                    territoryCapital = CoreDom.MaskedTraversal.GetCapitalSystem(TerritoryFaction);
                    UseMasked = true;
                    return Traverse(startSystem, 314, territoryCapital) <= 314;
                }
                return house_type == HouseType.Ruling && startSystem == house.HomeSystem;
            }

            /// <summary>
            /// Mirror of IsReachableMasked that reads house type, faction, league and capital
            /// straight from the entities and clears UseMasked, so the expansion walks
            /// NearbySystemList instead of MaskedNearbySystemList.
            /// </summary>
            public bool IsReachable(StarSystem startSystem, House house) {
                var house_type = house.GetHouseType();
                StarSystem territoryCapital;
                if (house_type == HouseType.Archon) {
                    TerritoryFaction = null;
                    TerritoryLeague = house.GetLeague();
                    territoryCapital = TerritoryLeague.GetCapitalSystem();
                    UseMasked = false;
                    return Traverse(startSystem, 314, territoryCapital) <= 314;
                }
                else if (house_type == HouseType.Leading) {
                    TerritoryFaction = house.GetFaction();
                    TerritoryLeague = null;
                    territoryCapital = TerritoryFaction.CapitalSystem;
                    UseMasked = false;
                    return Traverse(startSystem, 314, territoryCapital) <= 314;
                }
                return house_type == HouseType.Ruling && startSystem == house.HomeSystem;
            }

            /// <summary>
            /// Enqueues each nearby system whose faction, or league, equals the territory target,
            /// at distance + 1, so every hop costs one. Systems with other owners are never
            /// entered, so the capital counts only if a path through owned systems exists. Example:
            /// a capital three owned hops away is reached at distance 3.
            /// </summary>
            protected override void AddAllNeighboursToFrontier(StarSystem currentNode, int distance) {
                var pre_calc = currentNode.Get<StarProximity>();
                if (UseMasked) {
                    for (int i = 0; i < pre_calc.MaskedNearbySystemList.Count; i++)
                        if (TerritoryFaction != null && CoreDom.MaskedTraversal.GetFaction(pre_calc.MaskedNearbySystemList[i]) == TerritoryFaction || TerritoryLeague != null && CoreDom.MaskedTraversal.GetLeague(pre_calc.MaskedNearbySystemList[i]) == TerritoryLeague)
                            AddNeighbourToFrontier(currentNode, pre_calc.MaskedNearbySystemList[i], distance + 1);
                }
                else {
                    for (int i = 0; i < pre_calc.NearbySystemList.Count; i++)
                        if (TerritoryFaction != null && pre_calc.NearbySystemList[i].Faction == TerritoryFaction || TerritoryLeague != null && pre_calc.NearbySystemList[i].GetLeague() == TerritoryLeague)
                            AddNeighbourToFrontier(currentNode, pre_calc.NearbySystemList[i], distance + 1);
                }
            }
        }
    }
}
