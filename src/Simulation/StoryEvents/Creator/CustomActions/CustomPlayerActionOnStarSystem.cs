/*
 * Wraps an on-star-system story event as a player action bound to one target system. Running and
 * validity checks are forwarded with that system. With no wrapped event, Do is a no-op and
 * validity comes from the base class.
 */
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.StoryEvents.Creator.CustomActions
{
    internal class CustomPlayerActionOnStarSystem : CustomPlayerActionBase<StoryEventAsPlayerActionOnStarSystem>
    {
        private readonly StarSystem TargetSystem;

        public CustomPlayerActionOnStarSystem(Game game, StoryEventAsPlayerActionOnStarSystem storyEventAsPlayerActionOnStarSystem, StarSystem targetSystem) : base(game, storyEventAsPlayerActionOnStarSystem)
        {
            // Kept per wrapper; each call writes it into the shared event's target slot before
            // that event runs or is checked.
            this.TargetSystem = targetSystem;
        }

        public override void Do()
        {
            if (base.StoryEventPlayerAction != null)
            {
                base.StoryEventPlayerAction.Do(this.TargetSystem);
            }
        }

        public override VisibleValidity GetValidityExt(LazyText invalidReason)
        {
            if (base.StoryEventPlayerAction != null)
            {
                return base.StoryEventPlayerAction.GetValidityExt(this.TargetSystem, invalidReason, false);
            }
            return base.GetValidityExt(invalidReason);
        }
    }
}
