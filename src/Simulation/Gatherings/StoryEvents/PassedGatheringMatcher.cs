/*
 * Binds a passed-in gathering to a story context and exposes its occasion as the "Occasion"
 * parameter, both for event updates and for plain parameter dictionaries. When no gathering is
 * held, both Populate calls leave their target untouched.
 */
using Telmetra.StarDynasties.Engine.Creator;
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Creator.Story.Context.Elements;

namespace Telmetra.StarDynasties.Engine.Simulation.Gatherings.StoryEvents
{
    class PassedGatheringMatcher : PassedMatcher<Gathering>
    {
        public PassedGatheringMatcher() : base(null) { }

        public override void Populate(EventUpdate update)
        {
            var gathering = Get();
            if (gathering == null) return;
            update.SetParameter("Occasion", gathering.Occasion);
        }

        public override void Populate(System.Collections.Generic.Dictionary<string, object> parameterDictionary)
        {
            var gathering = Get();
            if (gathering == null) return;
            parameterDictionary["Occasion"] = gathering.Occasion;
        }

        /// <summary>
        /// Returns null rather than a saved variable.
        /// </summary>
        public override IVariable GetAsSavedResult() => null;
    }
}
