/*
 * Story derivation from an assignment to the character it targets.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Context.Elements;
using Telmetra.StarDynasties.Engine.DomainComponentModel;


namespace Telmetra.StarDynasties.Engine.Simulation.TaskAssignment.Creator.Derivations
{
    internal class TargetCharacterOfAssignmentDerivation : Derivation<Character, Assignment>
    {
        protected override void Derive(Assignment ment)
        {
            var impl = ment as AssignmentOnCharacter;
            // Only AssignmentOnCharacter instances have a target character, so any other kind of
            // assignment, such as one on a house or system, derives nothing.
            if (impl != null)
            {
                AddDerived(impl.TargetCharacter);
            }
        }

        protected override string GetLogicalMultiplesScriptPrefix()
        {
            return "the target character of ";
        }
    }
}
