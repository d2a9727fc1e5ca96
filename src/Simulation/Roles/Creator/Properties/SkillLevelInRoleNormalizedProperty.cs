/*
 * Character property giving skill in an editor-selected role divided by 99; a missing character or
 * missing role data yields 0.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.Roles.Creator.Properties
{
	using Telmetra.StarDynasties.Engine.Creator.Story;
	using Telmetra.StarDynasties.Engine.Creator.Story.Property;
	using Telmetra.StarDynasties.Engine.Roles;

	// Returns a character's skill level in a role, normalized to between 0 and 1
	internal class SkillLevelInRoleNormalizedProperty : NumericProperty<Character> 
	{
		private StoryEnumSelectionNode<HouseRole> RoleSelector;

		public SkillLevelInRoleNormalizedProperty()
		: base(0f, 1f)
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
					// Division by 99 maps a skill of 99 to 1.0 and 33 to about 0.33.
					return roles.GetSkillLevel(RoleSelector.GetSelectedItem()) / 99f;
				}
			}
			// A null character and a character lacking role data both return 0, which cannot be
			// told apart from zero skill.
			return 0f;
		}

		public override string GetDescriptionScript()
		{
			return "skill in " + RoleSelector.GetSelectedItem().ToString() + " (normalized)";
		}
	}
}
