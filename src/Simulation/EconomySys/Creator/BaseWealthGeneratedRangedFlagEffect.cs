/*
 * Ranged version of the base wealth effect, whose config carries a range as well as an amount. The
 * OnAdded and OnRemoved overrides receive a local star system, run the base step, and then have
 * that system's StarEconomy recalculate base wealth generated. Get takes instances from the pool
 * and initializes them from a config name or a config object.
 */
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Simulation.Flags;

namespace Telmetra.StarDynasties.Engine.Simulation.EconomySys.Creator
{
	internal class BaseWealthGeneratedRangedFlagEffect : SimpleRangedFlagEffect<BaseWealthGeneratedRangedFlagEffect.EffectConfig>
	{
		public class EffectConfig : SimpleRangedFlagEffectConfigWithAmount
		{
			/// <summary>
			/// The flag scripts come from fixed parameters; the caller supplies the name, reason
			/// script, amount and range.
			/// </summary>
			public EffectConfig(string configName, string reasonScript, float amount, int range) : base(configName, Parameters.GetString("Economy.BaseWealthGeneratedRangedFlagEffect.FlagScript", true), Parameters.GetString("Economy.BaseWealthGeneratedRangedFlagEffect.FlagScript.Short", true), reasonScript, amount, range)
			{
			}
		}

		/// <summary>
		/// Exposes the configured amount without giving callers the config itself.
		/// </summary>
		public float Amount => Config.Amount;

		public static BaseWealthGeneratedRangedFlagEffect Get(Game game, string configName, StarSystem starSystem)
		{
			BaseWealthGeneratedRangedFlagEffect baseWealthGeneratedRangedFlagEffect = DisposablePooledObject.Get(() => new BaseWealthGeneratedRangedFlagEffect());
			baseWealthGeneratedRangedFlagEffect.InitializeSimpleFlagEffect(game, configName, starSystem);
			return baseWealthGeneratedRangedFlagEffect;
		}

		public static BaseWealthGeneratedRangedFlagEffect Get(Game game, BaseWealthGeneratedRangedFlagEffect.EffectConfig config, StarSystem starSystem)
		{
			BaseWealthGeneratedRangedFlagEffect baseWealthGeneratedRangedFlagEffect = DisposablePooledObject.Get(() => new BaseWealthGeneratedRangedFlagEffect());
			baseWealthGeneratedRangedFlagEffect.InitializeSimpleFlagEffect(game, config, starSystem);
			return baseWealthGeneratedRangedFlagEffect;
		}

		/// <summary>
		/// Private so that only Get creates instances, through the object pool.
		/// </summary>
		private BaseWealthGeneratedRangedFlagEffect()
		{
		}

		protected override void OnAdded(StarSystem localSystem)
		{
			base.OnAdded(localSystem);
			UpdateStarBaseWealthGenerated(localSystem);
		}

		protected override void OnRemoved(StarSystem localSystem)
		{
			base.OnRemoved(localSystem);
			UpdateStarBaseWealthGenerated(localSystem);
		}

		private void UpdateStarBaseWealthGenerated(StarSystem localSystem)
		{
			// Works only on the system passed to the hook; a null system or one without a
			// StarEconomy is skipped.
			if (localSystem != null)
			{
				Engine.EconomySys.StarEconomy starEconomy = localSystem.Get<Engine.EconomySys.StarEconomy>();
				if (starEconomy != null)
				{
					starEconomy.RecalculateBaseWealthGenerated();
				}
			}
		}
	}
}
