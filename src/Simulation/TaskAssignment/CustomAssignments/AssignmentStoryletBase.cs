/*
 * Shared base for the assignment storylets. It adds two fixed context elements, the player house
 * at child 0 and the assignee at child 1. Before any check or trigger it binds them to
 * Game.PlayerHouse and the given character. Subclasses reset the context, bind any extra elements
 * placed after these two, and then call the protected Unsafe methods.
 */
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Creator.Story.Context.Elements;

namespace Telmetra.StarDynasties.Engine.Simulation.TaskAssignment.CustomAssignments
{
    abstract class AssignmentStoryletBase
        : Storylet
    {
        private RelatedHouse PlayerHouse;
        private RelatedCharacter Assignee;

        public AssignmentStoryletBase()
        {
        }

        public AssignmentStoryletBase(string editorName, string defaultStoryName)
            : base(new Config(editorName, null, false, "MTTH", null, 1, null, true, false, true, true, false, defaultStoryName))
        {
            // Added first so it occupies child index 0.
            PlayerHouse = new RelatedHouse(null, null, "PlayerHouse");
            StoryNodeContext.AddNonRemovableChild(PlayerHouse);

            // Added second so it occupies child index 1; subclass targets follow at index 2.
            Assignee = new RelatedCharacter(null, null, "Assignee");
            StoryNodeContext.AddNonRemovableChild(Assignee);
        }

        protected override void OnRefsUpdated()
        {
            if (StoryNodeContext.NumChildren > 0)
            {
                // Rebinds both fields by fixed index after references refresh, so the order of the
                // two AddNonRemovableChild calls above must not change.
                this.PlayerHouse = this.StoryNodeContext.GetChild(0) as RelatedHouse;
                this.Assignee = this.StoryNodeContext.GetChild(1) as RelatedCharacter;
            }
        }

        /// <summary>
        /// Does not reset the context, so callers are expected to reset it and bind any extra
        /// elements first, as the subclass wrappers do.
        /// </summary>
        protected bool HasMandatoryUnsafe(Character assignee, bool isTraceDebugEnabled = false)
        {
            this.PlayerHouse.Entity = Game.PlayerHouse;
            this.Assignee.Entity = assignee;

            return this.StoryNodeContext.HasMandatory(isTraceDebugEnabled);
        }

        protected void DoUnsafe(Character assignee)
        {
            this.PlayerHouse.Entity = Game.PlayerHouse;
            this.Assignee.Entity = assignee;

            // Runs the storylet's own condition test and trigger against the elements just bound.
            TestConditionsAndTrigger();
        }
    }
}
