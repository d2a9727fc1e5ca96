/*
 * Passes a character only when the character reports being alive.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;

namespace Telmetra.StarDynasties.Engine.Simulation.Core.Creator.Filters {
    internal class IsAliveFilter : Filter<Character> {
        public override bool PassesFilter(Character character) {
            return character.IsAlive();
        }

        public override string GetDescriptionScript() {
            return "alive";
        }
    }
}
