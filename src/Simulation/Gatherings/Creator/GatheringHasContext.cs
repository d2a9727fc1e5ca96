/*
 * A story filter that passes a gathering only when its Context string equals the value of the tiny
 * "Context" string node. It supplies no description script.
 */
using Telmetra.StarDynasties.Engine.Creator.Editor;
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;

namespace Telmetra.StarDynasties.Engine.Simulation.Gatherings.Creator {
    internal class GatheringHasContext : ComplexFilter<Gathering> {
        private StoryStringNode Context;

        public GatheringHasContext() {
            AddFixedChild(Context = new StoryStringNode(StringPropertySize.Tiny, false, "Context"));
        }

        public override bool PassesFilter(Gathering gathering) {
            // String == compares by value and ordinally, so a difference in case fails the filter.
            return gathering.Context == Context.GetValue();
        }

        public override string GetDescriptionScript() {
            return null;
        }
    }
}
