/*
 * Story derivation from an assignment to the house it targets.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Context.Elements;
using Telmetra.StarDynasties.Engine.DomainComponentModel;


namespace Telmetra.StarDynasties.Engine.Simulation.TaskAssignment.Creator.Derivations
{
    internal class TargetHouseOfAssignmentDerivation : Derivation<House, Assignment>
    {
        protected override void Derive(Assignment ment)
        {
            var impl = ment as AssignmentOnHouse;
            // Only AssignmentOnHouse instances have a target house, so any other kind of
            // assignment, such as one on a character or system, derives nothing.
            if (impl != null)
            {
                AddDerived(impl.TargetHouse);
            }
        }

        protected override string GetLogicalMultiplesScriptPrefix()
        {
            return "the target house of ";
        }
    }
}
