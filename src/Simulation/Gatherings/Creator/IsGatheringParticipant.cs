/*
 * Checks a character against the gathering bound to "Gathering". With "Must Be Usable" checked
 * (the default) it tests UsableParticipantList, and otherwise the full ParticipantList. If no
 * gathering resolves, the result is false.
 */
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;

namespace Telmetra.StarDynasties.Engine.Simulation.Gatherings.Creator {
    internal class IsGatheringParticipant : FilterOnRelationship<Character, Gathering> {

        StoryBoolNode MustBeUsableNode;

        public IsGatheringParticipant() : base("Gathering") {
            AddFixedChild(MustBeUsableNode = new StoryBoolNode(
                "Must Be Usable",
                "If set, will only return true for characters that have not been tagged as unusable in this gathering",
                true
            ));
        }

        public override bool PassesFilter(Character character) {
            var gathering = OtherLink.Get();
            if (gathering != null) {
                if (MustBeUsableNode.IsChecked) {
                    // Characters tagged unusable can still pass when the node is unchecked,
                    // because only this branch excludes them.
                    return gathering.UsableParticipantList.Contains(character);
                } else {
                    return gathering.ParticipantList.Contains(character);
                }
            }
            return false;
        }

        public override string GetDescriptionScript() {
            return "a participant in the feast";
        }
    }
}
