/*
 * Pooled flag effect on a star system tied to the base wealth it generates. Get takes an instance
 * from the pool and initializes it from either a config object or a config name. When the effect
 * is added or removed, the base-class step runs first, and then the system's StarEconomy is asked
 * to recalculate base wealth generated.
 */
using log4net;
using Telmetra.StarDynasties.Engine;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Simulation.Flags;

namespace Telmetra.StarDynasties.Engine.Simulation.EconomySys.Creator
{
	internal class BaseWealthGeneratedFlagEffect : SimpleFlagEffect<StarSystem, BaseWealthGeneratedFlagEffect.EffectConfig>
	{
		public class EffectConfig : SimpleFlagEffectConfigWithAmount
		{
			/// <summary>
			/// Both flag script texts come from fixed parameters; only the config name, reason
			/// script and amount vary between nodes.
			/// </summary>
			public EffectConfig(string configName, string reasonScript, float amount) : base(configName, Parameters.GetString("Economy.BaseWealthGeneratedFlagEffect.FlagScript", true), Parameters.GetString("Economy.BaseWealthGeneratedFlagEffect.FlagScript.Short", true), reasonScript, amount)
			{
			}
		}

		private static readonly ILog Log = LogManager.GetLogger(typeof(BaseWealthGeneratedFlagEffect));

		public static BaseWealthGeneratedFlagEffect Get(Game game, EffectConfig config, StarSystem starSystem)
		{
			BaseWealthGeneratedFlagEffect baseWealthGeneratedFlagEffect = DisposablePooledObject.Get(() => new BaseWealthGeneratedFlagEffect());
			baseWealthGeneratedFlagEffect.InitializeSimpleFlagEffect(game, config, starSystem);
			return baseWealthGeneratedFlagEffect;
		}

		public static BaseWealthGeneratedFlagEffect Get(Game game, string configName, StarSystem starSystem)
		{
			BaseWealthGeneratedFlagEffect baseWealthGeneratedFlagEffect = DisposablePooledObject.Get(() => new BaseWealthGeneratedFlagEffect());
			baseWealthGeneratedFlagEffect.InitializeSimpleFlagEffect(game, configName, starSystem);
			return baseWealthGeneratedFlagEffect;
		}

		/// <summary>
		/// Private so that instances only come from Get, which goes through the object pool.
		/// </summary>
		private BaseWealthGeneratedFlagEffect()
		{
		}

		public override void Added()
		{
			base.Added();
			UpdateStarBaseWealthGenerated();
		}

		public override void Removed()
		{
			base.Removed();
			UpdateStarBaseWealthGenerated();
		}

		private void UpdateStarBaseWealthGenerated()
		{
			// Recalculation is skipped when the effect has no entity, or when the system has no
			// StarEconomy component; in those cases adding or removing changes nothing else here.
			if (Entity != null)
			{
				Engine.EconomySys.StarEconomy starEconomy = Entity.Get<Engine.EconomySys.StarEconomy>();
				if (starEconomy != null)
				{
					starEconomy.RecalculateBaseWealthGenerated();
				}
			}
		}
	}
}
