/*
 * A story effect that ruins the gathering bound to the "Gathering" link, and does nothing when the
 * link resolves to null.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Creator.Story.Effects;
using Telmetra.StarDynasties.Engine.Evaluator;

namespace Telmetra.StarDynasties.Engine.Simulation.Gatherings.Creator {
    internal class DoRuinGatheringEffect : StoryNodeEffect {
        private Link<Gathering> GatheringLink;

        public DoRuinGatheringEffect() {
            AddFixedChild(GatheringLink = new Link<Gathering>("Gathering"));
        }

        public override void Do(EventUpdate update, Decision decision) {
            var gathering = GatheringLink.Get();
            if (gathering != null) {
                gathering.Ruin();
            }
        }

        public override string GetDescriptionScript() {
            return "The feast is ruined";
        }
    }
}
