/*
 * Passes the character who is currently the leader of the linked faction.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;

namespace Telmetra.StarDynasties.Engine.Simulation.Core.Creator.Filters {
    internal class IsCurrentDukeOfFilter : FilterOnRelationship<Character, Faction> {
        public override bool PassesFilter(Character character) {
            if (character != null) {
                // The faction is resolved through the link's GetFaction rather than Get. A null
                // result fails the filter.
                Faction faction = OtherLink.GetFaction();
                return faction != null && faction.GetCurrentLeader() == character;
            }

            return false;
        }

        public override string GetDescriptionScript() {
            return "current duke of " + OtherLink.GetDescriptionScript();
        }
    }
}
