/*
 * Story filter that passes when a character's CharacterAssignment component reports IsAssigned.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;
using Telmetra.StarDynasties.Engine.Creator;

namespace Telmetra.StarDynasties.Engine.Simulation.TaskAssignment.Creator.Filters
{
    /// <summary>
    /// Filter that returns true if the character is currently assigned a task.
    /// </summary>
    internal class IsAssignedFilter : Filter<Character>
    {
        public IsAssignedFilter()
            : base(null,null)
        {
            this.HelpInfo = "Is this character working on an assignment?";
        }

        public override bool PassesFilter(Character character)
        {
            var state = character.Get<CharacterAssignment>();
            // A character with no CharacterAssignment component counts as unassigned instead of
            // causing a null dereference.
            return state != null && state.IsAssigned;
        }

        public override string GetDescriptionScript()
        {
            return "assigned to a task";
        }
    }
}
