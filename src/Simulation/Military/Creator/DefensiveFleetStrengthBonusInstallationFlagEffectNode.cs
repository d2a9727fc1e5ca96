/*
 * An installation node for the defensive fleet strength bonus, a percentage modifier with no
 * range. GetConfig builds the config under GetConfigName, and Get creates the effect for a star
 * system under that same name, so the two refer to one config.
 */
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using Telmetra.StarDynasties.Engine.Simulation.Flags.Creator;
using Telmetra.StarDynasties.Engine.Simulation.Installations.Creator;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.UI;

namespace Telmetra.StarDynasties.Engine.Simulation.Military.Creator {
	internal class DefensiveFleetStrengthBonusInstallationFlagEffectNode : SimpleInstallationFlagEffectWithAmountNode<DefensiveFleetStrengthBonusFlagEffect,
			DefensiveFleetStrengthBonusFlagEffect.EffectConfig> {
		private static readonly SimpleImageRef StaticIcon = new SimpleImageRef("icon_tacticdefense", ColorLibrary.MilitaryColor);

		public DefensiveFleetStrengthBonusInstallationFlagEffectNode() : base(ModifierType.PercentageModifier) {
			Icon = StaticIcon;
		}

		protected override DefensiveFleetStrengthBonusFlagEffect.EffectConfig GetConfig(string reasonDescriptionScript, float amount) {
			// Unlike the ranged attack node, this passes the caller's reason script through
			// unchanged.
			return new DefensiveFleetStrengthBonusFlagEffect.EffectConfig(GetConfigName(), reasonDescriptionScript, amount);
		}

		public override IFlagEffect Get(StarSystem starSystem) {
			return DefensiveFleetStrengthBonusFlagEffect.Get(Game, GetConfigName(), starSystem);
		}
	}
}
