/*
 * Passes factions that report themselves as sovereign.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;

namespace Telmetra.StarDynasties.Engine.Simulation.Core.Creator.Filters {
    internal class IsSovereignFactionFilter : CoreDomFilter<Faction> {
        public IsSovereignFactionFilter() {
            HelpInfo = "A sovereign faction is one that has no master, i.e. not a vassal faction";
        }

        public override bool PassesFilter(Faction faction) {
            return faction.IsSovereign();
        }

        public override string GetDescriptionScript() {
            return "sovereign";
        }
    }
}
