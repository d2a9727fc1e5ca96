/*
 * Builds the crime moral act for deposing a legal ruler, so the morality system can preview or
 * apply it. The core GetMoralActs puts onto one act a base -2 rule, a claim comparison between the
 * ruler's ruling claim and the replacement's, an optional just-conquered exception and a kinship
 * rule. The dictionary overload, GetOutcomes and TriggerMoralActs all route into it. Threat acts
 * carry a separate name that ThreatToActual can later rewrite to the actual crime name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Simulation.Claims;
using Telmetra.StarDynasties.Engine.Simulation.Claims.Morality;
using Telmetra.StarDynasties.Engine.Simulation.Claims.Components;
using Telmetra.StarDynasties.Engine.Simulation.Kinship;
using Telmetra.StarDynasties.Engine.Simulation.Morality;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Morality
{
    /// <summary>
    /// When a ruler is deposed in favor of someone else
    /// </summary>
    class DeposedRulerCrime : MoralActFactory
    {
        private PoliticsDom PoliticsDom;
        private KinshipMoralRuleFactory KinshipMoralRuleFactory;
        public DeposedRulerCrime(Game game)
            : base(game)
        {
            PoliticsDom = Game.Domains.Get<PoliticsDom>();
            // The kinship rule applied to each act is built with a close-kin strength of -2.
            this.KinshipMoralRuleFactory = new KinshipMoralRuleFactory(Game, strengthIfCloseKin: -2);
        }
                
        /// <summary>
        /// Scratch lists reused by the best-claimant search; both are cleared after each use, so
        /// later calls start empty.
        /// </summary>
        List<Character> CharacterBufferSmall = new List<Character>(4);
        List<Character> CharacterBufferLarge = new List<Character>(256);

        const string ThreatMoralActName = "Politics.ThreatenedRulerRebellionCrime";
        const string ActualMoralActName = "Politics.DeposedRulerCrime";

        public override IEnumerable<MoralAct> GetMoralActs(Character actor, Character targetCharacter, Dictionary<string, object> parameterDictionary)
        {
            // Only the presence of these keys matters and their values are ignored. A Claimant
            // entry that is not a Character becomes null.
            bool justBeenConquered = parameterDictionary != null && parameterDictionary.ContainsKey("JustBeenConquered");
            bool findBestReplacement = parameterDictionary != null && parameterDictionary.ContainsKey("FindBestClaimant");

            object claimantObject = null;
            if (parameterDictionary != null)
            {
                parameterDictionary.TryGetValue("Claimant", out claimantObject);
            }
            var claimant = claimantObject as Character;
            return this.GetMoralActs(actor, targetCharacter, claimant, justBeenConquered, findBestReplacement);
        }

        /// <summary>
        /// Produces moral acts from rebel = actor to targetCharacter = ruler to be deposed about the crime of deposing them.
        /// </summary>
        public IEnumerable<MoralAct> GetMoralActs(Character actor, Character legalRuler, Character chosenReplacement = null, bool justBeenConquered = false, bool findBestReplacement = false, bool isThreat = false)
        {
            // Without a ruler there is nothing to depose, so no act is produced.
            if (legalRuler == null) return MemoryHelper.EmptyList<MoralAct>();

            var legalRuledSystem = legalRuler.GetHomeSystem();
            var legalRulerClaims = legalRuler.Get<CharacterClaims>();
            var legalClaim = legalRulerClaims == null ? null : legalRulerClaims.GetRulingClaim(legalRuledSystem);

            // Gathers every character that could be appointed to the ruler's home system, passing
            // the current ruler in the small buffer. It picks the one with the strongest ruling
            // claim, truncated to int, and this overrides any chosenReplacement passed in.
            if (findBestReplacement)
            {
                CharacterBufferSmall.Add(legalRuler);
                PoliticsDom.Head.AppointHead.AppendCharactersThatCanBeAppointedToRuler(actor, legalRuledSystem, CharacterBufferSmall,
                    CharacterBufferLarge);
                CharacterBufferSmall.Clear();
                chosenReplacement = CharacterBufferLarge.MaxObject(c => (int) c.Get<CharacterClaims>().GetRulingClaimStrength(legalRuledSystem));
                CharacterBufferLarge.Clear();
            }
            Claim replacementClaim = null;
            if (chosenReplacement != null)
            {
                replacementClaim = chosenReplacement.Get<CharacterClaims>().GetRulingClaim(legalRuledSystem);
            }

            var ma = new MoralAct(Game, isThreat ? ThreatMoralActName : ActualMoralActName, MoralActType.Crime, actor, legalRuler);
            ma.AddMoralRule(new MoralRule(Game, "Politics.DoNotDeposeMoralRule", strength: -2));
            // The claim comparison can mitigate at most -1 of the crime; with no replacement, the
            // contesting claim is null.
            ma.AddMoralRule(new ClaimMitigatedMoralRule(Game, maxMitigatableStrength: -1, defendingClaim: legalClaim, contestingClaim: replacementClaim));

            if (justBeenConquered)
            {
                // Being freshly conquered softens the act by +1.
                ma.AddMoralRule(new MoralRule(Game, "Politics.JustConqueredExceptionMoralRule", 1));
            }

            this.KinshipMoralRuleFactory.ApplyIfRelevant(ma, null);
            return ma.Yield();
        }

        /// <summary>
        /// GetOutcomes and TriggerMoralActs never pass isThreat, so they always produce the actual
        /// crime name.
        /// </summary>
        public IEnumerable<MoralActOutcome> GetOutcomes(Character actor, Character legalRuler, Character chosenReplacement = null, bool justBeenConquered = false, bool findBestReplacement = false)
        {
            return MoralityDom.GetOutcomes(GetMoralActs(actor, legalRuler, chosenReplacement, justBeenConquered, findBestReplacement));
        }

        public IEnumerable<MoralActOutcome> TriggerMoralActs(EventUpdate update, Character actor, Character legalRuler, Character chosenReplacement = null, bool justBeenConquered = false, bool findBestReplacement = false)
        {
            return MoralityDom.TriggerMoralActs(update, GetMoralActs(actor, legalRuler, chosenReplacement, justBeenConquered, findBestReplacement));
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
