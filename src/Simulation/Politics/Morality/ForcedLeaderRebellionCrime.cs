/*
 * Builds the crime moral act for driving a character into rebellion, with strengths derived from
 * LeaderRebellionCrime.BaseStrength. The act holds a base rule, an optional championing rule from
 * a supplied claim and a kinship rule. The dictionary overload reads a "Claim" entry and never
 * marks a threat, while ThreatToActual renames threat outcomes to the actual name.
 */
using System;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Simulation.Claims;
using Telmetra.StarDynasties.Engine.Simulation.Kinship;
using Telmetra.StarDynasties.Engine.Simulation.Morality;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Morality
{
    class ForcedLeaderRebellionCrime : MoralActFactory
    {
        private readonly KinshipMoralRuleFactory KinshipMoralRuleFactory;
        public ForcedLeaderRebellionCrime(Game game)
            : base(game)
        {
            // BaseStrength + 2 is -6 + 2 = -4, the same value used for the base rule below.
            KinshipMoralRuleFactory = new KinshipMoralRuleFactory(Game, strengthIfCloseKin: LeaderRebellionCrime.BaseStrength + 2);
        }

        const string ThreatMoralActName = "Politics.ThreatenedForcedRulerRebellionCrime";
        const string ActualMoralActName = "Politics.ForcedRulerRebellionCrime";


        public override IEnumerable<MoralAct> GetMoralActs(Character actor, Character targetCharacter, Dictionary<string, object> parameterDictionary)
        {
            object claimObject = null;
            if (parameterDictionary != null)
            {
                parameterDictionary.TryGetValue("Claim", out claimObject);
            }
            // An entry that is not a Claim becomes null, which skips the claim rule.
            return GetMoralActs(actor, targetCharacter, claimObject as Claim, false);
        }

        public IEnumerable<MoralAct> GetMoralActs(Character actor, Character targetCharacter, Claim claim, bool isThreat = false)
        {
            var ma = new MoralAct(Game, isThreat ? ThreatMoralActName : ActualMoralActName, MoralActType.Crime, actor, targetCharacter);
            ma.AddMoralRule(new MoralRule(Game, name: "Politics.DoNotDriveToRebellionMoralRule", strength: LeaderRebellionCrime.BaseStrength + 2));
            // The claim adds its CrimeMitigationStrength as a separate rule, whoever controls the
            // claim.
            if (claim != null)
            {
                //My claim mitigates the crime
                ma.AddMoralRule(new MoralRule(Game, "Claims.ChampioningClaimMoralRule", claim.CrimeMitigationStrength));
            }


            this.KinshipMoralRuleFactory.ApplyIfRelevant(ma, null);
            return ma.Yield();
        }

        /// <summary>
        /// Both wrappers forward isThreat, so callers choose whether a threat or an actual act is
        /// produced.
        /// </summary>
        public IEnumerable<MoralActOutcome> GetOutcomes(Character actor, Character targetCharacter, Claim claim, bool isThreat = false)
        {
            return MoralityDom.GetOutcomes(GetMoralActs(actor, targetCharacter, claim, isThreat));
        }

        public IEnumerable<MoralActOutcome> TriggerMoralActs(EventUpdate update, Character actor, Character targetCharacter, Claim claim, bool isThreat = false)
        {
            return MoralityDom.TriggerMoralActs(update, GetMoralActs(actor, targetCharacter, claim, isThreat));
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
