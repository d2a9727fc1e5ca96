/*
 * Passes non-null star systems whose IsColonized is true. Null input fails.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;

namespace Telmetra.StarDynasties.Engine.Simulation.Core.Creator {
    internal class IsColonyFilter : Filter<StarSystem> {
        public override bool PassesFilter(StarSystem starSystem) {
            return starSystem != null && starSystem.IsColonized;
        }

        public override string GetDescriptionScript() {
            return "colonized";
        }
    }
}
