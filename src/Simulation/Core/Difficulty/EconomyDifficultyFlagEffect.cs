/*
 * Scales a house's gross income by difficulty: plus 0.2 on Easy, 0 on Medium and minus 0.2
 * otherwise. Get runs the base initialization first and Initialize afterwards, so the difficulty
 * config replaces whatever the base set.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.Core.Difficulty {
	using Configuration;
	using Core;
	using EconomySys.Creator;
	using StarDynasties.Engine;

	internal class EconomyDifficultyFlagEffect : HouseGrossIncomeMultiplierFlagEffect {
		public static EconomyDifficultyFlagEffect Get(Game game, House house) {
			var effect = Get<EconomyDifficultyFlagEffect>(() => new EconomyDifficultyFlagEffect());
			effect.InitializeSimpleFlagEffect(game, "", house);
			effect.Initialize(game);
			return effect;
		}

		/// <summary>
		/// These static field initializers read their description texts from Parameters when the
		/// class is first used.
		/// </summary>
		private static readonly EffectConfig EasyConfig = new EffectConfig("EconomyDifficultyFlagEffect.EasyConfig", Parameters.GetString("EconomyDifficultyBonus.Easy.Description"), .2f);
		private static readonly EffectConfig MediumConfig = new EffectConfig("EconomyDifficultyFlagEffect.MediumConfig", Parameters.GetString("EconomyDifficultyBonus.Medium.Description"), 0f);
		private static readonly EffectConfig HardConfig = new EffectConfig("EconomyDifficultyFlagEffect.HardConfig", Parameters.GetString("EconomyDifficultyBonus.Hard.Description"), -.2f);

		/// <summary>
		/// Any difficulty that is neither Easy nor Medium, Hard included, falls through to
		/// HardConfig.
		/// </summary>
		public override void Initialize(Game game) {
			base.Initialize(game);

			if (Game.Difficulty == StarDynasties.Engine.Difficulty.Easy)
				Config = EasyConfig;
			else if (Game.Difficulty == StarDynasties.Engine.Difficulty.Medium)
				Config = MediumConfig;
			else
				Config = HardConfig;
		}

		private EconomyDifficultyFlagEffect() {
		}
	}
}
