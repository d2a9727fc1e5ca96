/*
 * Passes the faction that the linked faction reports as its master faction.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;

namespace Telmetra.StarDynasties.Engine.Simulation.Core.Creator.Filters {
    internal class IsMasterFactionOf : FilterOnRelationship<Faction, Faction> {
        public IsMasterFactionOf() : base(null) {
            HelpInfo = "Is this faction the master faction of the other faction?";
        }

        public override bool PassesFilter(Faction faction) {
            // The comparison is made by reference against the linked faction's master faction.
            return OtherLink.Get().GetMasterFaction() == faction;
        }

        public override string GetDescriptionScript() {
            return "the master faction of " + OtherLink.GetDescriptionScript();
        }
    }
}
