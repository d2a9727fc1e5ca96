/*
 * Passes the character that reports itself as the player character.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;

namespace Telmetra.StarDynasties.Engine.Simulation.Core.Creator {
    internal class IsPlayerCharacter : Filter<Character> {
        public override bool PassesFilter(Character character) {
            return character.IsPlayerCharacter();
        }

        public override string GetDescriptionScript() {
            return "the player character";
        }
    }
}
