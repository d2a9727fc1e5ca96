/*
 * Specialises the generic assignment effect for the task of acquiring an owning claim on a star
 * system. The base class supplies Game, Factory, AssigneeLink and TargetLink.
 */
using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment;
using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment.Creator.Effects;

namespace Telmetra.StarDynasties.Engine.Simulation.Claims.Creator.Effects
{
    internal class DoCreateOwningClaimAssignmentEffect : DoAssignmentEffect<CreateOwningClaimAssignmentFactory, StarSystem>
    {
        protected override Assignment GetValidAssignment(House house, StarSystem target)
        {
            // Builds the concrete assignment for this house and system via
            // CreateOwningClaimAssignment.Get.
            return CreateOwningClaimAssignment.Get(this.Game, this.Factory, house, target);
        }

        protected override string GetDescriptionScriptValidated()
        {
            // The assignee is concatenated as an object, while the target uses its link's
            // description script.
            return this.AssigneeLink.Get() + " is assigned to: Acquire owning claim on " + this.TargetLink.GetDescriptionScript();
        }
    }
}
