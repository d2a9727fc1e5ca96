/*
 * Editor node for a character flag effect that grants a skill bonus in one role. OnLoad stores a
 * config with the role, amount, percentage flag and reason script in the creator pack under the
 * node's TextKey. Get builds the effect for a character from that same key, so loading must come
 * first.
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

	// Provides a flag affect to a character that represents a skill bonus in a specific role
	internal class SkillBonusFlagEffectNode : FlagEffectNode<Character> 
	{
		private StoryEnumSelectionNode<HouseRole> RoleSelector;
		private StoryNumberNode Amount;
		private StoryBoolNode IsPercentage;
		private StoryStringNode ReasonDescriptionScript;

		public SkillBonusFlagEffectNode()
		{
			this.Serialization.TextKeyName = "SkillBonusFlagEffect";
			AddFixedChild(RoleSelector = new StoryEnumSelectionNode<HouseRole>());
			// Defaults to 5 within -100 to 100; with IsPercentage ticked, as it is by default, 5
			// means 5 percent rather than 5 skill points.
			AddFixedChild(Amount = new StoryNumberNode("Amount", 5f, -100f, 100f));
			AddFixedChild(IsPercentage = new StoryBoolNode("IsPercentage", "If set, the bonus is a percentage.  Otherwise, it is a simple addition", true));
			AddFixedChild(ReasonDescriptionScript = new StoryStringNode(global::Telmetra.StarDynasties.Engine.Creator.Editor.StringPropertySize.Small, false, null, "Reason", "Shown when mousing over a character's skills.  Have access to {Character}\r\nfor context", null));
			ReasonDescriptionScript.Serialization.Mode = SerializationMode.TextAttribute;
		}

		protected override void OnLoad(global::Telmetra.StarDynasties.Engine.Creator.CreatorPack creatorPack)
		{
			base.OnLoad(creatorPack);
			creatorPack.SetConfig(this.TextKey, new SkillBonusFlagEffect.EffectConfig(RoleSelector.GetSelectedItem(), Amount.GetValue(), IsPercentage.IsChecked, ReasonDescriptionScript.GetValue()));
		}

		public override IFlagEffect Get(Character character)
		{
			// A null character gets no effect.
			return (character == null) ? null : SkillBonusFlagEffect.Get(Game, character, TextKey);
		}
	}
}
