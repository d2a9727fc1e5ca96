/*
 * Creator node that sets up the ranged fleet strength effect as a percentage modifier. GetConfig
 * builds an EffectConfig named by the node's TextKey, and Get obtains a pooled effect for a star
 * system using that same key, so the config and the effect are linked through TextKey.
 */
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using Telmetra.StarDynasties.Engine.Simulation.Flags.Creator;

namespace Telmetra.StarDynasties.Engine.Simulation.Military.Creator.HouseFleetStrengthFlagEffect
{
	class HouseFleetStrengthRangedFlagEffectNode : SimpleRangedFlagEffectWithAmountNode<HouseFleetStrengthRangedFlagEffect, HouseFleetStrengthRangedFlagEffect.EffectConfig>
	{
		public 				HouseFleetStrengthRangedFlagEffectNode()
			: base(ModifierType.PercentageModifier)
		{
		}

		protected override HouseFleetStrengthRangedFlagEffect.EffectConfig		GetConfig(string reasonDescriptionScript, float amount, int range)
		{
			return new HouseFleetStrengthRangedFlagEffect.EffectConfig(this.TextKey, reasonDescriptionScript, amount, range);
		}

		public override IFlagEffect	Get(StarSystem starSystem)
		{
			return HouseFleetStrengthRangedFlagEffect.Get(this.Game, this.TextKey, starSystem);
		}
	}
}
