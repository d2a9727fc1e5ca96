/*
 * Shifts opinion toward a house's current members by difficulty: 0.1 on Easy, 0 on Medium and
 * minus 0.1 otherwise. Get initializes the effect with no config, and the Initialize override
 * picks the config from Game.Difficulty. Approval for matching targets and general approval both
 * return that same amount.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.Core.Difficulty {
	using Configuration;
	using Core;
	using StarDynasties.Engine;
	using OpinionSys.FlagEffects;
	using Text;

	internal class OpinionDifficultyFlagEffect : OpinionFlagEffect<OpinionFlagEffectConfig> {
		private static readonly OpinionFlagEffectConfig EasyConfig = new OpinionFlagEffectConfig(.1f, Parameters.GetString("OpinionDifficultyBonus.Easy.Description"));
		private static readonly OpinionFlagEffectConfig MediumConfig = new OpinionFlagEffectConfig(0f, Parameters.GetString("OpinionDifficultyBonus.Medium.Description"));
		private static readonly OpinionFlagEffectConfig HardConfig = new OpinionFlagEffectConfig(-.1f, Parameters.GetString("OpinionDifficultyBonus.Hard.Description"));

		public static OpinionDifficultyFlagEffect Get(Game game, House house) {
			var effect = Get<OpinionDifficultyFlagEffect>(() => new OpinionDifficultyFlagEffect());
			effect.InitializeOpinionFlagEffect(game, null, house);
			return effect;
		}

		private OpinionDifficultyFlagEffect() {
		}

		public override void Initialize(Game game) {
			base.Initialize(game);
			if (Game.Difficulty == StarDynasties.Engine.Difficulty.Easy)
				Config = EasyConfig;
			else if (Game.Difficulty == StarDynasties.Engine.Difficulty.Medium)
				Config = MediumConfig;
			else
				Config = HardConfig;
		}

		public override LazyText GetDescription() {
			// Amount is shown as a whole-number percentage with a plus sign only when positive:
			// 0.1 gives +10, -0.1 gives -10 and 0 gives 0.
			return LazyText.Get("<cv>" + (Config.Amount > 0 ? "+" : "") + (Config.Amount * 100).ToString("n0") + "</cv> to ", (Entity as House).GetCurrentHead(), "'s general opinion");
		}

		public override bool IsApplicableTo(Character sourceCharacter, Character targetCharacter) {
			// Applies only to targets in this effect's house who are current; the source character
			// is not checked.
			return targetCharacter.House == Entity && targetCharacter.IsCurrent();
		}

		public override float GetApproval(Character sourceCharacter, Character targetCharacter) {
			return Config.Amount;
		}

		public override LazyText GetApprovalDescription() {
			// Parses the config's description script with this effect's house bound as House.
			return Game.ParsingManager.AppendParsedText(Config.DescriptionScript, "House", Entity);
		}

		public override float GetGeneralApproval() {
			return Config.Amount;
		}
	}
}
