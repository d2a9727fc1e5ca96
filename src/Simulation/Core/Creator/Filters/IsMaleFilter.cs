/*
 * Passes non-null characters whose biological sex is Male. Null input fails.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;

namespace Telmetra.StarDynasties.Engine.Simulation.Core.Creator.Filters {
    internal class IsMaleFilter : Filter<Character> {
        public override bool PassesFilter(Character character) {
            return character != null && character.Sex == BiologicalSex.Male;
        }

        public override string GetDescriptionScript() {
            return "male";
        }
    }
}
