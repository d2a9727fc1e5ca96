/*
 * A creator node for the ranged vassal-limit bonus flag effect. GetConfig builds a config named by
 * TextKey that includes the range, and Get initializes a pooled effect by that same name.
 */
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using Telmetra.StarDynasties.Engine.Simulation.Flags.Creator;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.VassalLimits
{
	internal class VassalLimitBonusRangedFlagEffectNode : SimpleRangedFlagEffectWithAmountNode<VassalLimitBonusRangedFlagEffect, VassalLimitBonusRangedFlagEffect.EffectConfig>
	{
		public VassalLimitBonusRangedFlagEffectNode() : base(ModifierType.SimpleModifier)
		{
		}

		protected override VassalLimitBonusRangedFlagEffect.EffectConfig GetConfig(string reasonDescriptionScript, float amount, int range)
		{
			// The range is passed to the config, whose ranged base determines the systems the
			// effect reaches.
			return new VassalLimitBonusRangedFlagEffect.EffectConfig(TextKey, reasonDescriptionScript, amount, range);
		}

		public override IFlagEffect Get(StarSystem starSystem)
		{
			// Returns a pooled effect initialized from the config registered under TextKey.
			return VassalLimitBonusRangedFlagEffect.Get(Game, TextKey, starSystem);
		}
	}
}
