/*
 * Story derivation from an assignment to the star system it targets.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Context.Elements;
using Telmetra.StarDynasties.Engine.DomainComponentModel;

namespace Telmetra.StarDynasties.Engine.Simulation.TaskAssignment.Creator.Derivations
{
    internal class TargetSystemOfAssignmentDerivation : Derivation<StarSystem, Assignment>
    {
        protected override void Derive(Assignment ment)
        {
            var impl = ment as AssignmentOnSystem;
            // Only AssignmentOnSystem instances have a target system, so any other kind of
            // assignment, such as one on a character or house, derives nothing.
            if (impl != null)
            {
                AddDerived(impl.TargetSystem);
            }
        }

        protected override string GetLogicalMultiplesScriptPrefix()
        {
            return "the target system of ";
        }
    }
}
