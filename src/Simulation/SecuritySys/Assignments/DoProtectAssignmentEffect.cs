/*
 * Effect counterpart of the protection filter: given a house and the target character from the
 * base effect's link, it yields a pooled ProtectAssignment or null.
 */
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Simulation.Roles;
using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment.Creator.Filters;
using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment.Creator.Effects;
using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.SecuritySys.Assignments
{
	internal class DoProtectAssignmentEffect : DoAssignmentEffect<ProtectAssignmentFactory, Character>
	{
		protected override Assignment GetValidAssignment(House house, Character targetCharacter)
		{
			// Same rule as the filter: the target must exist, belong to this house and be enabled.
			if (targetCharacter != null && targetCharacter.House == house && targetCharacter.IsEnabled)
				return ProtectAssignment.Get(Game, Factory, house, targetCharacter);
			return null;
		}

		protected override string GetDescriptionScriptValidated()
		{
			// Combines the assignee and target link descriptions around a fixed phrase.
			return AssigneeLink.GetDescriptionScript() + " is assigned to: Provide personal protection for " + TargetLink.GetDescriptionScript();
		}
	}
}
