/*
 * Untargeted assignment definition that owns three fixed AssignmentStorylets: one for start, one
 * for stop and one for complete. The start storylet also acts as the eligibility gate, because
 * CanTrigger runs its mandatory check. Each lifecycle call resets and fires the matching storylet
 * for the assignee. Unassigned validity and the effect text defer to the base class with no
 * target.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.TaskAssignment.CustomAssignments
{
    class LimitedFixedAssignment
        : LimitedFixedAssignmentBase
    {
        protected override void AddStoryletsAndContext()
        {
            // Each storylet is created with an editor label and a default story name, then added
            // as a fixed child.
            this.OnStartStorylet = new AssignmentStorylet("Storylet On Start", "Start");
            AddFixedChild(this.OnStartStorylet);

            this.OnStopStorylet = new AssignmentStorylet("Storylet On Stop", "Stop");
            AddFixedChild(this.OnStopStorylet);

            this.OnCompleteStorylet = new AssignmentStorylet("Storylet On Complete", "Complete");
            AddFixedChild(this.OnCompleteStorylet);
        }

        public bool IsValidUnassigned()
        {
            return IsValidUnassignedBase();
        }

        public bool CanTrigger(Character assignee)
        {
            // Eligibility is the start storylet's mandatory conditions, not those of the stop or
            // complete storylets.
            return (this.OnStartStorylet as AssignmentStorylet).HasMandatory(assignee);
        }

        public void Do(Character assignee)
        {
            (this.OnStartStorylet as AssignmentStorylet).Do(assignee);
        }

        public void Stop(Character assignee)
        {
            (this.OnStopStorylet as AssignmentStorylet).Do(assignee);
        }

        public void Complete(Character assignee)
        {
            (this.OnCompleteStorylet as AssignmentStorylet).Do(assignee);
        }

        public void AppendEffectDescription(LazyText text)
        {
            // Passes null because this variant has no target entity.
            AppendEffectDescriptionBase(text, null);
        }
    }
}
