/*
 * Gives a linked fleet a strength modifier from a story event. On load, it stores the bonus and
 * description as a config under this node's TextKey. When run, it attaches a
 * CreatorFleetStrengthModifier that looks that config up by the same key.
 */
using System;
using Telmetra.StarDynasties.Engine.Creator;
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Creator.Story.Effects;

namespace Telmetra.StarDynasties.Engine.Simulation.Military.Creator {
	internal class AddFleetModifierEffect : StoryNodeEffect {
		private readonly Link<Fleet> Fleet;
		private readonly StoryNumberNode Bonus;
		private readonly StoryStringNode Description;

		public AddFleetModifierEffect() : base() {
			Serialization.TextKeyName = "FleetModifierEffect";
			AddFixedChild(Fleet = new Link<Fleet>("Fleet", false));
			// Bonus is entered in percent, limited to -100..100, with a default of 0.
			AddFixedChild(Bonus = new StoryNumberNode("Bonus", 0, -100, 100));
			AddFixedChild(Description = new StoryStringNode("Description", null));
			Description.Serialization.Mode = SerializationMode.TextAttribute;
		}

		protected override void OnLoad(CreatorPack creatorPack) {
			base.OnLoad(creatorPack);
			// Stored as a fraction, so a Bonus of 25 becomes 0.25, which the modifier later shows
			// as +25 Strength.
			creatorPack.SetConfig(TextKey, new CreatorFleetStrengthModifier.ModifierConfig(Bonus.GetValue() / 100f, Description.GetValue()));
		}

		public override void Do(EventUpdate update, Decision decision) {
			Fleet fleet = Fleet.Get();
			// With no linked fleet, the effect does nothing.
			if (fleet == null) {
				return;
			}
			fleet.AddModifier(new CreatorFleetStrengthModifier(TextKey));
		}

		public override string GetDescriptionScript() {
			var bonus = Bonus.GetValue();
			// Returns null when no fleet is linked. Otherwise it rounds to a whole percent and
			// prefixes zero or positive values with a plus sign, so 12.6 shows as +13% and -4.2 as
			// -4%.
			return Fleet.HasValue ? Fleet.Get().FleetLeadingEntity + "'s fleet at " + Fleet.Get().Location + " gets <av>"
				                         + (bonus >= 0 ? "+" : "") + (int) Math.Round(bonus) + "%</av>" : null;
		}
	}
}
