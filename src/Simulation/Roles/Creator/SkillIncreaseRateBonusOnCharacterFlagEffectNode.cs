/*
 * Editor node that attaches a skill-increase-rate bonus for an editor-selected role to a
 * character, as a percentage modifier. GetConfig names the config with the node's TextKey, and Get
 * builds the effect from that same key, so both refer to one config.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.Roles.Creator
{
	using Telmetra.StarDynasties.Engine.Creator;
	using Telmetra.StarDynasties.Engine.Creator.Story;
	using Telmetra.StarDynasties.Engine.Simulation.Flags;
	using Telmetra.StarDynasties.Engine.Simulation.Flags.Creator;

	// Provides a flag affect to a character that represents a bonus to the increase rate of a role's skill
	[UseReadableName("Skill Increase Rate Bonus on Character")]
	internal class SkillIncreaseRateBonusOnCharacterFlagEffectNode : SimpleFlagEffectWithAmountNode<Character, SkillIncreaseRateBonusFlagEffect<Character>, SkillIncreaseRateBonusFlagEffect<Character>.EffectConfig> 
	{
		private StoryEnumSelectionNode<HouseRole> RoleSelector;

		public SkillIncreaseRateBonusOnCharacterFlagEffectNode()
		: base(ModifierType.PercentageModifier)
		{
			AddFixedChild(RoleSelector = new StoryEnumSelectionNode<HouseRole>());
		}

		protected override SkillIncreaseRateBonusFlagEffect<Character>.EffectConfig GetConfig(string reasonDescriptionScript, float amount)
		{
			// Amount and reason arrive as parameters; only the role is added from this node.
			return new SkillIncreaseRateBonusFlagEffect<Character>.EffectConfig(TextKey, reasonDescriptionScript, RoleSelector.GetSelectedItem(), amount);
		}

		public override IFlagEffect Get(Character character)
		{
			return SkillIncreaseRateBonusFlagEffect<Character>.Get(Game, TextKey, character);
		}
	}
}
