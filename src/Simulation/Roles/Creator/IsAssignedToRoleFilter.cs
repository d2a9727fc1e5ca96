/*
 * Passes characters whose current role equals the selected nullable role, so choosing no role
 * matches characters the roles domain reports as having none.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.Roles.Creator
{
	using Telmetra.StarDynasties.Engine.Creator;
	using Telmetra.StarDynasties.Engine.Creator.Story.Filter;
	using Telmetra.StarDynasties.Engine.Creator.Story;

	// Accepts a character assigned to the selected role, or an unassigned character if no role is selected
	[UseReadableName("Is Assigned To Council Role")]
	internal class IsAssignedToRoleFilter : ComplexFilter<Character> 
	{
		private StoryNullableEnumSelectionNode<HouseRole> RoleSelector;
		private RolesDom RolesDom;

		public IsAssignedToRoleFilter()
		{
			AddFixedChild(this.RoleSelector = new StoryNullableEnumSelectionNode<HouseRole>());
		}

		protected override void OnRefsUpdated()
		{
			if (this.Game == null)
			{
				this.RolesDom = null;
				return;
			}
			this.RolesDom = this.Game.Domains.Get<RolesDom>();
		}

		public override bool PassesFilter(Character character)
		{
			// Nullable comparison: a null selection equals a null role, while a set selection
			// never matches a null role.
			return this.RolesDom.GetRole(character) == this.RoleSelector.GetSelectedItem();
		}

		public override string GetDescriptionScript()
		{
			HouseRole? selectedItem = this.RoleSelector.GetSelectedItem();
			if (selectedItem == null)
				return "unassigned";
			// Concatenation prints the enum name of the non-null selection.
			return "assigned to " + selectedItem;
		}
	}
}
