/*
 * Installation node for the ranged base wealth effect, shown with the money icon. Its config is
 * named by GetConfigName in both GetConfig and Get, so a built config and a fetched effect share
 * that name.
 */
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using Telmetra.StarDynasties.Engine.Simulation.Flags.Creator;
using Telmetra.StarDynasties.Engine.Simulation.Installations;
using Telmetra.StarDynasties.Engine.Simulation.Installations.Creator;

namespace Telmetra.StarDynasties.Engine.Simulation.EconomySys.Creator
{
	internal class BaseWealthGeneratedRangedInstallationFlagEffectNode : SimpleRangedInstallationFlagEffectWithAmountNode<BaseWealthGeneratedRangedFlagEffect, BaseWealthGeneratedRangedFlagEffect.EffectConfig>, IBaseWealthGeneratedInstallationFlagEffectNode
	{
		public BaseWealthGeneratedRangedInstallationFlagEffectNode() : base(ModifierType.SimpleModifier)
		{
			Icon = Cost.MoneyIcon;
		}

		protected override BaseWealthGeneratedRangedFlagEffect.EffectConfig GetConfig(string reasonDescriptionScript, float amount, int range)
		{
			// The reason text is the "RangedInstallation.FlagReason" parameter followed by a space
			// and the installation name; amount and range are passed through unchanged.
			return new BaseWealthGeneratedRangedFlagEffect.EffectConfig(GetConfigName(), Parameters.GetString("RangedInstallation.FlagReason") + " " + GetInstallationName(), amount, range);
		}

		public override IFlagEffect Get(StarSystem starSystem)
		{
			return BaseWealthGeneratedRangedFlagEffect.Get(Game, GetConfigName(), starSystem);
		}
	}
}
