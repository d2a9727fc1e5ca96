/*
 * Passes non-null characters whose house reports itself as ruling.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;

namespace Telmetra.StarDynasties.Engine.Simulation.Core.Creator.Filters {
    internal class IsMemberOfRulingHouseFilter : Filter<Character> {
        public override bool PassesFilter(Character character) {
            return character != null && character.House.IsRuling();
        }

        public override string GetDescriptionScript() {
            return "a member of a ruling house";
        }
    }
}
