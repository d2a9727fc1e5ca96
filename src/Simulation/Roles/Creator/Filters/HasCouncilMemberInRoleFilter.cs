/*
 * Tests houses for a filled council seat. The role comes from a selector set in the editor, the
 * roles domain is cached when the game reference changes, and PassesFilter asks that domain for
 * the member seated in that role.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.Roles.Creator.Filters
{
	using Telmetra.StarDynasties.Engine.Creator.Story.Filter;
	using Telmetra.StarDynasties.Engine.DomainComponentModel;
	using Telmetra.StarDynasties.Engine.Roles;

	// Accepts a house that has a council member in a specific role
	internal class HasCouncilMemberInRoleFilter : ComplexFilter<House> 
	{
		private readonly global::Telmetra.StarDynasties.Engine.Creator.Story.StoryEnumSelectionNode<HouseRole> RoleSelector;
		private RolesDom RolesDom;

		public HasCouncilMemberInRoleFilter()
		{
			AddFixedChild(this.RoleSelector = new global::Telmetra.StarDynasties.Engine.Creator.Story.StoryEnumSelectionNode<HouseRole>());
		}

		protected override void OnRefsUpdated()
		{
			this.RolesDom = (this.Game == null) ? null : this.Game.Domains.Get<RolesDom>();
		}

		public override bool PassesFilter(House house)
		{
			// Any non-null member counts as filled; who holds the seat is not checked.
			return this.RolesDom.GetCouncilMember(house, this.RoleSelector.GetSelectedItem()) != null;
		}

		public override string GetDescriptionScript()
		{
			return "the " + this.RoleSelector.GetSelectedItem().ToString() + " council seat filled";
		}
	}
}
