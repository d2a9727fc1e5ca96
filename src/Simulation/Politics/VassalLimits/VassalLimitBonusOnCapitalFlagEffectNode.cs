/*
 * A creator node for the capital vassal-limit bonus flag effect on star systems. Its config and
 * its effect instances are both named by the node's TextKey, so an effect from Get is tied to the
 * config that GetConfig built.
 */
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using Telmetra.StarDynasties.Engine.Simulation.Flags.Creator;
using Telmetra.StarDynasties.Engine.Memory;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.VassalLimits
{
	internal class VassalLimitBonusOnCapitalFlagEffectNode : SimpleFlagEffectWithAmountNode<StarSystem, VassalLimitBonusOnCapitalFlagEffect, VassalLimitBonusOnCapitalFlagEffect.EffectConfig>
	{
		public VassalLimitBonusOnCapitalFlagEffectNode() : base(0f, -10000f, 10000f, ModifierType.SimpleModifier)
		{
		}

		protected override VassalLimitBonusOnCapitalFlagEffect.EffectConfig GetConfig(string reasonDescriptionScript, float amount)
		{
			// Uses TextKey as the config name, the same name Get passes when creating the effect.
			return new VassalLimitBonusOnCapitalFlagEffect.EffectConfig(TextKey, reasonDescriptionScript, amount);
		}

		public override IFlagEffect Get(StarSystem starSystem)
		{
			// Returns a pooled instance initialized from the config registered under TextKey.
			return VassalLimitBonusOnCapitalFlagEffect.Get(Game, TextKey, starSystem);
		}
	}
}
