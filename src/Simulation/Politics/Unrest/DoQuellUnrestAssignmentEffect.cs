/*
 * Script effect assigning a character to quell unrest at the house's home system; unlike the
 * create-unrest effect it takes no target and applies no check before building the assignment.
 */
using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment;
using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment.Creator.Effects;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Unrest
{
    class DoQuellUnrestAssignmentEffect : DoAssignmentEffect<QuellUnrestAssignmentFactory>
    {
        protected override Assignment GetValidAssignment(House house)
        {
            return QuellUnrestAssignment.Get(this.Game, this.Factory, house);
        }

        protected override string GetDescriptionScriptValidated()
        {
            return AssigneeLink.GetDescriptionScript() + " is assigned to: Quell Unrest";
        }
    }
}
