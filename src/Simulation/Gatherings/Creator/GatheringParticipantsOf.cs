/*
 * Derives the characters taking part in a gathering. The "Must Be Usable" node, checked by
 * default, selects UsableParticipantList, and otherwise the full ParticipantList is used.
 */
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Creator.Story.Context.Elements;

namespace Telmetra.StarDynasties.Engine.Simulation.Gatherings.Creator {
    internal class GatheringParticipantsOf : ComplexDerivation<Character, Gathering> {
        StoryBoolNode MustBeUsableNode;

        public GatheringParticipantsOf() {
            AddFixedChild(MustBeUsableNode = new StoryBoolNode(
                "Must Be Usable",
                "If set, will only match characters if they have not been tagged as unusable in this gathering",
                true
            ));
        }

        /// <summary>
        /// Unchecking the node includes characters the gathering has tagged unusable.
        /// </summary>
        protected override void Derive(Gathering gathering) {
            if (MustBeUsableNode.IsChecked) {
                AddDerived(gathering.UsableParticipantList);
            } else {
                AddDerived(gathering.ParticipantList);
            }
        }

        protected override string GetLogicalMultiplesScriptPrefix() {
            return "the participants of ";
        }
    }
}
