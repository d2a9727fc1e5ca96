/*
 * Runs a story-defined player action and reports whether it may be taken, passing both calls to
 * the wrapped StoryEventAsPlayerAction when there is one.
 */
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.StoryEvents.Creator.CustomActions
{
    internal class CustomPlayerAction : CustomPlayerActionBase<StoryEventAsPlayerAction>
    {
        public CustomPlayerAction(Game game, StoryEventAsPlayerAction storyEventAsPlayerAction)
            : base(game, storyEventAsPlayerAction)
        {

        }

        public override void Do()
        {
            if (StoryEventPlayerAction != null)
            {
                StoryEventPlayerAction.Do();
            }
        }

        public override VisibleValidity GetValidityExt(LazyText invalidReason)
        {
            if (StoryEventPlayerAction != null)
            {
                return StoryEventPlayerAction.GetValidityExt(invalidReason);
            }
            // Without a wrapped story action, the base class decides validity and Do does nothing
            // at all.
            return base.GetValidityExt(invalidReason);
        }
    }
}
