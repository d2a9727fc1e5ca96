/*
 * Story derivation from a house to its currently active assignments, read from the house's
 * HouseAssignment component.
 */
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Creator.Story.Context.Elements;
using Telmetra.StarDynasties.Engine.DomainComponentModel;

namespace Telmetra.StarDynasties.Engine.Simulation.TaskAssignment.Creator.Derivations
{
    internal class ActiveAssignmentsOfDerivation : Derivation<Assignment, House>
    {
        public ActiveAssignmentsOfDerivation()
        {
            this.HelpInfo = "Returns the assignments that the given house has currently active";
        }

        protected override void Derive(House house)
        {
            var assignments = house.Get<HouseAssignment>();
            // A house without the HouseAssignment component derives nothing rather than failing.
            if (assignments == null)
            {
                return;
            }

            // Adds the whole ActiveAssignmentList at once as the derived results.
            AddDerived(assignments.ActiveAssignmentList);
        }

        protected override string GetLogicalMultiplesScriptPrefix()
        {
            return "the active assignments of ";
        }
    }
}
