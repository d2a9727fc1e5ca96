/*
 * Story derivation from an assignment to its assignee character, adding Assignee as the single
 * derived result under the prefix 'the assignee of '.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Context.Elements;

namespace Telmetra.StarDynasties.Engine.Simulation.TaskAssignment.Creator.Derivations
{
    internal class AssignedToTaskDerivation : Derivation<Character, Assignment>
    {
        protected override void Derive(Assignment ment)
        {
            AddDerived(ment.Assignee);
        }

        protected override string GetLogicalMultiplesScriptPrefix()
        {
            return "the assignee of ";
        }

    }
}
