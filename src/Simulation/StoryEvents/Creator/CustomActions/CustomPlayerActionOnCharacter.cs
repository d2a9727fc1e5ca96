/*
 * Wraps an on-character story event as a player action bound to one target character. Both
 * execution and validity checks are forwarded with that target. When the wrapped event is null, Do
 * does nothing and validity falls back to the base class.
 */
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.StoryEvents.Creator.CustomActions
{
    internal class CustomPlayerActionOnCharacter
        : CustomPlayerActionBase<StoryEventAsPlayerActionOnCharacter>
    {
        /// <summary>
        /// Fixed at construction; each Do or validity call writes it into the shared event's target
        /// slot, so many wrappers can share one event.
        /// </summary>
        private readonly Character TargetCharacter;

        public CustomPlayerActionOnCharacter(
            Game game,
            StoryEventAsPlayerActionOnCharacter storyEventAsPlayerActionOnCharacter,
            Character targetCharacter)
            : base(game, storyEventAsPlayerActionOnCharacter)
        {
            TargetCharacter = targetCharacter;
        }

        public override void Do()
        {
            if (StoryEventPlayerAction != null)
            {
                StoryEventPlayerAction.Do(TargetCharacter);
            }
        }

        public override VisibleValidity GetValidityExt(LazyText invalidReason)
        {
            if (StoryEventPlayerAction != null)
            {
                return StoryEventPlayerAction.GetValidityExt(TargetCharacter, invalidReason);
            }
            return base.GetValidityExt(invalidReason);
        }
    }
}
