/*
 * Passes rulers. Living characters are judged by their current ruler status, and dead ones by
 * whether they were a ruler on their death date.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;

namespace Telmetra.StarDynasties.Engine.Simulation.Core.Creator.Filters {
    internal class IsRulerFilter : CoreDomFilter<Character> {
        public override bool PassesFilter(Character character) {
            return character.IsAlive() ? character.IsRuler() : CoreDom.Traversal.WasRuler(character, character.DeathDate);
        }

        public override string GetDescriptionScript() {
            return "a ruler";
        }
    }
}
