/*
 * Lets a house be assigned to set up a spy network in the star system supplied by the base
 * filter's target link. It returns a pooled SpyNetworkAssignment or null when the system fails the
 * checks.
 */
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment;
using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment.Creator.Effects;
using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment.Creator.Filters;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.SecuritySys.Assignments
{
	internal class CanDoSpyNetworkAssignmentFilter : CanDoAssignmentFilter<SpyNetworkAssignmentFactory, StarSystem>
	{
		protected override Assignment GetValidAssignment(House house, StarSystem targetSystem)
		{
			// Rejects a missing system, the house's own home system and unruled systems, in that
			// order, before asking the ruler; then the house's current head must be aware of that
			// system's current ruler.
			if (targetSystem != null && targetSystem != house.HomeSystem && targetSystem.RulingHouse != null && house.GetCurrentHead().IsAwareOf(targetSystem.GetCurrentRuler()))
				return SpyNetworkAssignment.Get(Game, Factory, house, targetSystem);
			return null;
		}

		public override string GetDescriptionScript()
		{
			return "assignable to: Set up Spy Network in " + TargetLink.GetDescriptionScript();
		}
	}
}
