/*
 * Maps an assignment to the star system returned by its GetTargetLocation, adding that single
 * result, and supplies "the location of " as its script-text prefix.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Context.Elements;
using Telmetra.StarDynasties.Engine.Diagnostics;

namespace Telmetra.StarDynasties.Engine.Simulation.TaskAssignment.Creator.Derivations
{
    class LocationOfAssignmentDerivation : Derivation<StarSystem, Assignment>
    {
        protected override void Derive(Assignment ment)
        {
            AddDerived(ment.GetTargetLocation());
        }

        protected override string GetLogicalMultiplesScriptPrefix()
        {
            return "the location of ";
        }
    }
}
