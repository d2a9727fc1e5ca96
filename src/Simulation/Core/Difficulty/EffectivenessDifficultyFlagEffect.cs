/*
 * Applies a house effectiveness multiplier chosen by difficulty: 20 for Easy and 0 for any other
 * difficulty. The static constructor registers both configs in Parameters under their names, and
 * Get then selects one by name before initializing the effect for the house.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.Core.Difficulty {
	using Configuration;
	using Core;
	using StarDynasties.Engine;
	using TaskAssignment;

	internal class EffectivenessDifficultyFlagEffect : EffectivenessMultiplierOnHouseFlagEffect, IAutomaticallyInitializedType {
		private static readonly EffectConfig EasyConfig;
		private static readonly EffectConfig MediumConfig;

		static EffectivenessDifficultyFlagEffect() {
			EasyConfig = new EffectConfig("EffectivenessDifficultyFlagEffect.EasyConfig", Parameters.GetString("EffectivenessDifficultyFlagEffect.Easy.Description"), 20f);
            MediumConfig = new EffectConfig("EffectivenessDifficultyFlagEffect.MediumConfig", Parameters.GetString("EffectivenessDifficultyFlagEffect.Easy.Description"), 0f);
	        Parameters.Add(EasyConfig.ConfigName, EasyConfig);
            Parameters.Add(MediumConfig.ConfigName, MediumConfig);
        }

		public static EffectivenessDifficultyFlagEffect Get(Game game, House house) {
			var effect = Get<EffectivenessDifficultyFlagEffect>(() => new EffectivenessDifficultyFlagEffect());
			string configName;
			// Only Easy has its own config. Medium, Hard and any other value all resolve to
			// MediumConfig's name, which gives an amount of 0.
			if (game.Difficulty == StarDynasties.Engine.Difficulty.Easy)
                configName = EasyConfig.ConfigName;
			else
				configName = MediumConfig.ConfigName;
			effect.InitializeSimpleFlagEffect(game, configName, house);
			return effect;
		}

		private EffectivenessDifficultyFlagEffect() {
		}
	}
}
