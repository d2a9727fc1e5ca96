/*
 * Creator node for the star-system replenish rate bonus effect, treated as a percentage modifier
 * with amount settings of 0, -10000 and 10000 passed to its base. GetConfig names the config by
 * TextKey, and Get fetches the effect for a system by that same key.
 */
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using Telmetra.StarDynasties.Engine.Simulation.Flags.Creator;

namespace Telmetra.StarDynasties.Engine.Simulation.Military.Creator
{
	class ReplenishRateBonusFlagEffectNode : SimpleFlagEffectWithAmountNode<StarSystem, ReplenishRateBonusFlagEffect, ReplenishRateBonusFlagEffect.EffectConfig>
	{
		public 				ReplenishRateBonusFlagEffectNode()
			: base(0.0f, -10000.0f, 10000.0f, ModifierType.PercentageModifier)
		{
			this.HelpInfo = "Increases or decreases the house's fair population limit by this value";
		}

		protected override ReplenishRateBonusFlagEffect.EffectConfig		GetConfig(string reasonDescriptionScript, float amount)
		{
			return new ReplenishRateBonusFlagEffect.EffectConfig(this.TextKey, reasonDescriptionScript, amount);
		}

		public override IFlagEffect	Get(StarSystem starSystem)
		{
			return ReplenishRateBonusFlagEffect.Get(this.Game, this.TextKey, starSystem);
		}
	}
}
