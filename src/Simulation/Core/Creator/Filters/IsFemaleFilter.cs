/*
 * Passes non-null characters whose biological sex is Female. Null input fails.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;

namespace Telmetra.StarDynasties.Engine.Simulation.Core.Creator.Filters {
    internal class IsFemaleFilter : Filter<Character> {
        public override bool PassesFilter(Character character) {
            return character != null && character.Sex == BiologicalSex.Female;
        }

        public override string GetDescriptionScript() {
            return "female";
        }
    }
}
