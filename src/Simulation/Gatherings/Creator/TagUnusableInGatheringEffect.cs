/*
 * A story effect that tags the linked character as unusable in the linked gathering. If either
 * link resolves to null it does nothing. Its description is built from the character link's own
 * script.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Creator.Story.Effects;
using Telmetra.StarDynasties.Engine.Evaluator;

namespace Telmetra.StarDynasties.Engine.Simulation.Gatherings.Creator {
    class TagUnusableInGatheringEffect : StoryNodeEffect {
        private Link<Gathering> GatheringLink;

        private Link<Character> CharacterLink;

        public TagUnusableInGatheringEffect() {
            AddFixedChild(GatheringLink = new Link<Gathering>());
            AddFixedChild(CharacterLink = new Link<Character>());
        }

        public override void Do(EventUpdate update, Decision decision) {
            var gathering = GatheringLink.Get();
            if (gathering == null) {
                return;
            }
            var character = CharacterLink.Get();
            if (character == null) {
                return;
            }
            // Once tagged, the character drops out of the Must Be Usable filters and derivations,
            // which test UsableParticipantList or IsTaggedUnusable.
            gathering.TagUnusable(character);
        }

        public override string GetDescriptionScript() {
            return CharacterLink.GetDescriptionScript()
                + " is no longer part of the feast";
        }
    }
}
