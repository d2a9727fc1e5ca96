/*
 * Storylet with no target element, so its context holds only the player house and assignee from
 * the base. Each public call resets the context before delegating to the base check or trigger.
 */
using Telmetra.StarDynasties.Engine.Creator;
using Telmetra.StarDynasties.Engine.Creator.Story;

namespace Telmetra.StarDynasties.Engine.Simulation.TaskAssignment.CustomAssignments
{
    [HideFromEditor]
    class AssignmentStorylet
        : AssignmentStoryletBase
    {
        public AssignmentStorylet()
        {
        }

        public AssignmentStorylet(string editorName, string defaultStoryName)
            : base(editorName, defaultStoryName)
        {
        }

        public bool HasMandatory(Character assignee, bool isTraceDebugEnabled = false)
        {
            // Reset precedes HasMandatoryUnsafe, which binds the player house and assignee itself.
            this.StoryNodeContext.Reset();
            return HasMandatoryUnsafe(assignee, isTraceDebugEnabled);
        }

        public void Do(Character assignee)
        {
            // The same reset-then-delegate order, ending in TestConditionsAndTrigger in the base.
            this.StoryNodeContext.Reset();
            DoUnsafe(assignee);
        }
    }
}
