/*
 * Passes characters whose current location is the linked star system.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;

namespace Telmetra.StarDynasties.Engine.Simulation.Core.Creator {
    internal class IsLocatedAtFilter : FilterOnRelationship<Character, StarSystem> {
        public IsLocatedAtFilter() : base("Star System") { }

        public override bool PassesFilter(Character character) {
            if (character != null) {
                StarSystem starSystem = OtherLink.Get();
                // The location is compared by reference. A null character or an empty link fails.
                return starSystem != null && character.Location == starSystem;
            }

            return false;
        }

        public override string GetDescriptionScript() {
            return "located at " + OtherLink.GetDescriptionScript();
        }
    }
}
