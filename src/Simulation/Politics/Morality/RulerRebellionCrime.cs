/*
 * Builds the crime moral act for a ruler rebelling against their archon, with outcomes that can be
 * previewed or applied through the morality system. The core GetMoralActs always targets the legal
 * head of the given leader and adds a base -4 rule, a claim rule that depends on who controls the
 * claim, and a kinship rule. Its act names match those of LeaderRebellionCrime, so ThreatToActual
 * on either class renames outcomes produced by both.
 */
using System;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Simulation.Claims;
using Telmetra.StarDynasties.Engine.Simulation.Claims.Morality;
using Telmetra.StarDynasties.Engine.Simulation.Kinship;
using Telmetra.StarDynasties.Engine.Simulation.Morality;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Scripts;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Morality
{
    class RulerRebellionCrime : MoralActFactory
    {
        private readonly RulerRebellionEvent RulerRebellion;
        private readonly KinshipMoralRuleFactory KinshipMoralRuleFactory;
        /// <summary>
        /// The rebellion event is used only to look up a rebel's personal claim when no claim is
        /// supplied.
        /// </summary>
        public RulerRebellionCrime(Game game, RulerRebellionEvent rulerRebellion) : base(game)
        {
            this.RulerRebellion = rulerRebellion;
            this.KinshipMoralRuleFactory = new KinshipMoralRuleFactory(Game, strengthIfCloseKin: -4);
        }

        const string ThreatMoralActName = "Politics.ThreatenedRulerRebellionCrime";
        const string ActualMoralActName = "Politics.RulerRebellionCrime";

        public override IEnumerable<MoralAct> GetMoralActs(Character actor, Character targetCharacter, Dictionary<string, object> parameterDictionary)
        {
            object claimObject = null;
            if (parameterDictionary != null)
            {
                parameterDictionary.TryGetValue("Claim", out claimObject);
            }
            // The dictionary overload reads only a "Claim" entry; a value of another type becomes
            // null and falls back to the personal claim.
            return GetMoralActs(actor, targetCharacter, claimObject as Claim, false);
        }

        public IEnumerable<MoralAct> GetMoralActs(Character currentRebellingRuler, Character eitherLeader, Claim claim, bool isThreat = false)
        {
            // The act's target is the legal head reached from whichever leader is passed in, not
            // that character directly.
            var legalArchon = eitherLeader.GetLegalHead();

            var ma = new MoralAct(Game, isThreat ? ThreatMoralActName : ActualMoralActName, MoralActType.Crime, currentRebellingRuler, legalArchon);
            ma.AddMoralRule(new MoralRule(Game, "Politics.DoNotRebelMoralRule", strength: -4));
            // With no claim given, the rebel's relevant personal claim is fetched and, if present,
            // handled like a supplied one.
            if (claim == null)
            {
                //If its a personal claim, it might still mitigate the crime, just not the loyalty
                claim = RulerRebellion.GetRelevantPersonalClaim(currentRebellingRuler);
            }

            if (claim != null)
            {
                //My claim mitigates the crime
                if (claim.ClaimantController == currentRebellingRuler)
                {
                    //This is my claim, I can only be forgiven to the extent my legitimacy is deserved
                    ma.AddMoralRule(new ClaimMitigatedMoralRule(Game, maxMitigatableStrength: -4, contestingClaim: claim));
                }
                else
                {
                    //This is someone elses claim, I only get the normal amount of crime for what I'm about to do, and they get to mitigate it
                    ma.AddMoralRule(new MoralRule(Game, "Claims.ChampioningClaimMoralRule", claim.CrimeMitigationStrength));
                }
            }

            this.KinshipMoralRuleFactory.ApplyIfRelevant(ma, null);
            return ma.Yield();
        }

        /// <summary>
        /// These wrappers always build the non-threat act; a threatened version is only reachable
        /// through GetMoralActs with isThreat set.
        /// </summary>
        public IEnumerable<MoralActOutcome> GetOutcomes(Character currentRebellingRuler, Character eitherLeader, Claim claim)
        {
            return MoralityDom.GetOutcomes(GetMoralActs(currentRebellingRuler, eitherLeader, claim, false));
        }

        public IEnumerable<MoralActOutcome> TriggerMoralActs(EventUpdate update, Character currentRebellingRuler, Character eitherLeader, Claim claim)
        {
            return MoralityDom.TriggerMoralActs(update, GetMoralActs(currentRebellingRuler, eitherLeader, claim, false));
        }

        /// <summary>
        /// Convert all the threat moral acts to actual moral acts
        /// </summary>
        public void ThreatToActual(IEnumerable<MoralActOutcome> outcomes)
        {
            foreach (var outcome in outcomes)
            {
                if (outcome.Name == ThreatMoralActName)
                {
                    outcome.Name = ActualMoralActName;
                }
            }
        }
    }
}
