/*
 * Wraps an on-house story event as a player action bound to one target house. Running and validity
 * checks are forwarded with that house. With no wrapped event, Do does nothing and validity comes
 * from the base class.
 */
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.StoryEvents.Creator.CustomActions
{
    internal class CustomPlayerActionOnHouse : CustomPlayerActionBase<StoryEventAsPlayerActionOnHouse>
    {
        private readonly House TargetHouse;

        public CustomPlayerActionOnHouse(Game game, StoryEventAsPlayerActionOnHouse storyEventAsPlayerActionOnHouse, House targetHouse) : base(game, storyEventAsPlayerActionOnHouse)
        {
            this.TargetHouse = targetHouse;
        }

        public override void Do()
        {
            if (base.StoryEventPlayerAction != null)
            {
                base.StoryEventPlayerAction.Do(this.TargetHouse);
            }
        }

        public override VisibleValidity GetValidityExt(LazyText invalidReason)
        {
            if (base.StoryEventPlayerAction != null)
            {
                // The trailing false is the event's trace-debug flag, so this check writes no
                // validity log lines.
                return base.StoryEventPlayerAction.GetValidityExt(this.TargetHouse, invalidReason, false);
            }
            return base.GetValidityExt(invalidReason);
        }
    }
}
