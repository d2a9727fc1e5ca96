/*
 * Installation-side variant of the ranged fleet strength node. It is a simple modifier rather than
 * a percentage one and uses a fixed military-colored icon. Both its config and its effect are
 * keyed by GetConfigName instead of TextKey.
 */
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using Telmetra.StarDynasties.Engine.Simulation.Flags.Creator;
using Telmetra.StarDynasties.Engine.Simulation.Installations.Creator;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.UI;

namespace Telmetra.StarDynasties.Engine.Simulation.Military.Creator.HouseFleetStrengthFlagEffect
{
	class HouseFleetStrengthRangedInstallationFlagEffectNode : SimpleRangedInstallationFlagEffectWithAmountNode<HouseFleetStrengthRangedFlagEffect, HouseFleetStrengthRangedFlagEffect.EffectConfig>
	{
		private static readonly SimpleImageRef StaticIcon = new SimpleImageRef("icon_tacticoffense", ColorLibrary.MilitaryColor);

		public				HouseFleetStrengthRangedInstallationFlagEffectNode()
			: base(ModifierType.SimpleModifier)
		{
			this.Icon = StaticIcon;
		}

		protected override HouseFleetStrengthRangedFlagEffect.EffectConfig		GetConfig(string reasonDescriptionScript, float amount, int range)
		{
			// The passed reasonDescriptionScript is not used; the reason is the
			// RangedInstallation.FlagReason parameter text followed by a space and the
			// installation's name.
			return new HouseFleetStrengthRangedFlagEffect.EffectConfig(this.GetConfigName(), Parameters.GetString("RangedInstallation.FlagReason", true) + " " + this.GetInstallationName(), amount, range);
		}

		public override IFlagEffect	Get(StarSystem starSystem)
		{
			return HouseFleetStrengthRangedFlagEffect.Get(this.Game, this.GetConfigName(), starSystem);
		}
	}
}
