using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment;
using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment.Creator.Filters;
#if !UNITY
using Telmetra.StarDynasties.Engine.Creator;
#endif

namespace Telmetra.StarDynasties.Engine.Simulation.Claims.Creator.Filters
{
    internal class CanDoCreateOwningClaimAssignmentFilter : CanDoAssignmentFilter<CreateOwningClaimAssignmentFactory, StarSystem>
    {
        protected override Assignment GetValidAssignment(House house, StarSystem target)
        {
            return CreateOwningClaimAssignment.Get(this.Game, this.Factory, house, target);
        }

        public override string GetDescriptionScript()
        {
            return "assignable to task: Acquire owning claim on " + this.TargetLink.GetDescriptionScript();
        }
    }
}
