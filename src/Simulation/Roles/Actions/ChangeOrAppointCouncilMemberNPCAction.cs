/*
 * Lets a non-player actor place a target character on the council in a given role, at the small
 * action-point cost and gated by the council-management tutorial lock.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.Roles.Actions
{
	using System.Collections.Generic;
	using Core;
	using Telmetra.StarDynasties.Engine.Actions;
	using RevisedTutorial;
	using Text;

	internal class ChangeOrAppointCouncilMemberNPCAction : CharacterActionOnTargetCharacter
	{
		private readonly RolesDom RolesDom;
		private readonly HouseRole Role;

		public ChangeOrAppointCouncilMemberNPCAction(Game game, Character actor, Character targetCharacter, HouseRole role)
			: base(game, actor, targetCharacter)
		{
			this.Role = role;
			this.RolesDom = Game.Domains.Get<RolesDom>();
			TutorialLock = TutorialLock.CouncilManagement;
		}

		public override string Name
		{
			get { return "Roles.ChangeOrAppointCouncilMemberAction.NPC"; }
		}

		public override Cost Cost
		{
			get { return Cost.AP_Small; }
		}

		/// <summary>
		/// Two of these actions are equal only when the base comparison holds and their roles
		/// match. GetHashCode folds the role in the same way, so actions that differ only by role
		/// stay distinct in sets and dictionaries.
		/// </summary>
		public override bool Equals(object obj)
		{
			return base.Equals(obj) && ((ChangeOrAppointCouncilMemberNPCAction)obj).Role == Role;
		}

		public override int GetHashCode()
		{
			return base.GetHashCode() * 23 + Role.GetHashCode();
		}

		public override bool IsSubsetOf(ICharacterAction otherAction)
		{
			return this.Equals(otherAction);
		}

		public override void Do()
		{
			this.RolesDom.CouncilMemberManagement.SetCouncilMember(TargetCharacter, Role);
		}

		protected override Dictionary<string, object> GetTextParameterDictionary()
		{
			var d = base.GetTextParameterDictionary();
			d["Role"] = Role;
			return d;
		}
	}
}
