/*
 * A story effect that moves a chosen house to a chosen star system. It acts only when the house is
 * not ruling and the target system is populated. The move goes through the core domain's edge
 * changes, and the text description joins both link descriptions.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Creator.Story.Effects;

namespace Telmetra.StarDynasties.Engine.Simulation.Core.Creator.Effects {
    internal class DoMoveNonRulingHouseEffect : CoreDomStoryNodeEffect {
        private Link<House> HouseLink;
        private Link<StarSystem> StarSystemLink;

        public DoMoveNonRulingHouseEffect() {
            // Both links are fixed children, so the story editor always shows them; the
            // constructor arguments are passed through unchanged.
            AddFixedChild(HouseLink = new Link<House>(null, false));
            AddFixedChild(StarSystemLink = new Link<StarSystem>(null, false));
        }

        public override void Do(EventUpdate update, Decision decision) {
            House house = HouseLink.Get();

            // A missing house or a ruling house makes the effect do nothing, with no error raised.
            if (house != null && !house.IsRuling()) {
                StarSystem toStarSystem = StarSystemLink.Get();

                // A missing or unpopulated target also leaves the house where it is.
                if (toStarSystem != null && toStarSystem.IsPopulated()) {
                    CoreDom.EdgeChanges.ChangeHomeSystemOfHouse(house, toStarSystem);
                }
            }
        }

        public override string GetDescriptionScript() {
            return HouseLink.GetDescriptionScript() + " moves to " + StarSystemLink.GetDescriptionScript();
        }
    }
}
