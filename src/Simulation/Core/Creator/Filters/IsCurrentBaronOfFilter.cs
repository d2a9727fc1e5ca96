/*
 * Passes the character who is currently the ruler of the linked star system, as reported by
 * GetCurrentRuler.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;

namespace Telmetra.StarDynasties.Engine.Simulation.Core.Creator.Filters {
    internal class IsCurrentBaronOfFilter : FilterOnRelationship<Character, StarSystem> {
        public override bool PassesFilter(Character character) {
            if (character != null) {
                StarSystem starSystem = OtherLink.Get();
                // A missing system fails. The comparison is by reference against the system's
                // current ruler.
                return starSystem != null && starSystem.GetCurrentRuler() == character;
            }

            return false;
        }

        public override string GetDescriptionScript() {
            return "current baron of " + OtherLink.GetDescriptionScript();
        }
    }
}
