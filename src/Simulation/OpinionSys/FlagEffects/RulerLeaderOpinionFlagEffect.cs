/*
 * Implements the opinion flag effect that changes, by a fixed amount, how the ruler of one star
 * system regards the leader of one faction. Get initialises an instance with the faction as its
 * entity. The effect therefore sits in the faction's component, and OpinionFlagApprovalManager
 * finds it through the target's faction. The star system is kept in a separately persisted field.
 */
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.OpinionSys.FlagEffects
{
    /// <summary>
    /// Gives an opinion from a star system's ruler to a faction's leader.
    /// </summary>
    internal class RulerLeaderOpinionFlagEffect : OpinionFlagEffect<OpinionFlagEffectConfig>
    {
        [PersistableField]
        private StarSystem StarSystem;

        public static RulerLeaderOpinionFlagEffect Get(
            Game game,
            string configName,
            StarSystem starSystem,
            Faction faction)
        {
            RulerLeaderOpinionFlagEffect instance =
                Get<RulerLeaderOpinionFlagEffect>(
                    () => new RulerLeaderOpinionFlagEffect(), 128);

            // The faction becomes Entity, which is why the Faction property below is just Entity
            // cast back.
            instance.InitializeOpinionFlagEffect(game, configName, faction);
            instance.StarSystem = starSystem;

            return instance;
        }

        private Faction Faction => Entity as Faction;

        private RulerLeaderOpinionFlagEffect()
        {
        }

        protected override void OnRelease()
        {
            base.OnRelease();

            StarSystem = null;
        }

        /// <summary>
        /// These overrides replace the base class's recalculation of all reverse approvals on the
        /// faction. They recalculate only the single ruler-to-leader relationship.
        /// </summary>
        protected override void OnAdded()
        {
            RecalculateApproval();
        }

        protected override void OnRemoved()
        {
            RecalculateApproval();
        }

        public override LazyText GetDescription()
        {
            // Example: an Amount of 0.2 is shown as +20, -0.1 as -10 and 0 as 0, rounded to whole
            // numbers.
            return LazyText.Get(
                "<cv>" +
                    (Config.Amount > 0 ? "+" : "") +
                    (Config.Amount * 100).ToString("n0") +
                    "</cv> to ",
                StarSystem, "'s ruler's opinion of ",
                Faction, "'s leader");
        }

        /// <summary>
        /// Both sides are checked against current state at call time, so the effect applies to
        /// whoever rules the system and leads the faction at that moment.
        /// </summary>
        public override bool IsApplicableTo(Character sourceCharacter, Character targetCharacter)
        {
            return
                sourceCharacter.IsCurrent() &&
                sourceCharacter.IsRuler() &&
                sourceCharacter.GetHomeSystem() == StarSystem &&
                targetCharacter.IsCurrent() &&
                targetCharacter.IsLeader() &&
                targetCharacter.GetFaction() == Faction;
        }

        public override float GetApproval(Character sourceCharacter, Character targetCharacter)
        {
            return Config.Amount;
        }

        public override LazyText GetApprovalDescription()
        {
            return Game.ParsingManager.AppendParsedText(
                Config.DescriptionScript,
                "StarSystem",
                StarSystem,
                "Faction",
                Faction,
                null);
        }

        /// <summary>
        /// It adds nothing to general opinion, since it concerns only one ruler and one leader.
        /// </summary>
        public override float GetGeneralApproval()
        {
            return 0;
        }

        private void RecalculateApproval()
        {
            Character leader = Faction.GetCurrentLeader();

            if (leader != null)
            {
                Character ruler = StarSystem.GetCurrentRuler();

                if (ruler != null)
                {
                    ruler.GetRelationship(leader).RecalculateApproval();
                }
            }
        }
    }
}
