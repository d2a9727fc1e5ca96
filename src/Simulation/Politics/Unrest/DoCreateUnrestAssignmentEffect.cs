/*
 * Script effect that assigns a character to create unrest on a given star system, producing the
 * assignment only for a valid target.
 */
using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment;
using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment.Creator.Effects;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Unrest
{
    class DoCreateUnrestAssignmentEffect : DoAssignmentEffect<CreateUnrestAssignmentFactory, StarSystem>
    {
        protected override Assignment GetValidAssignment(House house, StarSystem targetSystem)
        {
            // Returns null, meaning no assignment, when the target is missing or unpopulated, or
            // when the house head is unaware of the system's ruler.
            if (targetSystem == null || !targetSystem.IsPopulated() || !house.GetCurrentHead().IsAwareOf(targetSystem.GetCurrentRuler()))
                return (Assignment) null;
            return CreateUnrestAssignment.Get(this.Game, this.Factory, house, targetSystem);
        }

        protected override string GetDescriptionScriptValidated()
        {
            return AssigneeLink.GetDescriptionScript() + " is assigned to: Create Unrest at " + TargetLink.GetDescriptionScript();
        }
    }
}
