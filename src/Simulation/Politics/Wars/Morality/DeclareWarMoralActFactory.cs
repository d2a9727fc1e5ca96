/*
 * Builds the crime a faction leader commits by declaring war, or by threatening to when IsThreat
 * is set. The act gets a base penalty, an extra penalty for attacking a master faction, and
 * kinship and recent-vassal rules. It gains positive rules when the war supports a kin-led faction
 * or champions a claim. The Faction-based overloads use the attacker's current leader and the
 * defender's legal leader as the character pair. They pack the optional extras into the dictionary
 * the core overload reads. ThreatToActual relabels threat outcomes as the actual declaration
 * crime.
 */
using System;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Simulation.Claims;
using Telmetra.StarDynasties.Engine.Simulation.Claims.Morality;
using Telmetra.StarDynasties.Engine.Simulation.Kinship;
using Telmetra.StarDynasties.Engine.Simulation.Morality;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Wars.Components;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Wars.Morality {
	internal class DeclareWarMoralActFactory : MoralActFactory {
		private const string ThreatCrimeName = "Politics.Wars.ThreatenDeclareWarCrime";
		private const string ActualCrimeName = "Politics.Wars.DeclareWarCrime";

		private readonly KinshipDom KinshipDom;
		private readonly KinshipMoralRuleFactory KinshipMoralRuleFactory;
		private readonly WarOnRecentVassalRuleFactory WarOnRecentVassalRuleFactory;

		public DeclareWarMoralActFactory( Game game ) : base( game ) {
			this.KinshipDom = this.Game.Domains.Get<KinshipDom>();
			// Kinship penalty comes from a lambda giving -6 when the target character is an archon
			// and -4 otherwise.
			this.KinshipMoralRuleFactory = new KinshipMoralRuleFactory(
				this.Game,
				( e, t, d ) => t.IsArchon() ? -6 : -4,
				2 );
			this.WarOnRecentVassalRuleFactory = new WarOnRecentVassalRuleFactory( this.Game );
		}

		public override IEnumerable<MoralAct> GetMoralActs( Character actor, Character targetCharacter,
			Dictionary<string, object> parameterDictionary ) {
			object supportedFactionValue = null;
			// Every parameter is optional: a null dictionary or a missing key leaves the value
			// null, or false for IsThreat.
			parameterDictionary?.TryGetValue( "SupportedFaction", out supportedFactionValue );
			Faction supportedFaction = supportedFactionValue as Faction;
			object claimValue = null;
			parameterDictionary?.TryGetValue( "Claim", out claimValue );
			Claim claim = claimValue as Claim;

			object isThreatValue = null;
			parameterDictionary?.TryGetValue( "IsThreat", out isThreatValue );
			// When present, IsThreat must hold a bool for the cast to succeed.
			bool isThreat = isThreatValue != null && (bool)isThreatValue;

			Faction declaringFaction = actor.GetFaction();
			Faction defendingFaction = targetCharacter.GetFaction();
			// The defending faction's legal leader is used below to test whether a claim is being
			// exercised by the defender.
			Character defendingLeader = defendingFaction.GetLegalLeader();

			MoralAct act = new MoralAct(
				this.Game,
				isThreat ? ThreatCrimeName : ActualCrimeName,
				MoralActType.Crime,
				actor,
				targetCharacter );

			// Running sum of the fixed penalties, -4 or -6. It sizes the kin-support bonuses
			// below, and the kinship and recent-vassal rules do not change it.
			var totalMoralWeight = -4;

			act.AddMoralRule( new MoralRule( this.Game, "Politics.Wars.DoNotDeclareWarMoralRule",
				// Negative since it's a crime
				-4 ) );

			if (defendingFaction.IsMasterFaction()) {
				act.AddMoralRule( new MoralRule( this.Game, "Politics.Wars.DoNotDeclareWarOnLeagueMoralRule",
					-2 ) );
				totalMoralWeight += -2;
			}

			this.KinshipMoralRuleFactory.ApplyIfRelevant( act, null );
			this.WarOnRecentVassalRuleFactory.ApplyIfRelevant( act, null );

			var defendingFactionWars = supportedFaction?.Get<FactionWars>();
			// Applies only when the supported faction is itself defending from the target's
			// faction. The supported faction's leader then joins the act as a conspirator.
			if (supportedFaction != null && defendingFactionWars.IsDefendingFrom( defendingFaction )) {
				// If they're supporting the other faction, by definition it's not in defence of THEIR claim
				// apply lower rules, but around the same range
				var otherFactionLeader = supportedFaction.GetCurrentLeader();
				act.AddConspirator( otherFactionLeader );
				if (this.KinshipDom.AreCloseKin( act.Actor, otherFactionLeader )) {
					// Supporting close kin offsets the whole fixed penalty, e.g. +4 against a
					// total of -4.
					act.AddMoralRule(
				   new MoralRule(
					   this.Game,
					   "Politics.Wars.SupportingCloseKinMoralRule",
					   Math.Abs( totalMoralWeight ) ) );
				}

				// Each step to more distant kin earns 2 less. With total -4, normal kin gets 2 and
				// the distant value reaches 0 and is skipped. With -6, normal kin gets 4 and
				// distant kin gets 2.
				var declaringKinMoral = totalMoralWeight + 2;
				// The sign test stops the stepping once the value reaches zero or turns positive.
				if (declaringKinMoral != 0 && Math.Sign( declaringKinMoral ) == Math.Sign( totalMoralWeight )) {
					if (this.KinshipDom.AreNormalKin( act.Actor, otherFactionLeader )) {
						act.AddMoralRule(
						   new MoralRule(
							   this.Game,
							   "Politics.Wars.SupportingNormalKinMoralRule",
							   Math.Abs( declaringKinMoral ) ) );
					}

					var distantKinMoral = declaringKinMoral + 2;
					if (distantKinMoral != 0 && Math.Sign( distantKinMoral ) == Math.Sign( totalMoralWeight )) {

						if (this.KinshipDom.AreDistantKin( act.Actor, otherFactionLeader )) {
							act.AddMoralRule(
								new MoralRule(
									this.Game,
									"Politics.Wars.SupportingDistantKinMoralRule",
									Math.Abs( distantKinMoral ) ) );
						}
					}

				}
			}

			if (claim != null) {
				// A claim counts as the declarer's own only if its claimant controller is the
				// declaring faction's legal leader and the defending leader currently exercises
				// it. In that case the mitigation is sized from the running penalty.
				if ((claim.ClaimantController == declaringFaction.GetLegalLeader()) &&
					(claim.CurrentExerciser == defendingLeader)) {
					// Mitigate the moral offense of committing this crime to support one's own claim
					// Note: It is NOT necessary to mitigate other offenses (such as deceiving allies by
					//		making false accusations), since under those circumstances other moral rules
					//		(e.g. Rules against lying) would apply instead.
					act.AddMoralRule( new ClaimMitigatedMoralRule( this.Game, totalMoralWeight, claim ) );
				}
				else {
					// Merely supporting another claimant's claim doesn't let us derive as much moral benefit
					// from meeting the conditions for a casus belli.
					act.AddMoralRule( new MoralRule( this.Game, "Claims.ChampioningClaimMoralRule",
						claim.CrimeMitigationStrength ) );
				}
			}

			return act.Yield();
		}

		public IEnumerable<MoralAct> GetMoralActs(Faction attackingFaction, Faction defendingFaction,
			Faction factionInSupportOf, Claim claim, bool isThreat = false ) {
			var attackingLeader = attackingFaction.GetCurrentLeader();
			var defendingLeader = defendingFaction.GetLegalLeader();
			// The core overload derives both factions again from these two characters.
			return this.GetMoralActs( attackingLeader, defendingLeader, GetParameters( factionInSupportOf, claim, isThreat ) );
		}

		public IEnumerable<MoralActOutcome> GetOutcomes(Faction attackingFaction, Faction defendingFaction,
			Faction factionInSupportOf, Claim claim, bool isThreat = false ) {
			var attackingLeader = attackingFaction.GetCurrentLeader();
			var defendingLeader = defendingFaction.GetLegalLeader();
			return this.GetOutcomes( attackingLeader, defendingLeader, GetParameters( factionInSupportOf, claim, isThreat ) );
		}

		public IEnumerable<MoralActOutcome> TriggerMoralActs( EventUpdate update,
			Faction attackingFaction, Faction defendingFaction, Faction factionInSupportOf, Claim claim,
			bool isThreat = false) {
			var attackingLeader = attackingFaction.GetCurrentLeader();
			var defendingLeader = defendingFaction.GetLegalLeader();
			// Builds the acts exactly as GetMoralActs does and passes them straight to MoralityDom
			// to take effect within this update.
			return MoralityDom.TriggerMoralActs( update,
				this.GetMoralActs( attackingLeader, defendingLeader, GetParameters( factionInSupportOf, claim, isThreat ) ),
				false );
		}

		/// <summary>
		/// Renames outcomes in place, so outcomes computed with isThreat set can be reused as the
		/// real declare-war crime without rebuilding them.
		/// </summary>
		public void ThreatToActual( IEnumerable<MoralActOutcome> outcomes ) {
			foreach (var outcome in outcomes) {
				if (outcome.Name == ThreatCrimeName) {
					outcome.Name = ActualCrimeName;
				}
			}
		}

		private Dictionary<string, object> GetParameters( Faction factionInSupportOf, Claim claim, bool isThreat ) {
			Dictionary<String, Object> dictionary = null;
			// Returns null when there is nothing extra to pass; the core overload then reads every
			// parameter as its default.
			if (factionInSupportOf != null || claim != null || isThreat) {
				dictionary = new Dictionary<string, object> {
					{ "SupportedFaction", factionInSupportOf },
					{ "Claim", claim },
					{ "IsThreat", isThreat }
				};
			}
			return dictionary;
		}
	}
}
