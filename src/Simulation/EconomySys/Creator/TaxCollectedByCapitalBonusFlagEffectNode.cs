/*
 * Node for the capital tax bonus effect, declared as a percentage modifier rather than a simple
 * one. Its TextKey names the config both when a config is built and when an effect is fetched for
 * a system.
 */
using Telmetra.StarDynasties.Engine.Simulation.Flags.Creator;
using Telmetra.StarDynasties.Engine.Simulation.Flags;

namespace Telmetra.StarDynasties.Engine.Simulation.EconomySys.Creator
{
	internal class TaxCollectedByCapitalBonusFlagEffectNode : SimpleFlagEffectWithAmountNode<StarSystem, TaxCollectedByCapitalBonusFlagEffect, TaxCollectedByCapitalBonusFlagEffect.EffectConfig>
	{
		public TaxCollectedByCapitalBonusFlagEffectNode() : base(ModifierType.PercentageModifier)
		{
		}

		protected override TaxCollectedByCapitalBonusFlagEffect.EffectConfig GetConfig(string reasonDescriptionScript, float amount)
		{
			return new TaxCollectedByCapitalBonusFlagEffect.EffectConfig(TextKey, reasonDescriptionScript, amount);
		}

		public override IFlagEffect Get(StarSystem starSystem)
		{
			return TaxCollectedByCapitalBonusFlagEffect.Get(Game, TextKey, starSystem);
		}
	}
}
