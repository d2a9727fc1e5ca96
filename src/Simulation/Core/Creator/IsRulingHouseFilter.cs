/*
 * Passes houses that report themselves as ruling.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;

namespace Telmetra.StarDynasties.Engine.Simulation.Core.Creator {
    internal class IsRulingHouseFilter : Filter<House> {
        public override bool PassesFilter(House obj) {
            return obj.IsRuling();
        }

        public override string GetDescriptionScript() {
            return "a ruling house";
        }
    }
}
