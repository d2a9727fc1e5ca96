/*
 * Passes the character who is the current head of the linked house. A null character or a missing
 * house fails.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;

namespace Telmetra.StarDynasties.Engine.Simulation.Core.Creator.Filters {
    internal class IsCurrentHeadOfFilter : FilterOnRelationship<Character, House> {
        public override bool PassesFilter(Character character) {
            if (character == null) {
                return false;
            }

            House house = OtherLink.Get();

            return house != null && house.GetCurrentHead() == character;
        }

        public override string GetDescriptionScript() {
            return "current head of " + OtherLink.GetDescriptionScript();
        }
    }
}
