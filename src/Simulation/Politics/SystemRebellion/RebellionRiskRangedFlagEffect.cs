/*
 * Spreads a rebellion-risk amount from one star system to the colonized systems within a
 * configured range. Instances are pooled and obtained only through the static Get overloads, which
 * initialize a pooled object from either a config object or a config name. Added collects the
 * systems in range from the map domain, makes sure the source system is in that set, and registers
 * this one effect on the EntityFlags of each colonized system. Removed rebuilds the same set and
 * unregisters it. The config carries the amount, the reason script and the range.
 */
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Memory.Collections;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.SystemRebellion
{
	internal class RebellionRiskRangedFlagEffect : SimpleFlagEffect<StarSystem, RebellionRiskRangedFlagEffect.EffectConfig>
	{
		public static RebellionRiskRangedFlagEffect Get(Game game, EffectConfig config, StarSystem starSystem)
		{
			// The lambda creates a new instance when the pool needs one; the private constructor
			// below means instances come only from these Get methods.
			RebellionRiskRangedFlagEffect rebellionRiskRangedFlagEffect = DisposablePooledObject.Get<RebellionRiskRangedFlagEffect>(() => new RebellionRiskRangedFlagEffect());
			rebellionRiskRangedFlagEffect.InitializeSimpleFlagEffect(game, config, starSystem);
			return rebellionRiskRangedFlagEffect;
		}

		public static RebellionRiskRangedFlagEffect Get(Game game, string configName, StarSystem starSystem)
		{
			RebellionRiskRangedFlagEffect rebellionRiskRangedFlagEffect = DisposablePooledObject.Get<RebellionRiskRangedFlagEffect>(() => new RebellionRiskRangedFlagEffect());
			rebellionRiskRangedFlagEffect.InitializeSimpleFlagEffect(game, configName, starSystem);
			return rebellionRiskRangedFlagEffect;
		}

		public StarSystem StarSystem
		{
			get
			{
				return Entity;
			}
		}

		/// <summary>
		/// Returns the configured amount unchanged, with no scaling here.
		/// </summary>
		public float UnrestChangeRate
		{
			get
			{
				return Config.Amount;
			}
		}

		public string ReasonScript
		{
			get
			{
				return Config.ReasonScript;
			}
		}

		private RebellionRiskRangedFlagEffect()
		{
		}

		public override void Added()
		{
			if (StarSystem != null)
			{
				MapDom mapDom = Game.Domains.Get<MapDom>();
				// Capacity is the total system count, so the list can hold every system the range
				// query could return.
				using (PooledList<StarSystem> systemsInRange = PooledList<StarSystem>.Get(MapDom.NumSystems))
				{
					// Fills the pooled list with the systems within Config.Range of the source;
					// the four flags are passed as they stand.
					mapDom.GetWithinRange.AppendWithinRange(StarSystem, Config.Range, false, false, true, false, systemsInRange);
					// The source system is added here if the range query left it out; the Contains
					// check keeps it from appearing twice, which would register the effect twice
					// on it.
					if (!systemsInRange.Contains(StarSystem))
					{
						systemsInRange.Add(StarSystem);
					}
					for (int i = 0; i < systemsInRange.Count; i++)
					{
						// Uncolonized systems, and systems without an EntityFlags component, are
						// skipped.
						if (systemsInRange[i].IsColonized)
						{
							EntityFlags entityFlags = systemsInRange[i].Get<EntityFlags>();
							if (entityFlags != null)
							{
								// The same effect instance is registered on every reached system,
								// so they all share one object and one config.
								entityFlags.AddFlagEffect(this);
							}
						}
					}
				}
			}
		}

		public override void Removed()
		{
			if (StarSystem != null)
			{
				MapDom mapDom = Game.Domains.Get<MapDom>();
				using (PooledList<StarSystem> systemsInRange = PooledList<StarSystem>.Get(MapDom.NumSystems))
				{
					// Removed keeps no list from Added; it runs the same query again, so it
					// reaches the systems that are in range when it is removed.
					mapDom.GetWithinRange.AppendWithinRange(StarSystem, Config.Range, false, false, true, false, systemsInRange);
					if (!systemsInRange.Contains(StarSystem))
					{
						systemsInRange.Add(StarSystem);
					}
					for (int i = 0; i < systemsInRange.Count; i++)
					{
						if (systemsInRange[i].IsColonized)
						{
							EntityFlags entityFlags = systemsInRange[i].Get<EntityFlags>();
							if (entityFlags != null)
							{
								entityFlags.RemoveFlagEffect(this);
							}
						}
					}
				}
			}
		}

		public class EffectConfig : SimpleFlagEffectConfigWithAmount
		{
			/// <summary>
			/// The description texts come from Parameters keys, and the range is stored here
			/// alongside the amount and reason that the base keeps.
			/// </summary>
			public EffectConfig(string configName, string reasonScript, float amount, int range) : base(configName, Parameters.GetString("Politics.RebellionRiskRangedFlagEffect.Description"), Parameters.GetString("Politics.RebellionRiskRangedFlagEffect.Description.Short"), reasonScript, amount)
			{
				this.Range = range;
			}

			public override void Populate(System.Collections.Generic.Dictionary<string, object> textDictionary)
			{
				base.Populate(textDictionary);
				// Adds the range to the text values under "Range", after the base entries, so
				// description templates can show it.
				textDictionary["Range"] = this.Range;
			}

			public readonly int Range;
		}
	}
}
