/*
 * Chooses which crime's moral acts apply when one character demands a claim from another, based on
 * the demander's standing. The rank checks pick system, ruler or leader rebellion, or a
 * declaration of war between factions. GetOutcomes and TriggerMoralActs pass the same acts to
 * MoralityDom, either to get outcomes or to trigger them in an event update.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Telmetra.StarDynasties.Engine.Claims;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Morality;
using Telmetra.StarDynasties.Engine.Simulation.Politics;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Wars;

namespace Telmetra.StarDynasties.Engine.Simulation.Claims.Morality
{
	internal class DemandMoralActFactory : MoralActFactory
	{
		private readonly CoreDom CoreDom;

		private readonly PoliticsDom PoliticsDom;

		private readonly WarDom WarDom;

		public DemandMoralActFactory(Game game)
			: base(game)
		{
			CoreDom = Game.Domains.Get<CoreDom>();
			PoliticsDom = Game.Domains.Get<PoliticsDom>();
			WarDom = Game.Domains.Get<WarDom>();
		}

		public override IEnumerable<MoralAct> GetMoralActs(Character actor, Character targetCharacter, Dictionary<string, object> parameterDictionary = null)
		{
			object value = null;
			// A missing dictionary, or a value under "Claim" that is not a Claim, yields a null
			// claim.
			parameterDictionary?.TryGetValue("Claim", out value);
			return GetMoralActs(actor, targetCharacter, value as Claim);
		}

		public IEnumerable<MoralAct> GetMoralActs(Character demandingCharacter, Character refusingCharacter, Claim claim)
		{
			// Resolved up front because every rebellion branch targets the refusing character's
			// legal head rather than the refusing character.
			Character legalHead = refusingCharacter.GetLegalHead();
			// Non-heads get no acts. Heads that are not rulers get the system rebellion acts, and
			// rulers that are not leaders get the ruler rebellion acts.
			if (demandingCharacter.IsHead())
			{
				if (demandingCharacter.IsRuler())
				{
					if (demandingCharacter.IsLeader())
					{
						// A master-vassal link in either direction makes the demand a leader
						// rebellion: the plain crime when the refusing character is an archon, the
						// forced variant otherwise.
						if (CoreDom.Traversal.IsEitherMasterOfOther(demandingCharacter, refusingCharacter))
						{
							if (refusingCharacter.IsArchon())
							{
								return PoliticsDom.LeaderRebellion.LeaderRebellionCrime.GetMoralActs(demandingCharacter, legalHead, claim, true);
							}
							return PoliticsDom.LeaderRebellion.ForcedLeaderRebellionCrime.GetMoralActs(demandingCharacter, legalHead, claim, true);
						}
						Faction demandingFaction = demandingCharacter.GetFaction();
						Faction refusingFaction = refusingCharacter.GetFaction();
						// If the factions are already at war, control falls through to the empty
						// result, so an open war adds no further acts.
						if (!WarDom.AreAtWar(demandingFaction, refusingFaction))
						{
							// The factions, not the characters, are passed here, with null for the
							// third argument.
							return WarDom.DeclareWarCrime.GetMoralActs(demandingFaction, refusingFaction, null, claim, true);
						}
					}
					else
					{
						return PoliticsDom.RulerRebellion.RulerRebellionCrime.GetMoralActs(demandingCharacter, legalHead, claim, true);
					}
				}
				else
				{
					return PoliticsDom.SystemRebellion.SystemRebellionCrime.GetMoralActs(demandingCharacter, legalHead, claim, true);
				}
			}
			return Enumerable.Empty<MoralAct>();
		}

		public IEnumerable<MoralActOutcome> GetOutcomes(Character actor, Character targetCharacter, Claim claim)
		{
			return MoralityDom.GetOutcomes(GetMoralActs(actor, targetCharacter, claim));
		}

		public IEnumerable<MoralActOutcome> TriggerMoralActs(EventUpdate update, Character actor, Character targetCharacter, Claim claim)
		{
			// The act list and the false flag go to MoralityDom unchanged. GetOutcomes builds the
			// same list without triggering it.
			return MoralityDom.TriggerMoralActs(update, GetMoralActs(actor, targetCharacter, claim), false);
		}
	}
}
