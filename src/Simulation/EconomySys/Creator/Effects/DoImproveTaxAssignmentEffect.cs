/*
 * Story effect that gives a house the Assist tax collection assignment toward a target house. It
 * builds the assignment only when that target is ruling, and returns null otherwise.
 */
using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment.Creator.Effects;

namespace Telmetra.StarDynasties.Engine.Simulation.EconomySys.Creator.Effects
{
    #region Ordered by alphabetical order of the class name
    internal class DoImproveTaxAssignmentEffect : DoAssignmentEffect<ImproveTaxAssignmentFactory, House>
    {
        protected override Telmetra.StarDynasties.Engine.Simulation.TaskAssignment.Assignment GetValidAssignment(House house, House target)
        {
            // The test matches CanDoImproveTaxAssignmentFilter, so a house the filter accepts for
            // a target is one this effect can assign.
            if (target.IsRuling())
            {
                return ImproveTaxAssignment.Get(Game, Factory, house, target);
            }
            return null;
        }

        protected override string GetDescriptionScriptValidated()
        {
            return AssigneeLink.GetDescriptionScript() + " is assigned to: Assist " + TargetLink.GetDescriptionScript() + "'s tax collection";
        }
    }
    #endregion // Alphabetical order
}
