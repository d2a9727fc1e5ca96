/*
 * Works like the single-role skill bonus node but without a role. The config registered in OnLoad
 * under the node's TextKey uses the role-less EffectConfig constructor, and Get builds a
 * SkillBonusFlagEffect for a character from that key.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.Roles.Creator
{
	using Telmetra.StarDynasties.Engine.Creator;
	using Telmetra.StarDynasties.Engine.Creator.Story;
	using Telmetra.StarDynasties.Engine.Creator.Story.Context;
	using Telmetra.StarDynasties.Engine.Creator.Story.Effects;
	using Telmetra.StarDynasties.Engine.DomainComponentModel;
	using Telmetra.StarDynasties.Engine.Simulation.Flags;
	using Telmetra.StarDynasties.Engine.Simulation.Flags.Creator;

	// Provides a flag affect to a character that represents a bonus to all skills
	internal class SkillBonusToAllFlagEffectNode : FlagEffectNode<Character> 
	{
		private StoryNumberNode Amount;
		private StoryBoolNode IsPercentage;
		private StoryStringNode ReasonDescriptionScript;

		public SkillBonusToAllFlagEffectNode()
		{
			this.Serialization.TextKeyName = "SkillBonusToAllFlagEffect";
			// Defaults to 5 within -100 to 100; whether that means percent or points depends on
			// IsPercentage, which is ticked by default.
			AddFixedChild(Amount = new StoryNumberNode("Amount", 5f, -100f, 100f));
			AddFixedChild(IsPercentage = new StoryBoolNode("IsPercentage", "If set, the bonus is a percentage.  Otherwise, it is a simple addition", true));
			AddFixedChild(ReasonDescriptionScript = new StoryStringNode(global::Telmetra.StarDynasties.Engine.Creator.Editor.StringPropertySize.Small, false, null, "Reason", "Shown when mousing over a character's skills.  Have access to {Character}\r\nfor context", null));
			ReasonDescriptionScript.Serialization.Mode = SerializationMode.TextAttribute;
		}

		protected override void OnLoad(global::Telmetra.StarDynasties.Engine.Creator.CreatorPack creatorPack)
		{
			base.OnLoad(creatorPack);
			// Same SkillBonusFlagEffect type as the role-specific node; only the config
			// constructor chosen differs.
			creatorPack.SetConfig(this.TextKey, new SkillBonusFlagEffect.EffectConfig(Amount.GetValue(), IsPercentage.IsChecked, ReasonDescriptionScript.GetValue()));
		}

		public override IFlagEffect Get(Character character)
		{
			// A null character yields no effect.
			return (character == null) ? null : SkillBonusFlagEffect.Get(Game, character, TextKey);
		}
	}
}
