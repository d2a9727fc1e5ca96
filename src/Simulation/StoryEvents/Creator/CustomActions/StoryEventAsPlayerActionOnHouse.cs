/*
 * A player-triggered story event that targets a house, held in a second context slot after
 * PlayerCharacter. Validity checks reset, bind the house and run the base check. Do binds the
 * house before running the action.
 */
using JetBrains.Annotations;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Creator.Story.Context.Elements;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.StoryEvents.Creator.CustomActions
{
    [PublicAPI]
    class StoryEventAsPlayerActionOnHouse : StoryEventAsPlayerActionBase
    {
        private RelatedHouse TargetHouse;

        public StoryEventAsPlayerActionOnHouse() : base()
        {
            TargetHouse = new RelatedHouse((string)null, null, "TargetHouse", true, true);
            // Added after the base's PlayerCharacter slot, making it context child 1, the index
            // OnRefsUpdated reads.
            StoryNodeContext.AddNonRemovableChild(TargetHouse);
        }

        protected override void OnRefsUpdated()
        {
            base.OnRefsUpdated();
            if (StoryNodeContext.NumChildren > 0)
            {
                // Rebinds the target from child 1 after the base rebinds child 0; it becomes null
                // if that child is not a RelatedHouse.
                TargetHouse = StoryNodeContext.GetChild(1) as RelatedHouse;
            }
        }

        public VisibleValidity GetValidityExt(
            House targetHouse,
            LazyText invalidReason,
            bool isTraceDebugEnabled = false)
        {
            Reset();
            TargetHouse.Entity = targetHouse;
            return GetValidityExtUnsafe(invalidReason, isTraceDebugEnabled);
        }

        public void Do(House targetHouse)
        {
            TargetHouse.Entity = targetHouse;
            DoAction();
        }
    }
}
