/*
 * Builds and describes an opinion modifier that changes one character's opinion of one other
 * character by a configured amount. Get obtains an instance through
 * Memory.DisposablePooledObject.Get with a factory for new ones, initialises it with the game,
 * config name and target, then stores the source; the target is read back from the base Entity.
 * Approval applies only when both the queried source and target match, and the effect adds nothing
 * to general approval.
 */
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Text;
using System;

namespace Telmetra.StarDynasties.Engine.Simulation.OpinionSys.FlagEffects {
    internal partial class FromOpinionFlagEffect : OpinionFlagEffect<OpinionFlagEffectConfig> {
        public static FromOpinionFlagEffect Get(
            Game game,
            string configName,
            Character targetCharacter,
            Character sourceCharacter
        ) {
            FromOpinionFlagEffect result = Memory.DisposablePooledObject.Get<FromOpinionFlagEffect>(
                () => new FromOpinionFlagEffect(),
                128
            );
            result.InitializeOpinionFlagEffect(game, configName, targetCharacter);
            // The source is assigned on every Get, after initialisation, so an instance handed
            // back by the pool never keeps the source from its previous use.
            result.SourceCharacter = sourceCharacter;
            return result;
        }

        /// <summary>
        /// Cast with as, so this is null if the initialised Entity is not a Character.
        /// </summary>
        private Character TargetCharacter {
            get { return Entity as Character; }
        }

        /// <summary>
        /// Only the source is marked for persistence; the target is recovered from Entity.
        /// </summary>
        [PersistableField]
        private Character SourceCharacter;

        private FromOpinionFlagEffect() : base() { }

        public override LazyText GetDescription() {
            // Example: Amount 0.25 gives "<cv>+25</cv> to ", the source, "'s opinion of ", the
            // target; a negative amount gets its minus from ToString and zero gets no sign.
            return LazyText.Get(
                "<cv>" +
                (Config.Amount > 0 ? "+" : "") +
                (Config.Amount * 100.0f).ToString("n0") +
                "</cv> to ",
                SourceCharacter,
                "'s opinion of ",
                TargetCharacter
            );
        }

        public override bool IsApplicableTo(Character sourceCharacter, Character targetCharacter) {
            return SourceCharacter == sourceCharacter && TargetCharacter == targetCharacter;
        }

        /// <summary>
        /// The arguments are not checked here, so the pair filter lives only in IsApplicableTo.
        /// </summary>
        public override float GetApproval(Character sourceCharacter, Character targetCharacter) {
            return Config.Amount;
        }

        public override LazyText GetApprovalDescription() {
            return Game.ParsingManager.AppendParsedText(
                Config.DescriptionScript,
                "SourceCharacter", SourceCharacter, "TargetCharacter", TargetCharacter
            );
        }

        /// <summary>
        /// Zero keeps this pair-specific modifier out of general opinion.
        /// </summary>
        public override float GetGeneralApproval() {
            return 0;
        }
    }
}
