/*
 * Storylet whose story context holds a target star system as well as the player house and assignee
 * that AssignmentStoryletBase adds. Each public entry point resets the context and binds the given
 * system. It then passes the assignee to the base, which binds the rest and either checks
 * mandatory conditions or tests and triggers.
 */
using Telmetra.StarDynasties.Engine.Creator;
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Creator.Story.Context.Elements;

namespace Telmetra.StarDynasties.Engine.Simulation.TaskAssignment.CustomAssignments
{
    [HideFromEditor]
    class AssignmentOnSystemStorylet
        : AssignmentStoryletBase
    {
        private RelatedStarSystem TargetSystem;

        public AssignmentOnSystemStorylet()
        {
        }

        public AssignmentOnSystemStorylet(string editorName, string defaultStoryName)
            : base(editorName, defaultStoryName)
        {
            // PlayerHouse and Assignee were added by the base constructor at indexes 0 and 1, so
            // this element lands at index 2, which OnRefsUpdated depends on.
            TargetSystem = new RelatedStarSystem(null, null, "Target System");
            StoryNodeContext.AddNonRemovableChild(TargetSystem);
        }

        protected override void OnRefsUpdated()
        {
            base.OnRefsUpdated();

            if (StoryNodeContext.NumChildren > 0)
            {
                // Re-points the field at child 2 after references refresh; the as-cast yields null
                // if that slot is not a RelatedStarSystem.
                this.TargetSystem = this.StoryNodeContext.GetChild(2) as RelatedStarSystem;
            }
        }

        public bool HasMandatory(Character assignee, StarSystem targetSystem, bool isTraceDebugEnabled = false)
        {
            // The context is reset before the system is bound, and the base then binds the player
            // house and assignee.
            this.StoryNodeContext.Reset();
            this.TargetSystem.Entity = targetSystem;

            return HasMandatoryUnsafe(assignee, isTraceDebugEnabled);
        }

        public void Do(Character assignee, StarSystem targetSystem)
        {
            this.StoryNodeContext.Reset();
            this.TargetSystem.Entity = targetSystem;
            DoUnsafe(assignee);
        }
    }
}
