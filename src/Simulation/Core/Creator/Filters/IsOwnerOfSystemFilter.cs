/*
 * Passes the faction that owns the linked star system, judged by comparing the system's Faction
 * with the filtered faction.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;

namespace Telmetra.StarDynasties.Engine.Simulation.Core.Creator.Filters {
    internal class IsOwnerOfSystemFilter : ComplexFilter<Faction> {
        private Link<StarSystem> StarSystemLink;

        public IsOwnerOfSystemFilter() {
            AddFixedChild(StarSystemLink = new Link<StarSystem>(null, false));
        }

        public override bool PassesFilter(Faction faction) {
            StarSystem starSystem = StarSystemLink.Get();
            // A missing system fails. If the system's Faction is null, only a null faction would
            // pass.
            return starSystem != null && starSystem.Faction == faction;
        }

        public override string GetDescriptionScript() {
            return "the owner of " + StarSystemLink.GetDescriptionScript();
        }
    }
}
