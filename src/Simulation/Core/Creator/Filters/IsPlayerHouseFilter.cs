/*
 * Passes the house that reports itself as the player's house.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;

namespace Telmetra.StarDynasties.Engine.Simulation.Core.Creator.Filters {
    internal class IsPlayerHouseFilter : Filter<House> {
        public override bool PassesFilter(House house) {
            return house.IsPlayerHouse();
        }

        public override string GetDescriptionScript() {
            return "the player house";
        }
    }
}
