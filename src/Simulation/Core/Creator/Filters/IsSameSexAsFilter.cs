/*
 * Passes characters whose biological sex equals that of the linked character.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;

namespace Telmetra.StarDynasties.Engine.Simulation.Core.Creator.Filters {
    internal class IsSameSexAsFilter : FilterOnRelationship<Character, Character> {
        public override bool PassesFilter(Character character) {
            if (character != null) {
                Character otherCharacter = OtherLink.Get();
                // A null input character or an empty link fails.
                return otherCharacter != null && character.Sex == otherCharacter.Sex;
            }

            return false;
        }

        public override string GetDescriptionScript() {
            return "the same sex as " + OtherLink.GetDescriptionScript();
        }
    }
}
