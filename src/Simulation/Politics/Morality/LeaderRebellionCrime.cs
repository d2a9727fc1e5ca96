using System;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Simulation.Claims;
using Telmetra.StarDynasties.Engine.Simulation.Claims.Components;
using Telmetra.StarDynasties.Engine.Simulation.Claims.Morality;
using Telmetra.StarDynasties.Engine.Simulation.Kinship;
using Telmetra.StarDynasties.Engine.Simulation.Morality;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Morality
{
    class LeaderRebellionCrime : MoralActFactory
    {
        /// <summary>
        /// Shared by ForcedLeaderRebellionCrime, so changing it also shifts that crime.
        /// </summary>
        public const int BaseStrength = -6;

        private readonly KinshipMoralRuleFactory KinshipMoralRuleFactory;
        public LeaderRebellionCrime(Game game)
            : base(game)
        {
            KinshipMoralRuleFactory = new KinshipMoralRuleFactory(Game, strengthIfCloseKin: BaseStrength);
        }

        /// <summary>
        /// Shares the threat name with RulerRebellionCrime and DeposedRulerCrime, so ThreatToActual
        /// here also renames their threat outcomes.
        /// </summary>
        const string ThreatMoralActName = "Politics.ThreatenedRulerRebellionCrime";
        const string ActualMoralActName = "Politics.RulerRebellionCrime";

        public override IEnumerable<MoralAct> GetMoralActs(Character actor, Character targetCharacter, Dictionary<string, object> parameterDictionary)
        {
            object claimObject = null;
            if (parameterDictionary != null)
            {
                parameterDictionary.TryGetValue("Claim", out claimObject);
            }
            // Entries that are missing or not a Claim count as no claim; this path never produces
            // a threat.
            return GetMoralActs(actor, targetCharacter, claimObject as Claim, false);
        }

        public IEnumerable<MoralAct> GetMoralActs(Character currentRebellingLeader, Character legalArchon, Claim claim, bool isThreat = false)
        {
            var ma = new MoralAct(Game, isThreat ? ThreatMoralActName : ActualMoralActName, MoralActType.Crime, currentRebellingLeader, legalArchon);

            //The compelling reasons virtually nullify this rule if its strong enough.
            ma.AddMoralRule(new MoralRule(Game, "Politics.DoNotRebelMoralRule", strength: BaseStrength));
            if (claim != null)
            {
                //My claim mitigates the crime
                if (claim.ClaimantController == currentRebellingLeader)
                {
                    //This is my claim, I can only be forgiven to the extent my legitimacy is deserved
                    ma.AddMoralRule(new ClaimMitigatedMoralRule(Game, maxMitigatableStrength: BaseStrength, contestingClaim: claim));
                }
                else
                {
                    //This is someone elses claim, I only get the normal amount of crime for what I'm about to do, and they get to mitigate it
                    ma.AddMoralRule(new MoralRule(Game, "Claims.ChampioningClaimMoralRule", claim.CrimeMitigationStrength));
                }
            }
            else
            {
                //Automatically mitigate the crime by the amount my master would have if they had a mastered claim on me
                ma.AddMoralRule(new ClaimMitigatedMoralRule(Game, maxMitigatableStrength: BaseStrength + 2, contestingClaim: legalArchon.GetFaction().Get<FactionClaims>().GetMasterAsMasterClaim(currentRebellingLeader.GetFaction())));
            }


            // Kinship is applied last, after all claim rules are in place.
            this.KinshipMoralRuleFactory.ApplyIfRelevant(ma, null);
            return ma.Yield();
        }

        public IEnumerable<MoralActOutcome> GetOutcomes(Character currentRebellingLeader, Character legalArchon, Claim claim, bool isThreat = false)
        {
            return MoralityDom.GetOutcomes(GetMoralActs(currentRebellingLeader, legalArchon, claim, isThreat));
        }

        public IEnumerable<MoralActOutcome> TriggerMoralActs(EventUpdate update, Character currentRebellingLeader, Character legalArchon, Claim claim, bool isThreat = false)
        {
            return MoralityDom.TriggerMoralActs(update, GetMoralActs(currentRebellingLeader, legalArchon, claim, isThreat));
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
