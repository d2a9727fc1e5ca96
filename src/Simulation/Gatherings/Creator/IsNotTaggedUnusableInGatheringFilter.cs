/*
 * Passes characters that the linked gathering has not tagged unusable. It has no description
 * script.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;

namespace Telmetra.StarDynasties.Engine.Simulation.Gatherings.Creator {
    internal class IsNotTaggedUnusableInGatheringFilter : FilterOnRelationship<Character, Gathering> {
        public IsNotTaggedUnusableInGatheringFilter() : base("Gathering") {
        }

        public override bool PassesFilter(Character character) {
            var gathering = OtherLink.Get();
            if (gathering != null) {
                return !gathering.IsTaggedUnusable(character);
            }
            // When no gathering resolves, every character is excluded rather than included.
            return false;
        }

        public override string GetDescriptionScript() {
            return null;
        }
    }
}
