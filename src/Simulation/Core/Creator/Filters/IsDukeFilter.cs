/*
 * Passes dukes. Living characters are judged by whether they are currently a leader, and dead ones
 * by whether they were a leader on their death date.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;

namespace Telmetra.StarDynasties.Engine.Simulation.Core.Creator.Filters {
    internal class IsDukeFilter : CoreDomFilter<Character> {
        public override bool PassesFilter(Character character) {
            return character.IsAlive() ? character.IsLeader() : CoreDom.Traversal.WasLeader(character, character.DeathDate);
        }

        public override string GetDescriptionScript() {
            return "a duke";
        }
    }
}
