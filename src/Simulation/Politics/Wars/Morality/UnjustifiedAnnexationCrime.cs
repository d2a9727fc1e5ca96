/*
 * Produces the "shalt not" moral act for keeping a conquered star system, and offers a static test
 * for whether keeping it is unjustified. The act has a fixed -2 rule plus a claim-mitigated rule
 * built from the losing and keeping factions' owning claims on the system. The dictionary overload
 * reads StarSystem, KeepingFaction and LosingFaction and forwards them. If any of them is missing,
 * no act is yielded.
 */
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.Simulation.Claims;
using Telmetra.StarDynasties.Engine.Simulation.Claims.Components;
using Telmetra.StarDynasties.Engine.Simulation.Claims.Morality;
using Telmetra.StarDynasties.Engine.Simulation.Kinship;
using Telmetra.StarDynasties.Engine.Simulation.Morality;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Wars.Components;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Wars.Morality {
	internal class UnjustifiedAnnexationCrime : MoralActFactory {
		public UnjustifiedAnnexationCrime( Game game ) : base( game ) {
		}

		public IEnumerable<MoralAct> GetMoralActs( Character actor, StarSystem starSystem, Faction keepingFaction,
			Faction losingFaction ) {
			if (starSystem != null && losingFaction != null && keepingFaction != null) {

				// The act names no target character, since it concerns the system, not a victim.
				MoralAct act = new MoralAct(
					this.Game,
					"Politics.Wars.SystemConquered.UnjustifiedAnnexationShaltNot",
					MoralActType.ThouShaltNot,
					actor,
					null );
				act.AddMoralRule( new MoralRule( this.Game, "Politics.Wars.SystemConquered.UnjustifiedAnnexationShaltNotMoralRule",
					-2 ) );

				var losingClaim = losingFaction.Get<FactionClaims>().GetOwningClaim( starSystem );
				var keepingClaim = keepingFaction.Get<FactionClaims>().GetOwningClaim( starSystem );
				act.AddMoralRule( new ClaimMitigatedMoralRule( this.Game,
					-2,
					losingClaim,
					keepingClaim ) );

				yield return act;
			}
		}

		public override IEnumerable<MoralAct> GetMoralActs( Character actor, Character targetCharacter,
			Dictionary<string, object> parameterDictionary ) {
			object starSystemValue = null;
			parameterDictionary?.TryGetValue( "StarSystem", out starSystemValue );
			StarSystem starSystem = starSystemValue as StarSystem;

			object keepingFactionValue = null;
			parameterDictionary?.TryGetValue( "KeepingFaction", out keepingFactionValue );
			Faction keepingFaction = keepingFactionValue as Faction;

			object losingFactionValue = null;
			parameterDictionary?.TryGetValue( "LosingFaction", out losingFactionValue );
			Faction losingFaction = losingFactionValue as Faction;

			return this.GetMoralActs( actor, starSystem, keepingFaction, losingFaction );
		}

		public static bool IsUnjustified(
			Character actor,
			StarSystem starSystem,
			Faction keepingFaction,
			Faction losingFaction ) {
			
			var justified = false;
			// The actor must belong to a faction; every branch below reads that faction's
			// components.
			var actorFaction = actor.GetFaction();
			
			// Check to see if the actor had a valid casus belli based on claiming the system
			var acceptedWar = actorFaction.Get<FactionWars>().ExplicitWars
				.FirstOrDefault( w => w.ChampionedClaim is IClaimOnFaction warClaim
					&& warClaim.ClaimedFaction == losingFaction );
			
			// This test holds exactly when such a war was found. If the actor's own faction kept
			// the system, the keeping is justified. If another faction kept it, the next branch
			// marks it unjustified without looking at ordinary claims.
			if (acceptedWar?.ChampionedClaim is IClaimOnFaction claim
				&& claim.ClaimedFaction == losingFaction
				&& keepingFaction == actorFaction)  {
				justified = true;
			}
			else if (acceptedWar?.ChampionedClaim is IClaimOnFaction ufcClaim
			         && ufcClaim.ClaimedFaction == losingFaction) {
				// The claimed faction lost the system, but someone other than the actor kept it
				justified = false;
			}
			
			// Otherwise, check whether the actor had a claim
			else if (actorFaction.League == null || !actorFaction.IsMasterFaction()) {
				// Without such a war, an actor outside a league or not its master needs a nonzero
				// owning claim of its own on the system.
				justified = ( actorFaction.Get<FactionClaims>().GetOwningClaimStrength( starSystem ) != 0 );
			}
			// OR if the league had a valid claim
			else {
				// A league master is justified if any faction of its league holds a nonzero owning
				// claim on the system.
				justified = actorFaction.League.FactionList.Any(
					f => f.Get<FactionClaims>().GetOwningClaimStrength( starSystem ) != 0 );
			}
			
			return !justified;
		}
	}
}
