/*
 * Story filter that accepts a star system for the rebuild colony assignment when the system is
 * colonized but has no population.
 */
using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment.Creator.Filters;

namespace Telmetra.StarDynasties.Engine.Simulation.EconomySys.Creator.Filters
{
    #region Ordered by alphabetical order of the class name
    internal class CanDoRebuildColonyAssignmentFilter : CanDoAssignmentFilter<RebuildColonyAssignmentFactory, StarSystem>
    {
        protected override Telmetra.StarDynasties.Engine.Simulation.TaskAssignment.Assignment GetValidAssignment(House house, StarSystem targetSystem)
        {
            // Same three tests as DoRebuildColonyAssignmentEffect; the null check comes first so
            // the property reads only run on a real system.
            if (targetSystem != null
                && targetSystem.IsColonized
                && !targetSystem.IsPopulated())
            {
                return RebuildColonyAssignment.Get(Game, Factory, house, targetSystem);
            }
            return null;
        }

        public override string GetDescriptionScript()
        {
            return "assignable to: Rebuild Colony at " + TargetLink.GetDescriptionScript();
        }
    }
    #endregion // Alphabetical order
}
