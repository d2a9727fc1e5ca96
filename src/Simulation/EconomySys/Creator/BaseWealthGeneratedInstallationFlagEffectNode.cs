/*
 * Installation counterpart of the base wealth node: the same simple-modifier effect, shown with
 * the money icon. The config name comes from GetConfigName rather than a text key. It also
 * implements IBaseWealthGeneratedInstallationFlagEffectNode, which the ranged installation node
 * shares.
 */
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Simulation.Flags.Creator;
using Telmetra.StarDynasties.Engine.Simulation.Installations;
using Telmetra.StarDynasties.Engine.Simulation.Installations.Creator;
using Telmetra.StarDynasties.Engine.Simulation.Flags;

namespace Telmetra.StarDynasties.Engine.Simulation.EconomySys.Creator
{
	internal class BaseWealthGeneratedInstallationFlagEffectNode : SimpleInstallationFlagEffectWithAmountNode<BaseWealthGeneratedFlagEffect, BaseWealthGeneratedFlagEffect.EffectConfig>, IBaseWealthGeneratedInstallationFlagEffectNode
	{
		public BaseWealthGeneratedInstallationFlagEffectNode() : base(ModifierType.SimpleModifier)
		{
			Icon = Cost.MoneyIcon;
		}

		protected override BaseWealthGeneratedFlagEffect.EffectConfig GetConfig(string reasonDescriptionScript, float amount)
		{
			return new BaseWealthGeneratedFlagEffect.EffectConfig(GetConfigName(), reasonDescriptionScript, amount);
		}

		public override IFlagEffect Get(StarSystem starSystem)
		{
			// Uses the same GetConfigName value as GetConfig, so the fetched effect and the built
			// config are matched by one name.
			return BaseWealthGeneratedFlagEffect.Get(Game, GetConfigName(), starSystem);
		}
	}
}
