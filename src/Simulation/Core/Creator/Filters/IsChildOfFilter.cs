/*
 * Passes characters whose father or mother is the character chosen in the "Parent" link.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;

namespace Telmetra.StarDynasties.Engine.Simulation.Core.Creator.Filters {
    internal class IsChildOfFilter : FilterOnRelationship<Character, Character> {
        public IsChildOfFilter() : base("Parent") { }

        public override bool PassesFilter(Character character) {
            if (character != null) {
                Character parentCharacter = OtherLink.Get();

                // Either parent matching is enough. A null input or an empty link fails.
                return parentCharacter != null && (character.Father == parentCharacter || character.Mother == parentCharacter);
            }

            return false;
        }

        public override string GetDescriptionScript() {
            return "child of " + OtherLink.GetDescriptionScript();
        }
    }
}
