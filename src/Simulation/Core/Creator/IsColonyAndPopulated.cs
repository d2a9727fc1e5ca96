/*
 * Passes star systems that report themselves as populated. No separate colony check is made.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;

namespace Telmetra.StarDynasties.Engine.Simulation.Core.Creator {
    internal class IsColonyAndPopulated : Filter<StarSystem> {
        public override bool PassesFilter(StarSystem obj) {
            return obj.IsPopulated();
        }

        public override string GetDescriptionScript() {
            return "populated";
        }
    }
}
