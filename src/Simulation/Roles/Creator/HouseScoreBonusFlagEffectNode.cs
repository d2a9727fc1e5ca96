/*
 * Editor node for a house flag effect that adds a score bonus to one role area. OnLoad registers a
 * config built from the node's role, amount and reason in the creator pack under the node's
 * TextKey. Get later builds the effect for a house from that same key, so the config must be
 * loaded before effects are requested.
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

	// Provides a flag affect to a house that represents a score bonus to a specific role area
	internal class HouseScoreBonusFlagEffectNode : FlagEffectNode<House> 
	{
		private StoryEnumSelectionNode<HouseRole> RoleSelector;
		private StoryNumberNode Amount;
		private StoryStringNode ReasonDescriptionScript;

		public HouseScoreBonusFlagEffectNode()
		{
			this.Serialization.TextKeyName = "HouseScoreBonusFlagEffect";
			AddFixedChild(RoleSelector = new StoryEnumSelectionNode<HouseRole>());
			// Defaults to 5 and is limited to between -100 and 100, so a negative value acts as a
			// penalty.
			AddFixedChild(Amount = new StoryNumberNode("Amount", 5f, -100f, 100f));
			AddFixedChild(ReasonDescriptionScript = new StoryStringNode(global::Telmetra.StarDynasties.Engine.Creator.Editor.StringPropertySize.Small, false, null, "Reason", "Shown when mousing over a house's area scores.  Have access to {House}\r\nfor context", null));
			ReasonDescriptionScript.Serialization.Mode = SerializationMode.TextAttribute;
		}

		protected override void OnLoad(global::Telmetra.StarDynasties.Engine.Creator.CreatorPack creatorPack)
		{
			base.OnLoad(creatorPack);
			creatorPack.SetConfig(this.TextKey, new HouseScoreBonusFlagEffect.EffectConfig(RoleSelector.GetSelectedItem(), Amount.GetValue(), ReasonDescriptionScript.GetValue()));
		}

		public override IFlagEffect Get(House house)
		{
			// A null house gives no effect rather than one bound to nothing.
			return (house == null) ? null : HouseScoreBonusFlagEffect.Get(Game, house, TextKey);
		}
	}
}
