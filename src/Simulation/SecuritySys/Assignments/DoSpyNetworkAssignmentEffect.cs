/*
 * Effect counterpart of the spy network filter: given a house and the target system from the base
 * effect's link, it yields a pooled SpyNetworkAssignment or null.
 */
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Simulation.Roles;
using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment.Creator.Effects;
using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment.Creator.Filters;
using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.SecuritySys.Assignments
{
	internal class DoSpyNetworkAssignmentEffect : DoAssignmentEffect<SpyNetworkAssignmentFactory, StarSystem>
	{
		protected override Assignment GetValidAssignment(House house, StarSystem targetSystem)
		{
			// Same checks as the filter: no home system, a ruled system, and a current head who is
			// aware of the current ruler.
			if (targetSystem != null && targetSystem != house.HomeSystem && targetSystem.RulingHouse != null && house.GetCurrentHead().IsAwareOf(targetSystem.GetCurrentRuler()))
				return SpyNetworkAssignment.Get(Game, Factory, house, targetSystem);
			return null;
		}

		protected override string GetDescriptionScriptValidated()
		{
			// Combines the assignee and target link descriptions around a fixed phrase.
			return AssigneeLink.GetDescriptionScript() + " is assigned to: Set up Spy Network in " + TargetLink.GetDescriptionScript();
		}
	}
}
