/*
 * A player-triggered story event that targets a character, held in a second context slot. Its
 * GetValidityExt resets, binds the target and then runs the base check. Do binds the target before
 * running the action.
 */
using JetBrains.Annotations;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Creator.Story.Context.Elements;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.StoryEvents.Creator.CustomActions
{
    [PublicAPI]
    class StoryEventAsPlayerActionOnCharacter : StoryEventAsPlayerActionBase
    {
        private RelatedCharacter TargetCharacter;

        public StoryEventAsPlayerActionOnCharacter() : base()
        {
            TargetCharacter
                = new RelatedCharacter((string) null, null, "TargetCharacter", true, true);
            // Added after the base's PlayerCharacter slot, so it becomes context child 1, the
            // index OnRefsUpdated reads.
            StoryNodeContext.AddNonRemovableChild(TargetCharacter);
        }

        protected override void OnRefsUpdated()
        {
            base.OnRefsUpdated();
            // The base call rebinds the player from child 0 first; this rebinds the target from
            // child 1, and becomes null if that child is another type.
            if (StoryNodeContext.NumChildren > 0)
            {
                TargetCharacter = StoryNodeContext.GetChild(1) as RelatedCharacter;
            }
        }


        public VisibleValidity GetValidityExt(
            Character targetCharacter,
            LazyText invalidReason,
            bool isTraceDebugEnabled = false)
        {
            Reset();
            // The target is bound after Reset, and then the base check also binds the player.
            TargetCharacter.Entity = targetCharacter;
            return GetValidityExtUnsafe(invalidReason, isTraceDebugEnabled);
        }

        public void Do(Character targetCharacter)
        {
            TargetCharacter.Entity = targetCharacter;
            DoAction();
        }
    }
}
