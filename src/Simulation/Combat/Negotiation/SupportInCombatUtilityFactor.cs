/*
 * Scores a character's gain from a supporting house joining a fleet in combat. The score is a
 * utility at the win probability with support minus the same utility at the probability without
 * it. Plan and SupportingHouse are stored by AddToForSupportedCharacter, which must run before
 * GetValue. A later call on the same instance replaces both.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Simulation.Combat.CombatResolution;
using Telmetra.StarDynasties.Engine.Simulation.Combat.Logic;
using Telmetra.StarDynasties.Engine.Simulation.Negotiation.Utility;
using Telmetra.StarDynasties.Engine.Simulation.Politics;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Simulation.Combat.Negotiation
{
    internal class SupportInCombatUtilityFactor : UtilityFactor
    {
        private readonly CombatDom CombatDom;
        private readonly PoliticsDom PoliticsDom;
        /// <summary>
        /// Null until AddToForSupportedCharacter is called, so GetValue would fail on an unprepared
        /// instance.
        /// </summary>
        private CombatPlanForSide Plan;
        private House SupportingHouse;

        private static readonly float[] HomeSystemPWCMapFrom = PrototypicalUtility.HomeSystemPWCMapFrom;
        private static readonly float[] HomeSystemPWCMapTo = PrototypicalUtility.HomeSystemPWCMapTo;

        public SupportInCombatUtilityFactor(Game game) : base(game, "Support in Combat"){
            CombatDom = Game.Domains.Get<CombatDom>();
            PoliticsDom = Game.Domains.Get<PoliticsDom>();
        }

        public override float GetValue(Character character) {
            // Only strength the fleet calculates as relevant to the supporter's home system
            // counts. If that strength is zero, support adds nothing and the score is 0.
            var supportingForce = Plan.Fleet.CalculateRelevantStrength(SupportingHouse.HomeSystem, null);
            if (supportingForce == Military.FleetStrength.Zero) {
                return 0;
            }
            var enemyForce = Plan.OpponentFleet.ProjectedStrength;
            var ownHouseAloneStrength = Plan.Fleet.ProjectedStrength;
            var ownHouseAloneStrengthPlusSupporting = ownHouseAloneStrength + supportingForce;
            var probOfWinAlone = CombatPrediction.EstimateProbWinCombat(ownHouseAloneStrength, enemyForce);
            var probPlusSupport = CombatPrediction.EstimateProbWinCombat(ownHouseAloneStrengthPlusSupporting, enemyForce);

            // Fighting at the character's home system maps both probabilities through the shared
            // home-system tables, clamped, before subtracting. This case also takes precedence
            // over the attacker check below.
            if (Plan.Fleet.Location == character.GetHomeSystem()){
                return (ExtraMath.LinearMapClamp(probPlusSupport, HomeSystemPWCMapFrom, HomeSystemPWCMapTo) - ExtraMath.LinearMapClamp(probOfWinAlone, HomeSystemPWCMapFrom, HomeSystemPWCMapTo));
            }
            // On attack the take-system utility gain is scaled: a non-leader gets 0.25, so 8 with
            // support and 4 alone gives 0.25 * (8 - 4) = 1. Leaders of vassal factions are further
            // multiplied by their income penalty.
            if (Plan.IsAttacker){
                float PersonalismFactor;
                var VassalRageFactor = 1.0f;
                if (character.IsLeader()){
                    PersonalismFactor = 1;
                    if (character.GetFaction().IsVassalFaction()) {
                        VassalRageFactor = PoliticsDom.VassalLimitUtilityFactor.GetIncomePenaltyUnmasked(character);
                    }
                }
                else{
                    PersonalismFactor = 0.25f;
                }
                return PersonalismFactor * VassalRageFactor * (PoliticsDom.TakeSystemOpportunityUtility.GetUtilityFromUnmaskedOnAttack(character, Plan.Fleet.Location, probPlusSupport) - PoliticsDom.TakeSystemOpportunityUtility.GetUtilityFromUnmaskedOnAttack(character, Plan.Fleet.Location, probOfWinAlone));
            }
            // Defending a system that is not the character's home uses the ownership utility
            // difference, unscaled.
            return PoliticsDom.SystemOwnershipUtility.GetUtilityFromUnmasked(character, Plan.Fleet.Location, probPlusSupport) - PoliticsDom.SystemOwnershipUtility.GetUtilityFromUnmasked(character, Plan.Fleet.Location, probOfWinAlone);
        }

        public void AddToForSupportedCharacter(IList<IUtilityFactor> factorList, CombatPlanForSide plan, House supportingHouse){
            Plan = plan;
            SupportingHouse = supportingHouse;
            factorList.Add(this);
        }
    }
}
