/*
 * Builds an improve-relations assignment from a house toward a target character, and supplies the
 * description text for this effect.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.Diplomacy
{
	using Core;
	using TaskAssignment;
	using TaskAssignment.Creator.Effects;

	internal class DoImproveRelationsAssignmentEffect : DoAssignmentEffect<ImproveRelationsAssignmentFactory, Character>
	{
		protected override Assignment GetValidAssignment(House house, Character targetCharacter)
		{
			// Null comes back when the target is missing, is the house's current head, is unknown
			// to that head, or is disabled.
			if (targetCharacter != null
			    && targetCharacter != HouseExtensions.GetCurrentHead(house)
			    && HouseExtensions.GetCurrentHead(house).IsAwareOf(targetCharacter)
				&& targetCharacter.IsEnabled)
			{
				return ImproveRelationsAssignment.Get(this.Game, Factory, house, targetCharacter);
			}

			return null;
		}

		protected override string GetDescriptionScriptValidated()
		{
			return AssigneeLink.GetDescriptionScript() + " is assigned to: Improve Relations with " + this.TargetLink.GetDescriptionScript();
		}
	}
}
