/*
 * Two character filters compare skill in an editor-selected role with a fixed threshold. One
 * passes at 65 or more, the other at 25 or less, and characters lacking a roles component fail
 * both. A skill between the two thresholds passes neither.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.Roles.Creator.Filters
{
	using Telmetra.StarDynasties.Engine.Creator.Story.Filter;
	using Telmetra.StarDynasties.Engine.Roles;

	// Accepts a character whose skill is a certain level within a specific role
	internal class IsSkillGoodInRoleFilter : ComplexFilter<Character> 
	{
		/// <summary>
		/// Inclusive: a skill of exactly 65 passes.
		/// </summary>
		public const float GoodSkillWhenAbove = 65f;

		private global::Telmetra.StarDynasties.Engine.Creator.Story.StoryEnumSelectionNode<HouseRole> RoleSelector;

		public IsSkillGoodInRoleFilter()
		{
			AddFixedChild(this.RoleSelector = new global::Telmetra.StarDynasties.Engine.Creator.Story.StoryEnumSelectionNode<HouseRole>());
		}

		public override bool PassesFilter(Character character)
		{
			CharacterRoles characterRoles = character.Get<CharacterRoles>();
			// The null check short-circuits, so a character without role data never reaches
			// GetSkillLevel.
			return (characterRoles != null && characterRoles.GetSkillLevel(RoleSelector.GetSelectedItem()) >= GoodSkillWhenAbove);
		}

		public override string GetDescriptionScript()
		{
			return "skilled in " + RoleSelector.GetSelectedItem().ToString();
		}
	}

	// Accepts a character whose skill is a certain level within a specific role
	internal class IsSkillPoorInRoleFilter : ComplexFilter<Character> 
	{
		public const float PoorSkillWhenBelow = 25f;

		private global::Telmetra.StarDynasties.Engine.Creator.Story.StoryEnumSelectionNode<HouseRole> RoleSelector;

		public IsSkillPoorInRoleFilter()
		{
			AddFixedChild(this.RoleSelector = new global::Telmetra.StarDynasties.Engine.Creator.Story.StoryEnumSelectionNode<HouseRole>());
		}

		public override bool PassesFilter(Character character)
		{
			CharacterRoles characterRoles = character.Get<CharacterRoles>();
			// Inclusive as well: exactly 25 passes, 25.5 does not.
			return (characterRoles != null && characterRoles.GetSkillLevel(RoleSelector.GetSelectedItem()) <= PoorSkillWhenBelow);
		}

		public override string GetDescriptionScript()
		{
			return "not skilled in " + RoleSelector.GetSelectedItem().ToString();
		}
	}
}
