/*
 * Installation node for the capital tax bonus effect: a percentage modifier shown with the money
 * icon. Its config is named by GetConfigName in both GetConfig and Get, so a built config and a
 * fetched effect share one name.
 */
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Simulation.Flags.Creator;
using Telmetra.StarDynasties.Engine.Simulation.Installations;
using Telmetra.StarDynasties.Engine.Simulation.Installations.Creator;
using Telmetra.StarDynasties.Engine.Simulation.Flags;

namespace Telmetra.StarDynasties.Engine.Simulation.EconomySys.Creator
{
	internal class TaxCollectedByCapitalBonusInstallationFlagEffectNode : SimpleInstallationFlagEffectWithAmountNode<TaxCollectedByCapitalBonusFlagEffect, TaxCollectedByCapitalBonusFlagEffect.EffectConfig>
	{
		public TaxCollectedByCapitalBonusInstallationFlagEffectNode() : base(ModifierType.PercentageModifier)
		{
			Icon = Cost.MoneyIcon;
		}

		protected override TaxCollectedByCapitalBonusFlagEffect.EffectConfig GetConfig(string reasonDescriptionScript, float amount)
		{
			return new TaxCollectedByCapitalBonusFlagEffect.EffectConfig(GetConfigName(), reasonDescriptionScript, amount);
		}

		public override IFlagEffect Get(StarSystem starSystem)
		{
			return TaxCollectedByCapitalBonusFlagEffect.Get(Game, GetConfigName(), starSystem);
		}
	}
}
