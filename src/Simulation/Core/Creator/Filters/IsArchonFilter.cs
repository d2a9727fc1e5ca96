/*
 * Passes archons. Living characters are judged by their current status, and dead ones by whether
 * they were an archon on their death date.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;

namespace Telmetra.StarDynasties.Engine.Simulation.Core.Creator.Filters {
    internal class IsArchonFilter : CoreDomFilter<Character> {
        public override bool PassesFilter(Character character) {
            // Dead characters are looked up in the core domain's traversal at their DeathDate.
            return character.IsAlive() ? character.IsArchon() : CoreDom.Traversal.WasArchon(character, character.DeathDate);
        }

        public override string GetDescriptionScript() {
            return "an archon";
        }
    }
}
