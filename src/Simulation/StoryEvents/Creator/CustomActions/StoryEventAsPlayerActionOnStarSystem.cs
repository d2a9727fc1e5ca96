/*
 * A player-triggered story event that targets a star system, held in a second context slot after
 * PlayerCharacter. Validity checks reset, bind the system and run the base check. Do binds the
 * system before triggering.
 */
using JetBrains.Annotations;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Creator.Story.Context.Elements;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.StoryEvents.Creator.CustomActions
{
    [PublicAPI]
    class StoryEventAsPlayerActionOnStarSystem : StoryEventAsPlayerActionBase
    {
        private RelatedStarSystem TargetSystem;

        public StoryEventAsPlayerActionOnStarSystem() : base()
        {
            TargetSystem = new RelatedStarSystem((string)null, null, "TargetSystem");
            // Added after the base's PlayerCharacter slot, so it sits at context child 1, where
            // OnRefsUpdated looks for it.
            StoryNodeContext.AddNonRemovableChild(TargetSystem);
        }

        protected override void OnRefsUpdated()
        {
            base.OnRefsUpdated();
            if (StoryNodeContext.NumChildren > 0)
            {
                // Rebinds the target from child 1 after the base rebinds child 0; it becomes null
                // if that child is not a RelatedStarSystem.
                TargetSystem = StoryNodeContext.GetChild(1) as RelatedStarSystem;
            }
        }

        public VisibleValidity GetValidityExt(
            StarSystem targetSystem,
            LazyText invalidReason,
            bool isTraceDebugEnabled = false)
        {
            Reset();
            TargetSystem.Entity = targetSystem;
            return GetValidityExtUnsafe(invalidReason, isTraceDebugEnabled);
        }

        public void Do(StarSystem targetSystem)
        {
            TargetSystem.Entity = targetSystem;
            DoAction();
        }
    }
}
