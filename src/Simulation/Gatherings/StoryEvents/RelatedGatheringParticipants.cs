/*
 * Character-list context element for a gathering's participants. A "Must Be Usable" toggle, on by
 * default and placed as fixed child 1, picks whether SetValue loads only participants not tagged
 * unusable or the full participant list.
 */
using Telmetra.StarDynasties.Engine.Creator;
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Creator.Story.Context.Elements;

namespace Telmetra.StarDynasties.Engine.Simulation.Gatherings.StoryEvents
{
    [HideFromEditor]
    class RelatedGatheringParticipants : RelatedCharacterList
    {
        StoryBoolNode MustBeUsableNode;

        public RelatedGatheringParticipants()
            : base("Participants", null, "Participants", true, false)
        {
            InsertFixedChild(1, MustBeUsableNode = new StoryBoolNode("Must Be Usable", "If set, will only match characters if they have not been tagged as unusable in this gathering", true));
        }

        /// <summary>
        /// The toggle is read when the value is set, so changing it later has no effect until
        /// SetValue runs again.
        /// </summary>
        public void SetValue(Gathering gathering)
        {
            if (MustBeUsableNode.IsChecked)
            {
                base.SetValue(gathering.UsableParticipantList);
            }
            else
            {
                base.SetValue(gathering.ParticipantList);
            }
        }
    }
}
