/*
 * Story filter that accepts a house and target pair for the Assist tax collection assignment,
 * which requires the target house to be ruling.
 */
using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment.Creator.Filters;

namespace Telmetra.StarDynasties.Engine.Simulation.EconomySys.Creator.Filters
{
    #region Ordered by alphabetical order of the class name
    internal class CanDoImproveTaxAssignmentFilter : CanDoAssignmentFilter<ImproveTaxAssignmentFactory, House>
    {
        protected override Telmetra.StarDynasties.Engine.Simulation.TaskAssignment.Assignment GetValidAssignment(House house, House target)
        {
            // Same test as DoImproveTaxAssignmentEffect, keeping the filter and the effect in
            // agreement about valid targets.
            if (target.IsRuling())
            {
                return ImproveTaxAssignment.Get(Game, Factory, house, target);
            }
            return null;
        }

        public override string GetDescriptionScript()
        {
            return "assignable to: Assist " + TargetLink.GetDescriptionScript() + "'s tax collection";
        }
    }
    #endregion // Alphabetical order
}
