/*
 * Character property giving raw skill in an editor-selected role, declared over 0 to
 * CharacterRoles.MaxSkillLevel.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.Roles.Creator.Properties
{
	using Telmetra.StarDynasties.Engine.Creator.Story;
	using Telmetra.StarDynasties.Engine.Creator.Story.Property;
	using Telmetra.StarDynasties.Engine.Roles;

	// Returns a character's skill level in a role
	internal class SkillLevelInRoleProperty : NumericProperty<Character> 
	{
		private StoryEnumSelectionNode<HouseRole> RoleSelector;

		public SkillLevelInRoleProperty()
		: base(0f, CharacterRoles.MaxSkillLevel)
		{
			this.AddFixedChild(RoleSelector = new StoryEnumSelectionNode<HouseRole>());
		}

		public override float GetValue(Character character)
		{
			if (character != null)
			{
				CharacterRoles roles = character.Get<CharacterRoles>();
				if (roles != null)
				{
					return roles.GetSkillLevel(RoleSelector.GetSelectedItem());
				}
			}
			// A null character or one without role data returns 0, the same as zero skill, so
			// comparisons against this value treat them as unskilled.
			return 0f;
		}

		public override string GetDescriptionScript()
		{
			return "skill in " + RoleSelector.GetSelectedItem().ToString();
		}
	}
}
