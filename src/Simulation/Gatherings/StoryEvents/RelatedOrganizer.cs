/*
 * Character context element for a gathering's organizer, the same as the host element. A "Must Be
 * Usable" toggle, on by default, rejects an organizer tagged unusable in the attached gathering.
 */
using Telmetra.StarDynasties.Engine.Creator;
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Creator.Story.Context.Elements;

namespace Telmetra.StarDynasties.Engine.Simulation.Gatherings.StoryEvents
{
    [HideFromEditor]
    class RelatedOrganizer : RelatedCharacter
    {
        public Gathering Gathering;

	    StoryBoolNode MustBeUsableNode;

        public RelatedOrganizer() : base("Organizer", null, "Organizer", true, false)
        {
            InsertFixedChild(1, MustBeUsableNode = new StoryBoolNode("Must Be Usable", "If set, will only match the organizer if they have not been tagged as unusable in this gathering", true));
        }

        public override void Reset()
        {
            base.Reset();

            Gathering = null;
        }

        /// <summary>
        /// Passes when no gathering is attached, the toggle is off, or the character is not tagged
        /// unusable.
        /// </summary>
        protected override bool AdditionalFilterCheck(Character host)
	    {
            return Gathering == null || !MustBeUsableNode.IsChecked || !Gathering.IsTaggedUnusable(host);
	    }

    }
}
