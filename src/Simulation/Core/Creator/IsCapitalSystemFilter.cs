/*
 * Passes star systems that report themselves as a capital system.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;

namespace Telmetra.StarDynasties.Engine.Simulation.Core.Creator {
    internal class IsCapitalSystemFilter : Filter<StarSystem> {
        public override bool PassesFilter(StarSystem starSystem) {
            return starSystem.IsCapitalSystem();
        }

        public override string GetDescriptionScript() {
            return "a capital system";
        }
    }
}
