/*
 * A pooled ranged flag effect that carries a vassal-limit bonus, with the spread over nearby
 * systems handled by the SimpleRangedFlagEffect base. Once the base has applied or withdrawn the
 * effect across the local system list, the VassalLimitTracker of each distinct faction owning one
 * of those systems recalculates once. Instances come from two Get overloads, one taking a config
 * name and one taking a config object.
 */
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Components;
using Telmetra.StarDynasties.Engine.Memory.Collections;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.VassalLimits
{
	internal class VassalLimitBonusRangedFlagEffect : SimpleRangedFlagEffect<VassalLimitBonusRangedFlagEffect.EffectConfig>
	{
		public static VassalLimitBonusRangedFlagEffect Get(Game game, string configName, StarSystem starSystem)
		{
			VassalLimitBonusRangedFlagEffect vassalLimitBonusRangedFlagEffect = DisposablePooledObject.Get<VassalLimitBonusRangedFlagEffect>(() => new VassalLimitBonusRangedFlagEffect());
			vassalLimitBonusRangedFlagEffect.InitializeSimpleFlagEffect(game, configName, starSystem);
			return vassalLimitBonusRangedFlagEffect;
		}

		public static VassalLimitBonusRangedFlagEffect Get(Game game, EffectConfig config, StarSystem starSystem)
		{
			VassalLimitBonusRangedFlagEffect vassalLimitBonusRangedFlagEffect = DisposablePooledObject.Get<VassalLimitBonusRangedFlagEffect>(() => new VassalLimitBonusRangedFlagEffect());
			vassalLimitBonusRangedFlagEffect.InitializeSimpleFlagEffect(game, config, starSystem);
			return vassalLimitBonusRangedFlagEffect;
		}

		private VassalLimitBonusRangedFlagEffect()
		{
		}

		protected override void OnAddedAll(System.Collections.Generic.IList<StarSystem> localSystemList)
		{
			// The base runs first so the bonus is applied across the list before the limits are
			// recalculated; removal below uses the same order.
			base.OnAddedAll(localSystemList);
			UpdateVassalLimits(localSystemList);
		}

		protected override void OnRemovedAll(System.Collections.Generic.IList<StarSystem> localSystemList)
		{
			base.OnRemovedAll(localSystemList);
			UpdateVassalLimits(localSystemList);
		}

		/// <summary>
		/// Example: systems A and B in faction F, C in faction G, D with no faction gives one
		/// recalculation for F, one for G, and none for D.
		/// </summary>
		private static void UpdateVassalLimits(System.Collections.Generic.IList<StarSystem> localSystemList)
		{
			// Holds the factions already handled, so a faction owning several listed systems
			// recalculates only once; the set goes back to the pool after the loop.
			using (PooledHashSet<Faction> updatedFactions = PooledHashSet<Faction>.Get())
			{
				for (int i = 0; i < localSystemList.Count; i++)
				{
					// Systems without a faction are skipped, and so are factions already seen.
					if (localSystemList[i].Faction != null && !updatedFactions.Contains(localSystemList[i].Faction))
					{
						updatedFactions.Add(localSystemList[i].Faction);
						VassalLimitTracker vassalLimitTracker = localSystemList[i].Faction.Get<VassalLimitTracker>();
						if (vassalLimitTracker != null)
						{
							vassalLimitTracker.Recalculate();
						}
					}
				}
			}
		}

		public class EffectConfig : SimpleRangedFlagEffectConfigWithAmount
		{
			/// <summary>
			/// Both description texts come from Parameters keys; the range is passed to the ranged
			/// base config along with the amount.
			/// </summary>
			public EffectConfig(string configName, string reasonScript, float amount, int range) : base(configName, Parameters.GetString("Politics.VassalLimitBonusRangedFlagEffect.FlagScript"), Parameters.GetString("Politics.VassalLimitBonusRangedFlagEffect.FlagScript.Short"), reasonScript, amount, range)
			{
			}
		}
	}
}
