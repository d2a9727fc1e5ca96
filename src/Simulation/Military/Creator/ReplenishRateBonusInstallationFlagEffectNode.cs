/*
 * Installation-side node for the replenish rate bonus. It is a percentage modifier with a fixed
 * military-colored icon, and both its config and its effect are keyed by GetConfigName.
 */
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using Telmetra.StarDynasties.Engine.Simulation.Flags.Creator;
using Telmetra.StarDynasties.Engine.Simulation.Installations.Creator;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.UI;

namespace Telmetra.StarDynasties.Engine.Simulation.Military.Creator
{
	class ReplenishRateBonusInstallationFlagEffectNode : SimpleInstallationFlagEffectWithAmountNode<ReplenishRateBonusFlagEffect, ReplenishRateBonusFlagEffect.EffectConfig>
	{
		private static readonly SimpleImageRef StaticIcon = new SimpleImageRef("assignment_rebuildfleet", ColorLibrary.MilitaryColor);

		public				ReplenishRateBonusInstallationFlagEffectNode()
			: base(ModifierType.PercentageModifier)
		{
			this.Icon = StaticIcon;
		}

		protected override ReplenishRateBonusFlagEffect.EffectConfig		GetConfig(string reasonDescriptionScript, float amount)
		{
			// The installation's name is used as the reason text in place of the passed
			// reasonDescriptionScript, so the reason shown is the installation's name.
			return new ReplenishRateBonusFlagEffect.EffectConfig(this.GetConfigName(), this.GetInstallationName(), amount);
		}

		public override IFlagEffect	Get(StarSystem starSystem)
		{
			return ReplenishRateBonusFlagEffect.Get(this.Game, this.GetConfigName(), starSystem);
		}
	}
}
