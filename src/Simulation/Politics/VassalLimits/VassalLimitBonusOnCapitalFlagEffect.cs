/*
 * A pooled flag effect on a star system that carries a vassal-limit bonus amount. Adding or
 * removing it runs the base handling first and then asks the owning faction's VassalLimitTracker
 * to recalculate, but only when the system is a capital. Instances come from the static Get, which
 * initializes a pooled object by config name.
 */
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Components;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.VassalLimits
{
	internal class VassalLimitBonusOnCapitalFlagEffect : SimpleFlagEffect<StarSystem, VassalLimitBonusOnCapitalFlagEffect.EffectConfig>
	{
		public static VassalLimitBonusOnCapitalFlagEffect Get(Game game, string configName, StarSystem starSystem)
		{
			VassalLimitBonusOnCapitalFlagEffect vassalLimitBonusOnCapitalFlagEffect = DisposablePooledObject.Get<VassalLimitBonusOnCapitalFlagEffect>(() => new VassalLimitBonusOnCapitalFlagEffect());
			vassalLimitBonusOnCapitalFlagEffect.InitializeSimpleFlagEffect(game, configName, starSystem);
			return vassalLimitBonusOnCapitalFlagEffect;
		}

		private VassalLimitBonusOnCapitalFlagEffect()
		{
		}

		public override void Added()
		{
			// The base runs first, so the recalculation happens after the base has handled the
			// change.
			base.Added();
			RecalculatedVassalLimit();
		}

		public override void Removed()
		{
			base.Removed();
			RecalculatedVassalLimit();
		}

		private void RecalculatedVassalLimit()
		{
			StarSystem entity = Entity;
			// A null entity or a non-capital system triggers no recalculation, as does a faction
			// without a tracker.
			if (entity != null && entity.IsCapitalSystem())
			{
				VassalLimitTracker vassalLimitTracker = entity.Faction.Get<VassalLimitTracker>();
				if (vassalLimitTracker != null)
				{
					vassalLimitTracker.Recalculate();
				}
			}
		}

		public class EffectConfig : SimpleFlagEffectConfigWithAmount
		{
			/// <summary>
			/// Both description texts are looked up from Parameters keys; the amount and reason
			/// pass straight to the base.
			/// </summary>
			public EffectConfig(string configName, string reasonScript, float amount) : base(configName, Parameters.GetString("Politics.VassalLimitBonusOnCapitalFlagEffect.FlagScript"), Parameters.GetString("Politics.VassalLimitBonusOnCapitalFlagEffect.FlagScript.Short"), reasonScript, amount)
			{
			}
		}
	}
}
