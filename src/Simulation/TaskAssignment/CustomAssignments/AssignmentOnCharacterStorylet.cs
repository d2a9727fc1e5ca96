/*
 * Storylet whose story context holds a target character as well as the player house and assignee
 * that AssignmentStoryletBase adds. Each public entry point resets the context and binds the given
 * target. It then hands the assignee to the base, which binds the house and assignee and either
 * runs the mandatory check or tests conditions and triggers.
 */
using Telmetra.StarDynasties.Engine.Creator;
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Creator.Story.Context.Elements;

namespace Telmetra.StarDynasties.Engine.Simulation.TaskAssignment.CustomAssignments
{
    [HideFromEditor]
    class AssignmentOnCharacterStorylet
        : AssignmentStoryletBase
    {
        private RelatedCharacter TargetCharacter;

        public AssignmentOnCharacterStorylet()
        {
        }

        public AssignmentOnCharacterStorylet(string editorName, string defaultStoryName)
            : base(editorName, defaultStoryName)
        {
            // The base constructor has already added PlayerHouse and Assignee as children 0 and 1,
            // so this element becomes child 2, the index OnRefsUpdated reads back.
            TargetCharacter = new RelatedCharacter(null, null, "Target Character");
            StoryNodeContext.AddNonRemovableChild(TargetCharacter);
        }

        protected override void OnRefsUpdated()
        {
            base.OnRefsUpdated();

            if (StoryNodeContext.NumChildren > 0)
            {
                // Re-points the field at child 2 after references refresh. The as-cast leaves the
                // field null if that slot holds a different element type.
                this.TargetCharacter = this.StoryNodeContext.GetChild(2) as RelatedCharacter;
            }
        }

        public bool HasMandatory(Character assignee, Character targetCharacter, bool isTraceDebugEnabled = false)
        {
            // Reset comes first, then the target is bound; HasMandatoryUnsafe binds the other two
            // elements before evaluating.
            this.StoryNodeContext.Reset();
            this.TargetCharacter.Entity = targetCharacter;

            return HasMandatoryUnsafe(assignee, isTraceDebugEnabled);
        }

        public void Do(Character assignee, Character targetCharacter)
        {
            this.StoryNodeContext.Reset();
            // The same reset-then-bind order as HasMandatory, so triggering sees the target passed
            // to this call.
            this.TargetCharacter.Entity = targetCharacter;
            DoUnsafe(assignee);
        }
    }
}
