/*
 * Story filter on an assignment that passes only when its travel state could be switched to the
 * selected policy. All of these must hold: the assignment is location sensitive, and its current
 * AssigneeLocation differs from the chosen one. Its target must also be away from the house's home
 * system or vary, and CanMove must accept its assignee. Any other case returns false.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Creator;

namespace Telmetra.StarDynasties.Engine.Simulation.TaskAssignment.Creator.Filters
{
    /// <summary>
    /// This filter determines whether a given assignment can have its instructions given policy
    /// </summary>
    internal class CanSetTravelPolicyFilter : ComplexFilter<Assignment>
    {
        private readonly StoryEnumSelectionNode<DoAssignmentSetTravelPolicyEffect.TravelPolicy> PolicyLink;

        public CanSetTravelPolicyFilter()
            : base(null,null)
        {
            this.HelpInfo = "Can the travel policy for this assignment be set as given? This depends on both\r\n" +
                            "the nature of the assignment, and the character to whom it is assigned";
            AddFixedChild(PolicyLink = new StoryEnumSelectionNode<DoAssignmentSetTravelPolicyEffect.TravelPolicy>(null,null));
        
        }

        public override bool PassesFilter(Assignment ment)
        {
            var designedState = PolicyLink.GetSelectedItem() == DoAssignmentSetTravelPolicyEffect.TravelPolicy.Moving ? AssigneeLocation.Moving : AssigneeLocation.NotMoving;

            if (ment.IsLocationSensitive)
            {
                // An assignment already in the chosen state fails. For example, choosing Moving
                // for a Moving assignee returns false even if they could move.
                if (ment.AssigneeLocation != designedState)
                {
                    if (ment.GetTargetLocation() != ment.House.HomeSystem || ment.IsVariableLocation)
                    {
                        return ment.CanMove(ment.Assignee);
                    }
                }
            }
            return false;
        }

        public override string GetDescriptionScript()
        {
            return "able to change the assignment's travel policy";
        }
    }
}
