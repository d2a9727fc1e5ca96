/*
 * Passes the star system that reports itself as the player's home system.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;

namespace Telmetra.StarDynasties.Engine.Simulation.Core.Creator {
    internal class IsPlayerHomeSystemFilter : Filter<StarSystem> {
        public override bool PassesFilter(StarSystem starSystem) {
            return starSystem.IsPlayerHomeSystem();
        }

        public override string GetDescriptionScript() {
            return "the player home system";
        }
    }
}
