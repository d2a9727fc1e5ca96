/*
 * An installation node for the system attack effect. Its constructor marks the effect as ranged,
 * with the range applying to all, and gives it the offensive tactics icon. Both the config and the
 * effect created in Get are named through GetConfigName, so the two match.
 */
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using Telmetra.StarDynasties.Engine.Simulation.Flags.Creator;
using Telmetra.StarDynasties.Engine.Simulation.Installations.Creator;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.UI;

namespace Telmetra.StarDynasties.Engine.Simulation.Military.Creator {
	internal class AttackOnSystemRangedInstallationFlagEffectNode : SimpleRangedInstallationFlagEffectWithAmountNode<AttackOnSystemRangedFlagEffect,
			AttackOnSystemRangedFlagEffect.EffectConfig> {
		private static readonly SimpleImageRef StaticIcon = new SimpleImageRef("icon_tacticoffense", ColorLibrary.MilitaryColor);

		public AttackOnSystemRangedInstallationFlagEffectNode() : base(ModifierType.PercentageModifier) {
			IsRanged = true;
			RangeAppliesTo = RangeApplication.All;
			Icon = StaticIcon;
		}

		protected override AttackOnSystemRangedFlagEffect.EffectConfig GetConfig(string reasonDescriptionScript, float amount, int range)
		{
			// The reasonDescriptionScript argument is ignored; the reason is a shared prefix text
			// followed by a space and the installation's name.
			return new AttackOnSystemRangedFlagEffect.EffectConfig(GetConfigName(),
				Parameters.GetString("RangedInstallation.FlagReason") + " " + GetInstallationName(), amount, range);
		}

		public override IFlagEffect Get(StarSystem starSystem) {
			return AttackOnSystemRangedFlagEffect.Get(Game, GetConfigName(), starSystem);
		}
	}
}
