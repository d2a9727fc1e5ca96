/*
 * Story effect that switches the travel state of a linked assignment's assignee between Moving and
 * NotMoving. The designer picks a TravelPolicy from an enum dropdown. Do maps it to the matching
 * AssigneeLocation and calls SetAssigneeLocation only when the assignment can actually travel and
 * its current state differs. The same enum is reused by the assignment-creating effect and the
 * travel filters in this namespace.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Creator.Story.Effects;
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Creator;
using Telmetra.StarDynasties.Engine.Utility;
using System.Reflection;

namespace Telmetra.StarDynasties.Engine.Simulation.TaskAssignment.Creator
{
    /// <summary>
    /// This effect sets the travel state of the assignee as given
    /// </summary>
    internal class DoAssignmentSetTravelPolicyEffect : StoryNodeEffect
    {
        /// <summary>
        /// Designer-facing choice that maps one to one onto AssigneeLocation.Moving and
        /// AssigneeLocation.NotMoving.
        /// </summary>
        [Obfuscation(Exclude = true)]
        public enum TravelPolicy
        {
            Moving,
            NotMoving
        }

        private readonly Link<Assignment> AssignmentLink;
        private readonly StoryEnumSelectionNode<TravelPolicy> PolicyLink;

        public DoAssignmentSetTravelPolicyEffect()
            : base(null,null)
        {
            this.HelpInfo = "Sets the travel policy for the character assigned to this task. If the policy\r\n" +
                            "is changed and the assignment's location is not the home system of the character,\r\n" +
                            "they will immediately travel (either back home, or to the target location).\r\n" +
                            "\r\n" +
                            "Has no effect on assignments which don't involve travel. Has no effect if if the \r\n" +
                            "character cannot move (e.g. if they are a council member.";
            AddFixedChild(AssignmentLink = new Link<Assignment>(null));
            AddFixedChild(PolicyLink = new StoryEnumSelectionNode<TravelPolicy>(null,null));
        }


        public override void Do(EventUpdate update, Decision decision)
        {
            Assignment assignment = AssignmentLink.Get();
            if (assignment == null)
            {
                return;
            }
            var policy = PolicyLink.GetSelectedItem();
            // Travel only matters when all three of these hold: the assignment is location
            // sensitive, its target is away from the house's home system or its location varies,
            // and the assignee can move. In every other case the effect changes nothing.
            if (assignment.IsLocationSensitive && (assignment.GetTargetLocation() != assignment.House.HomeSystem || assignment.IsVariableLocation) && assignment.CanMove(assignment.Assignee))
            {
                // Switches only from the opposite state. If the assignee is already in the chosen
                // state, nothing is called.
                if ((policy == TravelPolicy.Moving) && (assignment.AssigneeLocation == AssigneeLocation.NotMoving))
                {
                    assignment.SetAssigneeLocation(AssigneeLocation.Moving);
                }
                if ((policy == TravelPolicy.NotMoving) && (assignment.AssigneeLocation == AssigneeLocation.Moving))
                {
                    assignment.SetAssigneeLocation(AssigneeLocation.NotMoving);
                }
            }
        }

        public override string GetDescriptionScript()
        {
            if (AssignmentLink.HasValue)
            {
                // Any selection other than Moving gets the stay-home wording.
                if (PolicyLink.GetSelectedItem() == TravelPolicy.Moving)
                {
                    return "Instruct the character assigned to '" + AssignmentLink.GetDescriptionScript() + "' to travel as necessary";
                }
                return "Instruct the character assigned to '" + AssignmentLink.GetDescriptionScript() + "' to stay home";
            }
            return null;
        }
    }
}
