/*
 * Removes a target character from the council at the small action-point cost, gated by the
 * council-management tutorial lock. Validity, the moral acts of firing and the removal itself are
 * all delegated to RolesDom, which is looked up from the game's domains on each call.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.Roles.Actions
{
	using System.Collections.Generic;
	using Core;
	using DomainComponentModel;
	using Morality;
	using Telmetra.StarDynasties.Engine.Actions;
	using RevisedTutorial;
	using Text;
	using Simulation.Morality;

	internal class RemoveFromCouncilAction : CharacterActionOnTargetCharacter
	{
		public RemoveFromCouncilAction(Game game, Character actor, Character targetCharacter)
			: base(game, actor, targetCharacter)
		{
			TutorialLock = TutorialLock.CouncilManagement;
		}

		public override string Name
		{
			get { return "Roles.RemoveFromCouncilAction"; }
		}

		public override Cost Cost
		{
			get { return Cost.AP_Small; }
		}

		public override string HelpTopic
		{
			get { return "councilmember"; }
		}

		public override string[] GetHierarchy()
		{
			return new[] { "House Management", "Council" };
		}

		public override string GetCategory(Entity context)
		{
			if (context is Character)
			{
				return "Subject";
			}

			return base.GetCategory(context);
		}

		protected override Dictionary<string, object> GetTextParameterDictionary()
		{
			var d = base.GetTextParameterDictionary();
			d["Role"] = Game.Domains.Get<RolesDom>().GetRole(TargetCharacter);
			// GetRole(...).Value assumes the target currently holds a council role. These
			// parameters fill in the role name and its icon for the action's text.
			d["RoleIcon"] = RolesDom.GetIconAsTextElement(Game.Domains.Get<RolesDom>().GetRole(TargetCharacter).Value);
			return d;
		}

		public override VisibleValidity GetValidityExt(LazyText invalidReason)
		{
			// CanRemoveFromCouncil decides validity and may write its reason into invalidReason.
			return Game.Domains.Get<RolesDom>().CanRemoveFromCouncil(Actor, TargetCharacter, invalidReason);
		}

		public override IEnumerable<MoralAct> GetMoralActs()
		{
			// This is the same firing crime that the player appoint action uses when it replaces
			// an incumbent.
			return Game.Domains.Get<RolesDom>().FiredFromCouncilCrime.GetMoralActs(Actor, TargetCharacter);
		}

		public override void Do()
		{
			Game.Domains.Get<RolesDom>().CouncilMemberManagement.FireCouncilMember(TargetCharacter);
		}
	}
}
