/*
 * An installation creator node for the capital vassal-limit bonus flag effect. GetConfig and Get
 * both name the config with GetConfigName(), so the created effect is tied to the config built
 * here. Every instance shows the same purple vassals icon.
 */
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using Telmetra.StarDynasties.Engine.Simulation.Flags.Creator;
using Telmetra.StarDynasties.Engine.Simulation.Installations.Creator;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.UI;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.VassalLimits
{
	internal class VassalLimitBonusOnCapitalInstallationFlagEffectNode : SimpleInstallationFlagEffectWithAmountNode<VassalLimitBonusOnCapitalFlagEffect, VassalLimitBonusOnCapitalFlagEffect.EffectConfig>
	{
		public VassalLimitBonusOnCapitalInstallationFlagEffectNode() : base(ModifierType.SimpleModifier)
		{
			// The icon is assigned per instance from one static image reference that all these
			// nodes share.
			this.Icon = VassalLimitBonusOnCapitalInstallationFlagEffectNode.StaticIcon;
		}

		protected override VassalLimitBonusOnCapitalFlagEffect.EffectConfig GetConfig(string reasonDescriptionScript, float amount)
		{
			// The config name comes from GetConfigName() rather than a TextKey, and it must match
			// the name used in Get below.
			return new VassalLimitBonusOnCapitalFlagEffect.EffectConfig(GetConfigName(), reasonDescriptionScript, amount);
		}

		public override IFlagEffect Get(StarSystem starSystem)
		{
			// Returns a pooled effect instance initialized by the same config name.
			return VassalLimitBonusOnCapitalFlagEffect.Get(Game, GetConfigName(), starSystem);
		}

		/// <summary>
		/// Created once for the type, so every node refers to the same image reference.
		/// </summary>
		private static readonly SimpleImageRef StaticIcon = new SimpleImageRef("icon_vassals", ColorLibrary.Purple);
	}
}
