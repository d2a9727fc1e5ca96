/*
 * Builds the system attack effect's config from a reason script, amount and range, and creates
 * that effect for a star system as a percentage modifier. GetConfig gives the config TextKey as
 * its name, and Get resolves the effect by the same TextKey, so the effect created in Get finds
 * the config built here.
 */
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Simulation.Flags.Creator;
using Telmetra.StarDynasties.Engine.Simulation.Installations.Creator;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.UI;

namespace Telmetra.StarDynasties.Engine.Simulation.Military.Creator {
	internal class AttackOnSystemRangedFlagEffectNode : SimpleRangedFlagEffectWithAmountNode<AttackOnSystemRangedFlagEffect,
			AttackOnSystemRangedFlagEffect.EffectConfig> {
		public AttackOnSystemRangedFlagEffectNode() : base(ModifierType.PercentageModifier) { }

		protected override AttackOnSystemRangedFlagEffect.EffectConfig GetConfig(string reasonDescriptionScript, float amount, int range)
		{
			return new AttackOnSystemRangedFlagEffect.EffectConfig(TextKey, reasonDescriptionScript, amount, range);
		}

		public override IFlagEffect Get(StarSystem starSystem) {
			return AttackOnSystemRangedFlagEffect.Get(Game, TextKey, starSystem);
		}
	}
}
