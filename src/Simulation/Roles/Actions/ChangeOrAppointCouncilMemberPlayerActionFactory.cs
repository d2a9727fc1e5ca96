/*
 * Offers the player council actions, one per role: Administration, Military, Diplomacy, Security
 * and Technology. The parameterless overload always yields all five, and the house overload yields
 * them only for the player house. The character overload yields a single action for the role held
 * by a living council member of the player house.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.Roles.Actions
{
	using System.Collections.Generic;
	using Telmetra.StarDynasties.Engine.Actions;

	internal class ChangeOrAppointCouncilMemberPlayerActionFactory : PlayerActionFactory
	{
		private RolesDom RolesDom;

		public ChangeOrAppointCouncilMemberPlayerActionFactory(Game game)
			: base(game)
		{
			this.RolesDom = Game.Domains.Get<RolesDom>();
		}

		public override IEnumerable<ICharacterAction> GetActions()
		{
			// Any other HouseRole value gets no action here, because this list is fixed.
			yield return new ChangeOrAppointCouncilMemberPlayerAction(Game, HouseRole.Administration);
			yield return new ChangeOrAppointCouncilMemberPlayerAction(Game, HouseRole.Military);
			yield return new ChangeOrAppointCouncilMemberPlayerAction(Game, HouseRole.Diplomacy);
			yield return new ChangeOrAppointCouncilMemberPlayerAction(Game, HouseRole.Security);
			yield return new ChangeOrAppointCouncilMemberPlayerAction(Game, HouseRole.Technology);
		}

		public override IEnumerable<ICharacterAction> GetActions(House house)
		{
			if (HouseExtensions.IsPlayerHouse(house))
			{
				yield return new ChangeOrAppointCouncilMemberPlayerAction(Game, HouseRole.Administration);
				yield return new ChangeOrAppointCouncilMemberPlayerAction(Game, HouseRole.Military);
				yield return new ChangeOrAppointCouncilMemberPlayerAction(Game, HouseRole.Diplomacy);
				yield return new ChangeOrAppointCouncilMemberPlayerAction(Game, HouseRole.Security);
				yield return new ChangeOrAppointCouncilMemberPlayerAction(Game, HouseRole.Technology);
			}
		}

		public override IEnumerable<ICharacterAction> GetActions(Character character)
		{
			if (character.IsAlive()
				&& character.House != null
				&& HouseExtensions.IsPlayerHouse(character.House)
				&& this.RolesDom.IsCouncilMember(character))
			{
				// Value is read only after IsCouncilMember has passed, so GetRole is expected to
				// hold a role here, and the action targets that member's own seat.
				yield return new ChangeOrAppointCouncilMemberPlayerAction(Game, this.RolesDom.GetRole(character).Value);
			}
		}
	}
}
