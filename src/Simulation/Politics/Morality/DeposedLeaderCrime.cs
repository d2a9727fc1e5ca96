/*
 * DeposedLeaderCrime builds one crime act for deposing a faction's legal leader, weighing it
 * against the legal leader's and replacement's leading claims. The typed overload can pick the
 * replacement itself, and an isThreat flag only swaps the act name. GetOutcomes asks MoralityDom
 * to evaluate the acts, while TriggerMoralActs hands them to MoralityDom with an EventUpdate.
 * ThreatToActual later renames outcomes that were built as a threat to the actual crime name.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Simulation.Claims;
using Telmetra.StarDynasties.Engine.Simulation.Claims.Components;
using Telmetra.StarDynasties.Engine.Simulation.Morality;
using Telmetra.StarDynasties.Engine.Simulation.Kinship;
using Telmetra.StarDynasties.Engine.Simulation.Claims.Morality;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Morality
{
	/// <summary>
	/// When a House Head or Archon unjustly deposes and replaces another Head or Archon, they become Guilty of Rebellion
	/// </summary>
	internal class DeposedLeaderCrime : MoralActFactory
	{
	    /// <summary>
	    /// Threat and actual acts share all rules and differ only in this name.
	    /// </summary>
	    private const string ThreatMoralActName = "Politics.ThreatenedDeposedLeaderCrime";
	    private const string ActualMoralActName = "Politics.DeposedLeaderCrime";
	    private PoliticsDom PoliticsDom;
	    private KinshipMoralRuleFactory KinshipMoralRuleFactory;

	    public DeposedLeaderCrime(Game game)
            : base(game)
		{
			this.PoliticsDom = this.Game.Domains.Get<PoliticsDom>();
			this.KinshipMoralRuleFactory = new KinshipMoralRuleFactory(this.Game, -4);
		}

	    public override IEnumerable<MoralAct> GetMoralActs(Character actor, Character targetCharacter, Dictionary<string, object> parameterDictionary)
	    {
	        // Only the key's presence counts; a "FindBestClaimant" entry holding false still turns
	        // the search on.
	        bool findBestClaimant = parameterDictionary != null && parameterDictionary.ContainsKey("FindBestClaimant");
            object foundClaimant = null;
            if(parameterDictionary != null)
                parameterDictionary.TryGetValue("Claimant", out foundClaimant);
            Character claimant = foundClaimant as Character;
            return this.GetMoralActs(actor, targetCharacter, claimant, findBestClaimant);
        }

        /// <summary>
        /// With findBestReplacement set, any chosenReplacement passed in is overwritten by the
        /// search result.
        /// </summary>
        public IEnumerable<MoralAct> GetMoralActs(Character actor, Character legalLeader, Character chosenReplacement = null, bool findBestReplacement = false, bool isThreat = false) {
			var faction = legalLeader.GetFaction();

			var legalLeaderClaims = legalLeader.Get<CharacterClaims>();
			// A legal leader without CharacterClaims yields a null claim for the rule below.
			var currentLeaderClaim = legalLeaderClaims == null ? null : legalLeaderClaims.GetLeadingClaim(faction);
		    if (findBestReplacement)
		    {
		        // The legal leader is passed as the exclusion sequence, and the candidate with the
		        // highest leading claim strength, compared as an int, is chosen.
		        chosenReplacement = this.PoliticsDom.Head.AppointHead.GetCharactersThatCanBeAppointedToLeader(actor, faction, legalLeader.Yield())
                    .MaxObject(c => (int)c.Get<CharacterClaims>().GetLeadingClaimStrength(faction));
		    }
			LeadingClaim chosenReplacementClaim = null;
			if (chosenReplacement != null)
			    chosenReplacementClaim = chosenReplacement.Get<CharacterClaims>().GetLeadingClaim(faction);

			var moralAct = new MoralAct(this.Game, isThreat ? ThreatMoralActName : ActualMoralActName, MoralActType.Crime, actor, legalLeader);
			moralAct.AddMoralRule(new MoralRule(this.Game, "Politics.DoNotDeposeLeaderMoralRule", -4));
			// The -3 claim rule sits beside the -4 base rule; with no replacement its second claim
			// is null.
			moralAct.AddMoralRule(new ClaimMitigatedMoralRule(this.Game, -3, currentLeaderClaim, chosenReplacementClaim));
			this.KinshipMoralRuleFactory.ApplyIfRelevant(moralAct, null);
			return moralAct.Yield();
		}

		/// <summary>
		/// isThreat is not passed, so these outcomes always use the actual act name.
		/// </summary>
		public IEnumerable<MoralActOutcome> GetOutcomes(Character actor, Character legalRuler, Character chosenReplacement = null, bool findBestReplacement = false) {
			var morality = this.MoralityDom;
			var moralActs = this.GetMoralActs(actor, legalRuler, chosenReplacement, findBestReplacement);
			var outcomes = morality.GetOutcomes(moralActs);
			return outcomes;
		}

		/// <summary>
		/// Same construction as GetOutcomes, but the acts are triggered through MoralityDom under
		/// the given update.
		/// </summary>
		public IEnumerable<MoralActOutcome> TriggerMoralActs(EventUpdate update, Character actor, Character legalRuler, Character chosenReplacement = null, bool findBestReplacement = false) {
			var morality = this.MoralityDom;
			var moralActs = this.GetMoralActs(actor, legalRuler, chosenReplacement, findBestReplacement);
			return morality.TriggerMoralActs(update, moralActs);
		}

		/// <summary>
		/// Changes names in place on the given outcomes; outcomes with any other name are left as
		/// they are.
		/// </summary>
		public void ThreatToActual(IEnumerable<MoralActOutcome> outcomes) {
			foreach (var outcome in outcomes) {
				if (outcome.Name == ThreatMoralActName) {
					outcome.Name = ActualMoralActName;
				}
			}
		}
	}
}
