/*
 * Lets a house be assigned personal protection for the character supplied by the base filter's
 * target link, returning a pooled ProtectAssignment or null when the target is unsuitable.
 */
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment;
using Telmetra.StarDynasties.Engine.Simulation.TaskAssignment.Creator.Filters;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.SecuritySys.Assignments
{
	internal class CanDoProtectAssignmentFilter : CanDoAssignmentFilter<ProtectAssignmentFactory, Character>
	{
		protected override Assignment GetValidAssignment(House house, Character targetCharacter)
		{
			// The target must exist, belong to the very house being checked and be enabled; a
			// character from another house yields null.
			if (targetCharacter != null && targetCharacter.House == house && targetCharacter.IsEnabled)
				return ProtectAssignment.Get(Game, Factory, house, targetCharacter);
			return null;
		}

		public override string GetDescriptionScript()
		{
			return "assignable to: Provide personal protection for " + TargetLink.GetDescriptionScript();
		}
	}
}
