using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.OpinionSys.FlagEffects
{
    /// <summary>
    /// Gives an opinion towards the targetCharacter
    /// </summary>
    internal class FromOpinionFlagEffect : OpinionFlagEffect<OpinionFlagEffectConfig>
    {
        [PersistableField]
        private Character SourceCharacter;

        public static FromOpinionFlagEffect Get(
            Game game,
            string configName,
            Entity entity,
            Character sourceCharacter)
        {
            // No pool size is given here, unlike the ruler-leader effect.
            FromOpinionFlagEffect instance = Get<FromOpinionFlagEffect>(() => new FromOpinionFlagEffect());

            instance.InitializeOpinionFlagEffect(game, configName, entity);
            instance.SourceCharacter = sourceCharacter;

            return instance;
        }

        private FromOpinionFlagEffect()
        {
        }

        protected override void OnRelease()
        {
            base.OnRelease();

            SourceCharacter = null;
        }

        public override LazyText GetDescription()
        {
            return LazyText.Get(
                "<cv>" +
                    (Config.Amount > 0 ? "+" : "") +
                    (Config.Amount * 100).ToString("n0") +
                    "</cv> to ",
                SourceCharacter, "'s opinion towards ");
        }

        /// <summary>
        /// Applies to any target whose entity holds this effect; only the source is checked.
        /// </summary>
        public override bool IsApplicableTo(Character sourceCharacter, Character targetCharacter)
        {
            return SourceCharacter == sourceCharacter;
        }

        public override float GetApproval(Character sourceCharacter, Character targetCharacter)
        {
            return Config.Amount;
        }

        public override LazyText GetApprovalDescription()
        {
            // Only SourceCharacter is given as context here, although the editor help text also
            // names TargetCharacter.
            return Game.ParsingManager.AppendParsedText(
                Config.DescriptionScript,
                "SourceCharacter",
                SourceCharacter,
                null);
        }

        public override float GetGeneralApproval()
        {
            return 0;
        }
    }
}
