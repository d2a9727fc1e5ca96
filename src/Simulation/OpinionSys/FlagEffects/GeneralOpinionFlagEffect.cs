/*
 * Builds and describes an opinion modifier that shifts a character's general opinion by the
 * configured amount. Get obtains an instance through the pool, or a new one, and initialises it
 * with the game, config name and character. It applies to every pair and reports the same Amount
 * for pair approval and for general approval.
 */
using Telmetra.StarDynasties.Engine.Text;
using System;

namespace Telmetra.StarDynasties.Engine.Simulation.OpinionSys.FlagEffects {
    internal class GeneralOpinionFlagEffect : OpinionFlagEffect<OpinionFlagEffectConfig> {
        public static GeneralOpinionFlagEffect Get(
            Game game,
            string configName,
            Character character
        ) {
            GeneralOpinionFlagEffect result = Memory.DisposablePooledObject.Get<GeneralOpinionFlagEffect>(
                () => new GeneralOpinionFlagEffect(),
                128
            );
            result.InitializeOpinionFlagEffect(game, configName, character);
            return result;
        }

        private GeneralOpinionFlagEffect() : base() { }

        public override LazyText GetDescription() {
            // Example: Amount -0.1 gives "<cv>-10</cv> to ", the character, "'s general opinion".
            return LazyText.Get(
                "<cv>" +
                (Config.Amount > 0 ? "+" : "") +
                (Config.Amount * 100.0f).ToString("n0") +
                "</cv> to ",
                Entity,
                "'s general opinion"
            );
        }

        public override bool IsApplicableTo(Character sourceCharacter, Character targetCharacter) {
            // True for any pair, so the modifier counts toward this character's opinion of
            // everyone.
            return true;
        }

        public override float GetApproval(Character sourceCharacter, Character targetCharacter) {
            return Config.Amount;
        }

        public override LazyText GetApprovalDescription() {
            // The description script sees only the name "Character", bound to Entity.
            return Game.ParsingManager.AppendParsedText(
                Config.DescriptionScript,
                "Character", Entity
            );
        }

        /// <summary>
        /// Unlike the pair-specific effect, this one also feeds general approval.
        /// </summary>
        public override float GetGeneralApproval() {
            return Config.Amount;
        }
    }
}
