/*
 * Player-side council action for one role. Its name switches between change and appoint depending
 * on whether the seat is filled, and running it passes the role to ChoosePlayerCouncilMember. When
 * an incumbent exists, the moral acts of firing them are attached, so replacing a member is judged
 * like removing one.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.Roles.Actions
{
	using System.Collections.Generic;
	using System.Linq;
	using Core;
	using DomainComponentModel;
	using Morality;
	using Telmetra.StarDynasties.Engine.Actions;
	using Simulation.Morality;

	internal class ChangeOrAppointCouncilMemberPlayerAction : CharacterAction
	{
		public static Cost FixedCost = Cost.AP_Small;
		private readonly RolesDom RolesDom;
		private readonly HouseRole Role;

		public ChangeOrAppointCouncilMemberPlayerAction(Game game, HouseRole role)
			: base(game, game.PlayerCharacter)
		{
			this.Role = role;
			this.RolesDom = Game.Domains.Get<RolesDom>();
			TutorialLock = RevisedTutorial.TutorialLock.CouncilManagement;
		}

		public override string Name
		{
			get { return this.RolesDom.GetCouncilMember(Game.PlayerHouse, Role) != null ? "Roles.ChangeCouncilMemberAction" : "Roles.AppointCouncilMemberAction"; }
		}

		public override Cost Cost
		{
			get { return FixedCost; }
		}

		public override string HelpTopic
		{
			get { return "councilmember"; }
		}

		public override string GetCategory(Entity context)
		{
			if (context is Character)
			{
				return "Subject";
			}

			return base.GetCategory(context);
		}

		public override void Do()
		{
			// The small action-point cost is refunded to the actor before the choice is handed to
			// ChoosePlayerCouncilMember.
			Cost.AP_Small.Refund(Actor);
			RolesDom.CouncilMemberManagement.ChoosePlayerCouncilMember(Role, true);
		}

		public override IEnumerable<MoralAct> GetMoralActs()
		{
			var member = this.RolesDom.GetCouncilMember(Actor.House, Role);
			if (member != null)
			{
				return Game.Domains.Get<RolesDom>().FiredFromCouncilCrime.GetMoralActs(Actor, member);
			}

			// A vacant seat produces no moral acts, since nobody is dismissed.
			return Enumerable.Empty<MoralAct>();
		}

		protected override Dictionary<string, object> GetTextParameterDictionary()
		{
			var d = base.GetTextParameterDictionary();
			d["Role"] = Role;
			// This is null when the seat is empty, which matches the appoint name.
			d["CurrentCouncilMember"] = this.RolesDom.GetCouncilMember(Game.PlayerHouse, Role);
			return d;
		}

		public override string[] GetHierarchy()
		{
			return new[] { "House Management", "Council" };
		}
	}
}
