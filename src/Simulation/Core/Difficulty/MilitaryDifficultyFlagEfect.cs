/*
 * Applies a fleet strength multiplier to a house by difficulty: 20 on Easy, 0 on Medium and minus
 * 20 otherwise. The static constructor builds the three configs and registers each in Parameters
 * under its name. Get picks a name from Game.Difficulty and initializes the effect with it, so
 * that registration must already have happened.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.Core.Difficulty {
	using Configuration;
	using Core;
	using log4net;
	using Military.Creator;
	using StarDynasties.Engine;

	internal class MilitaryDifficultyFlagEfect : FleetStrengthMultiplierFromLeadingHouseFlagEffect {
		#region static fields

		private static readonly ILog Log = LogManager.GetLogger(typeof(MilitaryDifficultyFlagEfect));

		private static readonly EffectConfig EasyConfig;
		private static readonly EffectConfig MediumConfig;
		private static readonly EffectConfig HardConfig;

		static MilitaryDifficultyFlagEfect() {
			EasyConfig = new EffectConfig("MilitaryDifficultyFlagEffect.EasyConfig", Parameters.GetString("MilitaryDifficultyBonus.Easy.Description"), 20f);
			MediumConfig = new EffectConfig("MilitaryDifficultyFlagEffect.MediumConfig", Parameters.GetString("MilitaryDifficultyBonus.Easy.Description"), 0f);
			HardConfig = new EffectConfig("MilitaryDifficultyFlagEffect.HardConfig", Parameters.GetString("MilitaryDifficultyBonus.Hard.Description"), -20f);
			Parameters.Add(EasyConfig.ConfigName, EasyConfig);
			Parameters.Add(MediumConfig.ConfigName, MediumConfig);
			Parameters.Add(HardConfig.ConfigName, HardConfig);
		}

		/// <summary>
		/// It only logs, but calling it makes the static constructor run, so
		/// DifficultyManager.Initialize registers the configs before any Get looks them up by name.
		/// </summary>
		public static void Initialize() {
			Log.Debug("Initializing Static Fields");
		}
		#endregion

		public static MilitaryDifficultyFlagEfect Get(Game game, House house) {
			var effect = Get<MilitaryDifficultyFlagEfect>(() => new MilitaryDifficultyFlagEfect());

			string configName;
			// Values other than Easy and Medium, Hard included, select HardConfig and its amount
			// of minus 20.
			if (game.Difficulty == StarDynasties.Engine.Difficulty.Easy)
				configName = EasyConfig.ConfigName;
			else if (game.Difficulty == StarDynasties.Engine.Difficulty.Medium)
				configName = MediumConfig.ConfigName;
			else
				configName = HardConfig.ConfigName;
			effect.InitializeSimpleFlagEffect(game, configName, house);
			return effect;
		}

		private MilitaryDifficultyFlagEfect() {
		}
	}
}
