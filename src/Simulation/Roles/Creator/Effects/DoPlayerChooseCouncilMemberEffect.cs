/*
 * Lets a story event open the player's choice of council member. The role selector and
 * keep-current checkbox are fixed child nodes set in the editor, the roles domain is cached when
 * refs update, and Do hands both settings to the domain's council member management.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.Roles.Creator.Effects
{
	using Telmetra.StarDynasties.Engine.Creator.Story;
	using Telmetra.StarDynasties.Engine.Creator.Story.Effects;

	// Choose the player's council member for a role
	internal class DoPlayerChooseCouncilMemberEffect : StoryNodeEffect
	{
		private readonly StoryEnumSelectionNode<HouseRole> RoleSelector;
		private readonly StoryBoolNode CanKeepCurrent;

		private RolesDom RolesDom;

		public DoPlayerChooseCouncilMemberEffect()
		{
			AddFixedChild(RoleSelector = new StoryEnumSelectionNode<HouseRole>());
			// Defaults to false and is forwarded unchanged as the second argument of
			// ChoosePlayerCouncilMember.
			AddFixedChild(CanKeepCurrent = new StoryBoolNode("Can Keep Current", "If checked, allows the player to back out of the choice", false));
		}

		protected override void OnRefsUpdated()
		{
			this.RolesDom = (this.Game == null) ? null : this.Game.Domains.Get<RolesDom>();
		}

		public override void Do(EventUpdate update, Decision decision)
		{
			this.RolesDom.CouncilMemberManagement.ChoosePlayerCouncilMember(RoleSelector.GetSelectedItem(), CanKeepCurrent.IsChecked);
		}

		public override string GetDescriptionScript()
		{
			return "Choose a council member for " + RoleSelector.GetSelectedItem().ToString();
		}
	}
}
