/*
 * Passes the faction that reports itself as the player faction.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;

namespace Telmetra.StarDynasties.Engine.Simulation.Core.Creator {
    internal class IsPlayerFaction : Filter<Faction> {
        public override bool PassesFilter(Faction faction) {
            return faction.IsPlayerFaction();
        }

        public override string GetDescriptionScript() {
            return "the player faction";
        }
    }
}
