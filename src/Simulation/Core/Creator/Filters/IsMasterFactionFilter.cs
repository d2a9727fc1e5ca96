/*
 * Passes factions that report themselves as a master faction.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;

namespace Telmetra.StarDynasties.Engine.Simulation.Core.Creator.Filters {
    internal class IsMasterFactionFilter : Filter<Faction> {
        public override bool PassesFilter(Faction faction) {
            return faction.IsMasterFaction();
        }

        public override string GetDescriptionScript() {
            return "a master faction";
        }
    }
}
