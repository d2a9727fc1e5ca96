/*
 * A story event with no target that the player can trigger. The validity check calls Reset before
 * delegating to the base class's unchecked validity logic, and Do runs the base DoAction path.
 */
using JetBrains.Annotations;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.StoryEvents.Creator.CustomActions
{
    [UsedImplicitly]
    class StoryEventAsPlayerAction : StoryEventAsPlayerActionBase
    {

        public VisibleValidity GetValidityExt(
            LazyText invalidReason,
            bool isTraceDebugEnabled = false)
        {
            // Reset must come first; the base method does not reset on its own.
            Reset();
            return GetValidityExtUnsafe(invalidReason, isTraceDebugEnabled);
        }

        public void Do()
        {
            DoAction();
        }
    }
}
