/*
 * Builds the crime moral act for leading a star system's rebellion against its legal ruler, with a
 * base severity chosen by the ruler's rank. The act then gets a claim rule and a kinship rule. The
 * claim rule comes from the supplied claim or, without one, from comparing the rebel house's and
 * the ruling house's claims on the rebel's home system. The act names are public so other code can
 * recognize these outcomes, and ThreatToActual renames threat outcomes to the actual name.
 */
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
    class SystemRebellionCrime : MoralActFactory
    {
        private readonly KinshipMoralRuleFactory KinshipMoralRuleFactory;
        public SystemRebellionCrime(Game game)
            : base(game)
        {
            // The kinship strength is computed per act: -2 when the target is a leader, -1
            // otherwise.
            this.KinshipMoralRuleFactory = new KinshipMoralRuleFactory(Game, (a, t, d) => t.IsLeader() ? -2 : -1, 0);
        }

        public const string ThreatMoralActName = "Politics.ThreatenedSystemRebellionCrime";
        public const string ActualMoralActName = "Politics.LedSystemRebellionCrime";

        public override IEnumerable<MoralAct> GetMoralActs(Character actor, Character targetCharacter, Dictionary<string, object> parameterDictionary)
        {
            object claimObject = null;
            if (parameterDictionary != null)
            {
                parameterDictionary.TryGetValue("Claim", out claimObject);
            }
            return GetMoralActs(actor, targetCharacter, claimObject as Claim, false);
        }

        public IEnumerable<MoralAct> GetMoralActs(Character currentRebel, Character legalRuler, Claim claim, bool isThreat = false)
        {
            var ma = new MoralAct(Game, isThreat ? ThreatMoralActName : ActualMoralActName, MoralActType.Crime, currentRebel, legalRuler);

            // Archon leaders give -6, other leaders -4, and non-leaders -2.
            var @base = legalRuler.IsLeader() ? (legalRuler.IsArchon() ? -6 : -4) : -2;
            ma.AddMoralRule(new MoralRule(Game, "Politics.DoNotSysRebelMoralRule", strength: @base));


            // Without a supplied claim, the rebel house legal head's claim on that house's home
            // system is weighed against the claim of the system's ruling house legal head.
            // Mitigation is capped at the base strength, and a missing claims component yields a
            // null claim.
            if (claim == null)
            {
                //Calculate the difference between the raising claim and the ruling claim.
                var currentRebelRealm = currentRebel.House;
                var system = currentRebelRealm.HomeSystem;
                var legalRealm = system.RulingHouse;

                var raisingClaims = currentRebelRealm.LegalHead.Get<CharacterClaims>();
                claim = raisingClaims == null ? null : raisingClaims.GetRulingClaim(system);
                var rulingClaims = legalRealm.LegalHead.Get<CharacterClaims>();
                var rulingClaim = rulingClaims == null ? null : rulingClaims.GetRulingClaim(system);

                ma.AddMoralRule(new ClaimMitigatedMoralRule(Game, maxMitigatableStrength: @base, defendingClaim: rulingClaim, contestingClaim: claim));
            }
            else
            {
                // A supplied claim caps the mitigation at its negated CrimeMitigationStrength,
                // regardless of the ruler's rank; for example, a strength of 3 gives -3.
                ma.AddMoralRule(new ClaimMitigatedMoralRule(Game, maxMitigatableStrength: (-1)*claim.CrimeMitigationStrength, contestingClaim: claim));
            }

            this.KinshipMoralRuleFactory.ApplyIfRelevant(ma, null);
            return ma.Yield();
        }

        /// <summary>
        /// Convert all the threat moral acts to actual moral acts
        /// </summary>
        public void ThreatToActual(IEnumerable<MoralActOutcome> threatOutcomes)
        {
            foreach (var outcome in threatOutcomes)
            {
                if (outcome.Name == ThreatMoralActName)
                {
                    outcome.Name = ActualMoralActName;
                }
            }
        }
    }
}
