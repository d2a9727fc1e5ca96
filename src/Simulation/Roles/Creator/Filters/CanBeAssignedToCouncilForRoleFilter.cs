/*
 * Filters characters by whether the roles domain's council management allows seating them for the
 * role chosen in the editor. The domain is looked up and cached when refs update, so filtering
 * needs a game attached first.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.Roles.Creator.Filters
{
	using Telmetra.StarDynasties.Engine.Creator.Story.Filter;
	using Telmetra.StarDynasties.Engine.Roles;

	// Accepts a character who can be assigned to the council for a specific role
	internal class CanBeAssignedToCouncilForRoleFilter : ComplexFilter<Character> 
	{
		private readonly global::Telmetra.StarDynasties.Engine.Creator.Story.StoryEnumSelectionNode<HouseRole> RoleSelector;
		private RolesDom RolesDom;

		public CanBeAssignedToCouncilForRoleFilter()
		{
			AddFixedChild(this.RoleSelector = new global::Telmetra.StarDynasties.Engine.Creator.Story.StoryEnumSelectionNode<HouseRole>());
		}

		protected override void OnRefsUpdated()
		{
			this.RolesDom = (this.Game == null) ? null : this.Game.Domains.Get<RolesDom>();
		}

		public override bool PassesFilter(Character character)
		{
			return this.RolesDom.CouncilMemberManagement.CanBeAssignedToCouncilForRole(character, this.RoleSelector.GetSelectedItem());
		}

		public override string GetDescriptionScript()
		{
			// Reads the selection on each call, so the wording follows later changes and uses the
			// selected role's enum name.
			return "assignable to the council as the Head of " + this.RoleSelector.GetSelectedItem().ToString();
		}
	}
}
