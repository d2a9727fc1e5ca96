/*
 * An installation creator node for the ranged vassal-limit bonus flag effect, marked as ranged and
 * shown with the shared purple vassals icon. Its config is named by GetConfigName() in both
 * GetConfig and Get, and its reason text is built from a fixed prefix and the installation's name.
 */
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using Telmetra.StarDynasties.Engine.Simulation.Flags.Creator;
using Telmetra.StarDynasties.Engine.Simulation.Installations.Creator;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.UI;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.VassalLimits
{
	internal class VassalLimitBonusRangedInstallationFlagEffectNode : SimpleRangedInstallationFlagEffectWithAmountNode<VassalLimitBonusRangedFlagEffect, VassalLimitBonusRangedFlagEffect.EffectConfig>
	{
		public VassalLimitBonusRangedInstallationFlagEffectNode() : base(ModifierType.SimpleModifier)
		{
			// Flags the node as ranged; the range value itself is passed through GetConfig.
			this.IsRanged = true;
			this.Icon = VassalLimitBonusRangedInstallationFlagEffectNode.StaticIcon;
		}

		protected override VassalLimitBonusRangedFlagEffect.EffectConfig GetConfig(string reasonDescriptionScript, float amount, int range)
		{
			// The reason is the text under "RangedInstallation.FlagReason", a space, and then the
			// installation name, so the installation that grants the bonus is named.
			return new VassalLimitBonusRangedFlagEffect.EffectConfig(GetConfigName(), Parameters.GetString("RangedInstallation.FlagReason") + " " + GetInstallationName(), amount, range);
		}

		public override IFlagEffect Get(StarSystem starSystem)
		{
			// Uses the same config name as GetConfig, so the effect is initialized from the config
			// built there.
			return VassalLimitBonusRangedFlagEffect.Get(Game, GetConfigName(), starSystem);
		}

		/// <summary>
		/// Created once for the type and shared by every node instance.
		/// </summary>
		private static readonly SimpleImageRef StaticIcon = new SimpleImageRef("icon_vassals", ColorLibrary.Purple);
	}
}
