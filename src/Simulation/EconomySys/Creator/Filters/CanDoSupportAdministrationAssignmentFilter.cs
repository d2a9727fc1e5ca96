/*
 * Story filter that passes for a house eligible for the targetless Monitor Vassals assignment,
 * meaning a house that is leading.
 */
using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment.Creator.Filters;

namespace Telmetra.StarDynasties.Engine.Simulation.EconomySys.Creator.Filters
{
    #region Ordered by alphabetical order of the class name
    internal class CanDoSupportAdministrationAssignmentFilter : CanDoAssignmentFilter<SupportAdministrationAssignmentFactory>
    {
        protected override Telmetra.StarDynasties.Engine.Simulation.TaskAssignment.Assignment GetValidAssignment(House house)
        {
            // Same test as DoSupportAdministrationAssignmentEffect; a house that is not leading
            // fails the filter.
            if (house.IsLeading())
            {
                return SupportAdministrationAssignment.Get(Game, Factory, house);
            }
            return null;
        }

        public override string GetDescriptionScript()
        {
            return "assignable to: Monitor Vassals";
        }
    }

    #endregion // Alphabetical order
}
