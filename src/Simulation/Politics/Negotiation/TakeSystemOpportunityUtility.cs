/*
 * Estimates how much a character gains by taking a star system from the faction that holds it, in
 * a masked form, a true-state form and an on-attack form. Each form starts from a system value
 * times 5 and then scales it by the attacker's PWC through LinearMapClamp, using the conquest
 * breakpoints shared with PrototypicalUtility. When the two factions are not at war, the masked
 * and true-state forms also apply peace-time cuts. The on-attack form skips those cuts and takes
 * the PWC from its caller. The class holds only domain references, so its methods keep no state
 * between calls.
 */
using log4net;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Military;
using Telmetra.StarDynasties.Engine.Simulation.Negotiation.Utility;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Wars;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Negotiation
{
    internal class TakeSystemOpportunityUtility
    {
        #region Constants & Enums

        private static readonly ILog Log = LogManager.GetLogger(typeof(TakeSystemOpportunityUtility));

        /// <summary>
        /// These fields refer to the same array objects as PrototypicalUtility, so changing an
        /// element changes both.
        /// </summary>
        public static readonly float[] ConquerPWCMapFrom = PrototypicalUtility.ConquerPWCMapFrom;
        public static readonly float[] ConquerPWCMapTo = PrototypicalUtility.ConquerPWCMapTo;
        /// <summary>
        /// Applied once whenever the factions are at peace, and a second time when the master check
        /// also holds.
        /// </summary>
        public const float AttackerAtPeacePWCMultiplier = 0.5f;

        #endregion

        #region Fields

        private readonly CoreDom CoreDom;
        private readonly MilitaryDom MilitaryDom;
        private readonly WarDom WarDom;
        private readonly KinshipDom KinshipDom;
        private readonly PoliticsDom PoliticsDom;

        #endregion

        #region Constructors

        public TakeSystemOpportunityUtility(Game game)
        {
            CoreDom = game.Domains.Get<CoreDom>();
            MilitaryDom = game.Domains.Get<MilitaryDom>();
            WarDom = game.Domains.Get<WarDom>();
            KinshipDom = game.Domains.Get<KinshipDom>();
            PoliticsDom = game.Domains.Get<PoliticsDom>();
        }

        #endregion

        #region Methods

        /// <remarks>
        /// WARNING : Remember to keep in sync with <see cref="GetUtilityFromUnmaskedOnAttack"/> and <see cref="GetPrototypicalUtility"/>.
        /// </remarks>
        public float GetUtilityFromMasked(Character character, StarSystem starSystem)
        {
            // The attacker is identified by the character's masked house and faction; the defender
            // by the system's masked faction, that faction's leading house and the house's current
            // head.
            House attackerRulingHouse = CoreDom.MaskedTraversal.GetHouse(character);
            Faction attackerFaction = CoreDom.MaskedTraversal.GetFaction(attackerRulingHouse);

            Faction defenderFaction = CoreDom.MaskedTraversal.GetFaction(starSystem);
            House defenderLeadingHouse = CoreDom.MaskedTraversal.GetLeadingHouse(defenderFaction);
            Character defenderCurrentHead = CoreDom.MaskedTraversal.GetCurrentHead(defenderLeadingHouse);

            // Example: infrastructure 4 gives 20, and a map value of 0.6 gives 12; at peace this
            // halves to 6, a kinship of 0.5 leaves 3, and the master case halves it again to 1.5.
            float utility = starSystem.Get<Telmetra.StarDynasties.Engine.EconomySys.StarEconomy>().MaskedInfrastructureLevel.Value * 5;
            float attackerPWC = MilitaryDom.Utility.CalculatePWCMasked(attackerRulingHouse, defenderLeadingHouse, starSystem);
            utility *= ExtraMath.LinearMapClamp(attackerPWC, ConquerPWCMapFrom, ConquerPWCMapTo);

            if (!WarDom.AreAtWarMasked(defenderFaction, attackerFaction))
            {
                utility *= AttackerAtPeacePWCMultiplier;

                // A kinship factor of 1 removes all of the value.
                utility *= (1 - KinshipDom.CalculateKinshipFactorMasked(character, defenderCurrentHead));

                // IsMaster is called with the defender's faction first and the attacker's second.
                if (CoreDom.MaskedTraversal.IsMaster(defenderFaction, attackerFaction))
                {
                    utility *= AttackerAtPeacePWCMultiplier;
                }
            }

            return utility;
        }

        /// <remarks>
        /// WARNING : Remember to keep in sync with <see cref="GetUtilityFromMasked"/> and <see cref="GetUtilityFromUnmaskedOnAttack"/>.
        /// </remarks>
        public float GetPrototypicalUtility(Character character, StarSystem starSystem)
        {
            // Reads the true wealth, as the rest of this true-state estimate reads the true state;
            // the masked method uses infrastructure instead.
            float utility = starSystem.Get<Telmetra.StarDynasties.Engine.EconomySys.StarEconomy>().GetBaseWealthGenerated() * 5;
            // The true-state PWC is taken between the attacker's house and the leading house of
            // the system's faction.
            float attackerPWC = MilitaryDom.Utility.CalculatePWC(character.House, starSystem.Faction.GetLeadingHouse(), starSystem);
            utility *= ExtraMath.LinearMapClamp(attackerPWC, ConquerPWCMapFrom, ConquerPWCMapTo);

            if (!WarDom.AreAtWar(starSystem.Faction, character.GetFaction()))
            {
                utility *= AttackerAtPeacePWCMultiplier;

                // Here kinship is measured against the system's current leader, while the masked
                // form uses the head of the defender's leading house.
                utility *= (1 - KinshipDom.CalculateKinshipFactor(character, starSystem.GetCurrentLeader()));

                if (CoreDom.Traversal.IsMaster(starSystem.Faction, character.GetFaction()))
                {
                    utility *= AttackerAtPeacePWCMultiplier;
                }
            }

            return utility;
        }

        /// <remarks>
        /// WARNING : Remember to keep in sync with <see cref="GetUtilityFromMasked"/> and <see cref="GetPrototypicalUtility"/>.
        /// </remarks>
        public float GetUtilityFromUnmaskedOnAttack(Character character, StarSystem starSystem, float attackerPWC)
        {
            // Uses the caller's PWC and applies no peace-time, kinship or master cuts, so the
            // result equals the true-state value before those steps.
            float utility = starSystem.Get<Telmetra.StarDynasties.Engine.EconomySys.StarEconomy>().GetBaseWealthGenerated() * 5;
            utility *= ExtraMath.LinearMapClamp(attackerPWC, ConquerPWCMapFrom, ConquerPWCMapTo);

            return utility;
        }

        #endregion
    }
}
