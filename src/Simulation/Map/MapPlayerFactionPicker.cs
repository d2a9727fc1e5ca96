/*
 * Decides whether a faction qualifies as a player candidate. Its capital must lie strictly between
 * 440 and 1760 on both axes, it must have at least two nearby factions and more than one system,
 * and it must not be a master faction. On top of that, its first and second proximity rings
 * together must hold at least six factions.
 */
using Telmetra.StarDynasties.Engine.Configuration;
using Telmetra.StarDynasties.Engine.Data;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.ProximitySys;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Initialisation;
using System.Linq;

namespace Telmetra.StarDynasties.Engine.Simulation.Map {
    internal class MapPlayerFactionPicker : IPlayerFactionPicker {
        private readonly Game Game;
        private readonly MapDom MapDom;
        public MapPlayerFactionPicker(Game game) {
            this.Game = game;
            this.MapDom = game.Domains.Get<MapDom>();
        }
        public bool IsValidCandidate(Faction faction) {
            var faction_proximity = faction.Get<FactionProximity>();
            if (faction_proximity != null && faction_proximity.NearbyFactionList.Count() >= 2 &&
                faction.CapitalSystem.X > 440f &&
                faction.CapitalSystem.X < 1760f &&
                faction.CapitalSystem.Y > 440f &&
                faction.CapitalSystem.Y < 1760f &&
                !faction.IsMasterFaction() && faction.SystemList.Count() > 1) {

                // The count starts with the direct neighbours, then adds each
                // neighbour-of-neighbour that no other direct neighbour is or lists as nearby.
                // Example: neighbours A and B, A lists only C and D, B lists only E, with no
                // overlap: 2 + 3 = 5, below 6, so the faction is rejected.
                int count = faction_proximity.NearbyFactionList.Count();
                foreach (var nearbyFaction in faction_proximity.NearbyFactionList) {
                    foreach (var nearbyNearbyFaction in nearbyFaction.Get<FactionProximity>().NearbyFactionList) {
                        if (!faction_proximity.NearbyFactionList.Any(f => f != nearbyFaction && (f == nearbyNearbyFaction || f.Get<FactionProximity>().NearbyFactionList.Contains(nearbyNearbyFaction))))
                            count++;
                    }
                }
                if (count >= 6)
                    return true;
            }
            return false;
        }
    }
}
