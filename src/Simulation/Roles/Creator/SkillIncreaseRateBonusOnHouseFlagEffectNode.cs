/*
 * House counterpart of the character node: a percentage skill-increase-rate bonus for one selected
 * role. GetConfig names its config with the node's TextKey, and Get looks the effect up by that
 * same key.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.Roles.Creator
{
	using Telmetra.StarDynasties.Engine.Creator;
	using Telmetra.StarDynasties.Engine.Creator.Story;
	using Telmetra.StarDynasties.Engine.Simulation.Flags;
	using Telmetra.StarDynasties.Engine.Simulation.Flags.Creator;

	// Provides a flag affect to a house that represents a bonus to the increase rate of a role's skill
	internal class SkillIncreaseRateBonusOnHouseFlagEffectNode : SimpleFlagEffectWithAmountNode<House, SkillIncreaseRateBonusFlagEffect<House>, SkillIncreaseRateBonusFlagEffect<House>.EffectConfig> 
	{
		private StoryEnumSelectionNode<HouseRole> RoleSelector;

		public SkillIncreaseRateBonusOnHouseFlagEffectNode()
		: base(ModifierType.PercentageModifier)
		{
			AddFixedChild(RoleSelector = new StoryEnumSelectionNode<HouseRole>());
		}

		protected override SkillIncreaseRateBonusFlagEffect<House>.EffectConfig GetConfig(string reasonDescriptionScript, float amount)
		{
			// The role comes from this node's selector, while reason and amount arrive as
			// parameters.
			return new SkillIncreaseRateBonusFlagEffect<House>.EffectConfig(TextKey, reasonDescriptionScript, RoleSelector.GetSelectedItem(), amount);
		}

		public override IFlagEffect Get(House house)
		{
			return SkillIncreaseRateBonusFlagEffect<House>.Get(Game, TextKey, house);
		}
	}
}
