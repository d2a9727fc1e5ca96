/*
 * A creator node for the house vassal-limit bonus flag effect. Its configs and effect instances
 * are both named by the node's TextKey, so the effect from Get is tied to the config from
 * GetConfig.
 */
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using Telmetra.StarDynasties.Engine.Simulation.Flags.Creator;
using Telmetra.StarDynasties.Engine.Memory;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.VassalLimits
{
	internal class VassalLimitBonusOnHouseFlagEffectNode : SimpleFlagEffectWithAmountNode<House, VassalLimitBonusOnHouseFlagEffect, VassalLimitBonusOnHouseFlagEffect.EffectConfig>
	{
		public VassalLimitBonusOnHouseFlagEffectNode() : base(0f, -10000f, 10000f, ModifierType.SimpleModifier)
		{
		}

		protected override VassalLimitBonusOnHouseFlagEffect.EffectConfig GetConfig(string reasonDescriptionScript, float amount)
		{
			// Uses TextKey as the config name, the same name Get passes when creating the effect.
			return new VassalLimitBonusOnHouseFlagEffect.EffectConfig(TextKey, reasonDescriptionScript, amount);
		}

		public override IFlagEffect Get(House house)
		{
			// Returns a pooled house effect initialized from the config registered under TextKey.
			return VassalLimitBonusOnHouseFlagEffect.Get(Game, TextKey, house);
		}
	}
}
