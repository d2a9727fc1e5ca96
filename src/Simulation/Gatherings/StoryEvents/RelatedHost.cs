/*
 * Character context element for a gathering's host. A "Must Be Usable" toggle, on by default, lets
 * the extra filter reject a host tagged unusable in the gathering.
 */
using Telmetra.StarDynasties.Engine.Creator;
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Creator.Story.Context.Elements;

namespace Telmetra.StarDynasties.Engine.Simulation.Gatherings.StoryEvents
{
    [HideFromEditor]
    class RelatedHost : RelatedCharacter
    {
        public Gathering Gathering;

	    StoryBoolNode MustBeUsableNode;

        public RelatedHost() : base("Host", null, "Host", true, false)
        {
            InsertFixedChild(1, MustBeUsableNode = new StoryBoolNode("Must Be Usable", "If set, will only match the host if they have not been tagged as unusable in this gathering", true));
        }

        public override void Reset()
        {
            base.Reset();

            Gathering = null;
        }

        /// <summary>
        /// Passes when no gathering is attached, when the toggle is off, or when the host carries
        /// no unusable tag in the gathering.
        /// </summary>
        protected override bool AdditionalFilterCheck(Character host)
	    {
            return Gathering == null || !MustBeUsableNode.IsChecked || !Gathering.IsTaggedUnusable(host);
	    }

    }
}
