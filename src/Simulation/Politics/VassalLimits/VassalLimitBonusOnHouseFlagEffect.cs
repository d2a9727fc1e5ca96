/*
 * A pooled flag effect on a house that carries a vassal-limit bonus amount. Adding or removing it
 * runs the base handling first and then asks the VassalLimitTracker of the house's faction to
 * recalculate, but only for an enabled house that is leading. Instances come from the static Get,
 * which initializes a pooled object by config name.
 */
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Components;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.VassalLimits
{
	internal class VassalLimitBonusOnHouseFlagEffect : SimpleFlagEffect<House, VassalLimitBonusOnHouseFlagEffect.EffectConfig>
	{
		public static VassalLimitBonusOnHouseFlagEffect Get(Game game, string configName, House house)
		{
			VassalLimitBonusOnHouseFlagEffect vassalLimitBonusOnHouseFlagEffect = DisposablePooledObject.Get<VassalLimitBonusOnHouseFlagEffect>(() => new VassalLimitBonusOnHouseFlagEffect());
			vassalLimitBonusOnHouseFlagEffect.InitializeSimpleFlagEffect(game, configName, house);
			return vassalLimitBonusOnHouseFlagEffect;
		}

		private VassalLimitBonusOnHouseFlagEffect()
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
			House entity = Entity;
			// A null, disabled or non-leading house triggers no recalculation, since only the
			// leading house's change is passed to the faction's tracker.
			if (entity != null && entity.IsEnabled && entity.IsLeading())
			{
				VassalLimitTracker vassalLimitTracker = entity.GetFaction().Get<VassalLimitTracker>();
				if (vassalLimitTracker != null)
				{
					vassalLimitTracker.Recalculate();
				}
			}
		}

		public class EffectConfig : SimpleFlagEffectConfigWithAmount
		{
			/// <summary>
			/// Unlike the capital variant, this passes a single description key to the base and no
			/// short text.
			/// </summary>
			public EffectConfig(string configName, string reasonScript, float amount) : base(configName, Parameters.GetString("Politics.VassalLimitBonusOnHouseFlagEffect.FlagScript"), reasonScript, amount)
			{
			}
		}
	}
}
