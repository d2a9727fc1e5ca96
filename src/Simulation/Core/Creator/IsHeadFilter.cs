/*
 * Passes characters that report themselves as the head of their house.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;

namespace Telmetra.StarDynasties.Engine.Simulation.Core.Creator {
    internal class IsHeadFilter : Filter<Character> {
        public override bool PassesFilter(Character character) {
            return character.IsHead();
        }

        public override string GetDescriptionScript() {
            return "head of house";
        }
    }
}
