/*
 * Story effect that gives a house the Monitor Vassals assignment, which has no target and is built
 * only while the house is leading.
 */
using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment.Creator.Effects;

namespace Telmetra.StarDynasties.Engine.Simulation.EconomySys.Creator.Effects
{
    #region Ordered by alphabetical order of the class name
    internal class DoSupportAdministrationAssignmentEffect : DoAssignmentEffect<SupportAdministrationAssignmentFactory>
    {
        protected override Telmetra.StarDynasties.Engine.Simulation.TaskAssignment.Assignment GetValidAssignment(House house)
        {
            // Same test as CanDoSupportAdministrationAssignmentFilter; a house that is not leading
            // gets null and so no assignment.
            if (house.IsLeading())
            {
                return SupportAdministrationAssignment.Get(Game, Factory, house);
            }
            return null;
        }

        protected override string GetDescriptionScriptValidated()
        {
            return AssigneeLink.GetDescriptionScript() + " is assigned to: Monitor Vassals";
        }
    }

    #endregion // Alphabetical order
}
