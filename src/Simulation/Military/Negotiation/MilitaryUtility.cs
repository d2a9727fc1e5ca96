using System;
using System.Collections.Generic;
using log4net;
using Telmetra.StarDynasties.Engine;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.ProximitySys;
using Telmetra.StarDynasties.Engine.Simulation.Combat.CombatResolution;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Wars;

namespace Telmetra.StarDynasties.Engine.Simulation.Military.Negotiation {
	/// <summary>
	/// Provides utility functions for military strength calculation. Takes to account both military strength of houses and
	/// their vassals.
	/// </summary>
	internal class MilitaryUtility {
		private static readonly ILog Log = LogManager.GetLogger(typeof(MilitaryUtility));

		/// <summary>
		/// The log detailed values
		/// </summary>
		private static readonly bool IsDetailedLoggingEnabled = true;

		/// <summary>
		/// The multiplier for calculating physical distance between systems for defending and attacking due at halfway points
		/// </summary>
		private const float DegreeMultiplier = 2;

		/// <summary>
		/// Multiplier per hop when projecting fleet strength from the capital. Set at square root of the one used by
		/// <see cref="MilitaryDom"/> due to doing it twice.
		/// </summary>
		private static readonly float DecayPerHop = (float) Math.Sqrt(MilitaryDom.MilitaryDecayPerHop);

		/// <summary>
		/// The attacker multiplier if the attacker is is the master or subject faction.
		/// </summary>
		private const float AttackerIsMasterOrSubjectPWCMultiplier = .5f;

		/// <summary>
		/// The attacker multiplier if the attacker is not at war with the defender.
		/// </summary>
		private const float AttackerAtPeacePWCMultiplier = .5f;

		private readonly Game Game;
		private readonly CoreDom CoreDom;
		private readonly MilitaryDom MilitaryDom;
		private readonly WarDom WarDom;
		private readonly RelationshipsDom RelationshipsDom;
		private readonly KinshipDom KinshipDom;

		public MilitaryUtility(Game game) {
			Game = game;
			CoreDom = Game.Domains.Get<CoreDom>();
			MilitaryDom = Game.Domains.Get<MilitaryDom>();
			WarDom = Game.Domains.Get<WarDom>();
			RelationshipsDom = Game.Domains.Get<RelationshipsDom>();
			KinshipDom = Game.Domains.Get<KinshipDom>();
		}

		/// <summary>
		/// Calculates the defendability from the <paramref name="starSystem"/> by <paramref name="defendingFaction"/>, with
		/// regard to the <see cref="Character"/> that currently rules it.
		/// </summary>
		/// <param name="defendingFaction">The defending faction.</param>
		/// <param name="starSystem">The star system.</param>
		/// <returns></returns>
		public float GetDefendabilityMasked(Faction defendingFaction, StarSystem starSystem) {
			var defendability = 1f;
			var defendingHouse = CoreDom.MaskedTraversal.GetLeadingHouse(defendingFaction);
			var defendingLeader = CoreDom.MaskedTraversal.GetCurrentHead(defendingHouse);
			var defendingMaster = CoreDom.MaskedTraversal.GetMasterFaction(defendingFaction);

			// The list is pooled and disposed here, so it must be the pooled list returned by
			// GetPotentialAttackersMasked; callers must not keep a reference past this block.
			using (var positionalAttackers = GetPotentialAttackersMasked(defendingFaction, starSystem)) {
				using (var attackingHouseList = PooledList<House>.Get(positionalAttackers.Count)) {

					//If the attacker and defender are at war, and the attackers master is not at war with the defender, then add
					//the attacking house to the combinedPWCList for separate processing.
					for (var i = 0; i < positionalAttackers.Count; i++) {
						if (WarDom.AreAtWarMasked(positionalAttackers[i], defendingFaction)) {
							var attackingMaster = CoreDom.MaskedTraversal.GetMasterFaction(positionalAttackers[i]);
							// A faction with no master counts as fighting alone, so its house
							// always joins the combined attack when it is at war with the
							// defender.
							if (attackingMaster == null || !WarDom.AreAtWarMasked(attackingMaster, defendingFaction)) {
								attackingHouseList.Add(CoreDom.MaskedTraversal.GetLeadingHouse(positionalAttackers[i]));
								positionalAttackers.RemoveAt(i);
								i--;
							}
						}
					}

					if (attackingHouseList.Count > 0) {
						var combinedPWC = CalculatePWCwRelationshipMasked(attackingHouseList, defendingHouse, starSystem);
						// Each independent threat multiplies in its chance of losing, so
						// defendability stays within 0..1 when every PWC does. Example: combined
						// PWC 0.4 and one later attacker at 0.25 gives 1 * 0.6 * 0.75 = 0.45.
						defendability *= 1 - combinedPWC;
					}

					for (var i = 0; i < positionalAttackers.Count; i++) {
						var attackingFaction = positionalAttackers[i];
						var attackingHouse = CoreDom.MaskedTraversal.GetLeadingHouse(attackingFaction);
						var PWC = CalculatePWCMasked(attackingHouse, defendingHouse, starSystem);
						// Both checks compare factions by reference; a master or a direct subject
						// of the defender gets its PWC halved.
						if (defendingMaster == attackingFaction // If the head of the attacking faction is directly at war with the defender because
						    || CoreDom.MaskedTraversal.GetMasterFaction(attackingFaction) == defendingFaction // they are a subject then the
						) {
							PWC *= AttackerIsMasterOrSubjectPWCMultiplier; // chances should be lowered because of the greater difficulty
						}

						//If the attackers master faction is not at war with the defender, lower the chances because of the difficulty of a second front
						if (!WarDom.AreAtWarMasked(attackingFaction, defendingFaction)) {
							PWC *= AttackerAtPeacePWCMultiplier;
						}

						//Modifier for relationship between houses and personal bonds between the rulers
						var attackingLeader = CoreDom.MaskedTraversal.GetCurrentLeader(attackingFaction);
						// Approval plus kinship is clamped at zero, so hostility never raises PWC;
						// a combined value of 2 or more scales PWC to zero or below. Example:
						// approval 0.6 and kinship 0.2 give 1 - 0.8 * 0.5 = 0.6.
						PWC *= (1 - Math.Max(0, RelationshipsDom.GetApprovalTowards(attackingLeader, defendingLeader) +
						                        KinshipDom.CalculateKinshipFactorMasked(defendingLeader, attackingLeader))*0.5f);

						defendability *= 1 - PWC;
					}
				}
			}

			return defendability;
		}

		/// <summary>
		/// Calculates the defendability from the <paramref name="starSystem"/> by <paramref name="defendingFaction"/>, with
		/// regard to the <see cref="Character"/> that currently rules it.
		/// </summary>
		/// <param name="defendingFaction">The defending faction.</param>
		/// <param name="starSystem">The star system.</param>
		/// <returns></returns>
		public float GetDefendability(Faction defendingFaction, StarSystem starSystem) {
			var defendability = 1f;
			var defendingHouse = defendingFaction.GetLeadingHouse();
			var defendingLeader = defendingHouse.GetCurrentHead();
			var defendingMaster = defendingFaction.GetMasterFaction();

			using (var positionalAttackers = GetPotentialAttackers(defendingFaction, starSystem)) {
				using (var attackingHouseList = PooledList<House>.Get(positionalAttackers.Count)) {

					//If the attacker and defender are at war, and the attackers master is not at war with the defender, then add
					//the attacking house to the combinedPWCList for separate processing.
					for (var i = 0; i < positionalAttackers.Count; i++) {
						if (WarDom.AreAtWar(positionalAttackers[i], defendingFaction)) {
							// Non-vassals are treated like a null master in the masked variant, so
							// GetMasterFaction is only called on vassals.
							if (!positionalAttackers[i].IsVassalFaction() || !WarDom.AreAtWar(positionalAttackers[i].GetMasterFaction(), defendingFaction)) {
								attackingHouseList.Add(positionalAttackers[i].GetLeadingHouse());
								positionalAttackers.RemoveAt(i);
								i--;
							}
						}
					}

					if (attackingHouseList.Count > 0) {
						var combinedPWC = CalculatePWCwRelationship(attackingHouseList, defendingHouse, starSystem);
						defendability *= 1 - combinedPWC;
					}

					for (var i = 0; i < positionalAttackers.Count; i++) {
						var attackingFaction = positionalAttackers[i];
						var PWC = CalculatePWC(attackingFaction.GetLeadingHouse(), defendingHouse, starSystem);


						if (defendingMaster == attackingFaction ||                            // If the head of the attacking faction is
						    attackingFaction.GetMasterFaction() == defendingFaction) { // directly at war with the defender because
							PWC *= AttackerIsMasterOrSubjectPWCMultiplier;                           // they are a subject then the
						}                                                           // chances should be lowered because of the greater difficulty

						//If the attackers master faction is not at war with the defender, lower the chances because of the difficulty of a second front
						if (!WarDom.AreAtWar(attackingFaction, defendingFaction)) {
							PWC *= AttackerAtPeacePWCMultiplier;
						}

						Character attackingLeader = attackingFaction.GetCurrentLeader();

						PWC *= (1 - Math.Max(0, RelationshipsDom.GetApprovalTowards(attackingLeader, defendingLeader) +
						                        KinshipDom.CalculateKinshipFactor(defendingLeader, attackingLeader)) * 0.5f);

						defendability *= 1 - PWC;
					}
				}
			}

			return defendability;
		}

		public float CalculatePWCMasked(House attacker, House defender, StarSystem location) {
			// Each side excludes the other's territory from its own projection when it is a direct
			// or indirect master of the other, so a master does not count its vassal's systems
			// when fighting that vassal.
			var PWC = CombatPrediction.EstimateProbWinCombat(GetProjectedStrengthMasked(attacker, location, defender), GetProjectedStrengthMasked(defender, location, attacker));

			return PWC;
		}

		public float CalculatePWC(House attacker, House defender, StarSystem location) {

			var PWC = CombatPrediction.EstimateProbWinCombat(GetProjectedStrength(attacker, location, defender), GetProjectedStrength(defender, location, attacker));

			return PWC;
		}

		/// <summary>
		/// Sums the relationship-scaled strength of all houses as one force against the defender.
		/// exceptHouse is null here, so no territory is excluded on either side.
		/// </summary>
		public float CalculatePWCwRelationshipMasked(IList<House> attackingHouseList, House defendingHouse, StarSystem location) {
			Character defendingLeader = CoreDom.MaskedTraversal.GetCurrentHead(defendingHouse);
			FleetStrength combinedStrength = FleetStrength.Zero;
			for (int i = 0; i < attackingHouseList.Count; i++) {
				Character attackingLeader = CoreDom.MaskedTraversal.GetCurrentHead(attackingHouseList[i]);

				var effect = 1 - Math.Max(0, RelationshipsDom.GetApprovalTowards(attackingLeader, defendingLeader) +
				                            KinshipDom.CalculateKinshipFactorMasked(defendingLeader, attackingLeader)) * 0.5f;

				combinedStrength += GetProjectedStrengthMasked(attackingHouseList[i], location, null) * effect;
			}

			var PWC = CombatPrediction.EstimateProbWinCombat(combinedStrength, GetProjectedStrengthMasked(defendingHouse, location, null));

			return PWC;
		}

		public float CalculatePWCwRelationship(IList<House> attackingHouseList, House defendingHouse, StarSystem location) {
			Character defendingLeader = defendingHouse.GetCurrentHead();
			FleetStrength combinedStrength = FleetStrength.Zero;
			for (int i = 0; i < attackingHouseList.Count; i++) {
				Character attackingLeader = attackingHouseList[i].GetCurrentHead();

				var effect = 1 - Math.Max(0, RelationshipsDom.GetApprovalTowards(attackingLeader, defendingLeader) +
				                            KinshipDom.CalculateKinshipFactor(defendingLeader, attackingLeader)) * 0.5f;

				combinedStrength += GetProjectedStrength(attackingHouseList[i], location, null) * effect;
			}

			var PWC = CombatPrediction.EstimateProbWinCombat(combinedStrength, GetProjectedStrength(defendingHouse, location, null));

			return PWC;
		}

		/// <summary>
		/// Own systems count fully, systems of direct subjects at half and all other systems in the
		/// domain at a quarter. Example: own local strength 10, one subject system at 8 and one
		/// deeper system at 4 give 10 + 4 + 1 = 15.
		/// </summary>
		public float GetAllyStrengthMasked(House house) {
			float retVal = 0;
			var domain = CoreDom.MaskedTraversal.GetDomain(house);

			using (var systems = CoreDom.MaskedTraversal.GetSystems(domain)) {
				for (int i = 0; i < systems.Count; i++) {
					var ruler = CoreDom.MaskedTraversal.GetRulingHouse(systems[i]);
					var factor = 1f;
					if (ruler != house) {
						if (CoreDom.MaskedTraversal.GetMaster(ruler) == house) {
							factor = .5f;
						}
						else {
							factor = .25f;
						}
					}
					retVal += GetLocalStrength(ruler).Total*factor;
				}
			}
			return retVal;
		}

		public float GetAllyStrength(House house) {
			float retVal = 0;
			using (var systems = CoreDom.Traversal.GetSystems(house.GetDomain())) {
				for (int i = 0; i < systems.Count; i++) {
					var factor=1f;
					if (systems[i].RulingHouse != house) {
						if (CoreDom.Traversal.GetMaster(systems[i].RulingHouse)==house) {
							factor = .5f;
						}
						else {
							factor = .25f;
						}
					}
					retVal += GetLocalStrength(systems[i].RulingHouse).Total*factor;
				}
			}
			return retVal;
		}


		private IList<Faction> AppendPotentialAttackersMasked(Faction defendingFaction, StarSystem starSystem,
			IList<Faction> attackerList =null) {
			// With no list supplied a new pooled list is taken, which the caller then owns and
			// must dispose.
			if (attackerList==null) {
				attackerList = PooledList<Faction>.Get();
			}
			
			var goverment = CoreDom.MaskedTraversal.GetFaction(starSystem); 
			IList<Faction> nearbyFactionList = starSystem.Get<StarProximity>().MaskedNearbyFactionList;
			for (int i = 0; i < nearbyFactionList.Count; i++) {
				// Both the defender and the system's current government are skipped, so neither
				// counts as a threat to this system.
				if (nearbyFactionList[i]!=defendingFaction && nearbyFactionList[i]!=goverment) {
					var league= CoreDom.MaskedTraversal.GetLeague(nearbyFactionList[i]); 
					var leagueMaster = league==null ? null : CoreDom.MaskedTraversal.GetMasterFaction(league);
					// A league member that is not its own league master adds its league master
					// too, checked with Contains so the master is listed once; when the league
					// master is the defender, the member is dropped entirely. The member itself is
					// not checked for duplicates.
					if (league!=null && leagueMaster != nearbyFactionList[i]) {
						if (leagueMaster != defendingFaction) {
							attackerList.Add(nearbyFactionList[i]);
							if (!attackerList.Contains(leagueMaster)) {
								attackerList.Add(leagueMaster);
							}
						}
					}
					else {
						attackerList.Add(nearbyFactionList[i]);
					}
				}
			}
			return attackerList;
		} 

		private PooledList<Faction> GetPotentialAttackersMasked(Faction defendingFaction, StarSystem starSystem) {
			// The as cast relies on the list being freshly pooled because no attackerList is
			// passed.
			return AppendPotentialAttackersMasked(defendingFaction, starSystem) as PooledList<Faction>;
		} 
		private IList<Faction> AppendPotentialAttackers(Faction defendingFaction, StarSystem starSystem, IList<Faction> attackerList =null) {
			if (attackerList == null) {
				attackerList = PooledList<Faction>.Get();
			}

			IList<Faction> nearbyFactionList = starSystem.Get<StarProximity>().NearbyFactionList;
			for (int i = 0; i < nearbyFactionList.Count; i++) {
				if (nearbyFactionList[i] != defendingFaction && nearbyFactionList[i] != starSystem.Faction) {
					if (nearbyFactionList[i].IsVassalFaction()) {
						var attackerMaster = nearbyFactionList[i].GetMasterFaction();
						if (attackerMaster != defendingFaction) {
							attackerList.Add(nearbyFactionList[i]);
							if (!attackerList.Contains(attackerMaster)) {
								attackerList.Add(attackerMaster);
							}
						}
					}
					else {
						attackerList.Add(nearbyFactionList[i]);
					}
				}
			}

			return attackerList;
		} 

		private PooledList<Faction> GetPotentialAttackers(Faction defendingFaction, StarSystem starSystem) {
			return AppendPotentialAttackers(defendingFaction, starSystem) as PooledList<Faction>;
		}


		/// <summary>
		/// Projects the military strength of a house to a location and tallies the fleet strengths, with diminutive effect
		/// in regard to distance.
		/// </summary>
		public FleetStrength GetProjectedStrengthMasked(House house, StarSystem location, House exceptHouse) {
			var projectedStrength = FleetStrength.Zero;
			var entity = CoreDom.MaskedTraversal.GetDomain(house);
			if (entity == null) {
				return projectedStrength;
			}
			using (var systems = CoreDom.MaskedTraversal.GetSystems(entity)) {
				if (exceptHouse != null) {
					if (CoreDom.MaskedTraversal.IsDirectOrIndirectMaster(house, exceptHouse)) {
						var p = CoreDom.MaskedTraversal.GetDomain(exceptHouse);
						using (var exceptTerritorySystems = CoreDom.MaskedTraversal.GetSystems(p)) {
							// Iterates backwards so RemoveAt does not shift unvisited entries.
							for (var i = systems.Count - 1; i >= 0; i--) {
								if (exceptTerritorySystems.Contains(systems[i])) {
									systems.RemoveAt(i);
								}
							}
						}
					}
				}

				for (var i = 0; i < systems.Count; i++) {
					var systemDefender = CoreDom.MaskedTraversal.GetRulingHouse(systems[i]);
					// Each system adds its ruler's local strength scaled by the supply fraction
					// for its step distance, so far systems contribute less.
					projectedStrength += FleetMilitary.GetFractionOfMilitarySupplied(location.GetStepDistance(systems[i])) *
					                     GetLocalStrength(systemDefender);
				}
			}

			return projectedStrength;
		}

		/// <summary>
		/// Projects the military strength of a house to a location and tallies the fleet strengths, with diminutive effect
		/// in regard to distance.
		/// </summary>
		public FleetStrength GetProjectedStrength(House house, StarSystem location, House exceptHouse) {
			var projectedStrength = FleetStrength.Zero;
			using (var systems = CoreDom.Traversal.GetSystems(house.GetDomain())) {

				if (exceptHouse != null) {
					if (CoreDom.Traversal.IsDirectOrIndirectMaster(house, exceptHouse)) {
						using (var exceptTerritorySystems = CoreDom.Traversal.GetSystems(exceptHouse.GetDomain())) {
							for (var i = systems.Count - 1; i >= 0; i--) {
								if (exceptTerritorySystems.Contains(systems[i])) {
									systems.RemoveAt(i);
								}
							}
						}
					}
				}

				for (var i = 0; i < systems.Count; i++) {
					projectedStrength += FleetMilitary.GetFractionOfMilitarySupplied(location.GetStepDistance(systems[i]))*GetLocalStrength(systems[i].RulingHouse);
				}
			}

			return projectedStrength;
		}


		/// <summary>
		/// Current strength counts half on top of full max strength. Example: strength 40 and max
		/// 100 give 120.
		/// </summary>
		private FleetStrength GetLocalStrength(House house) {
			return MilitaryDom.GetStrength(house)*0.5f + MilitaryDom.GetMaxStrength(house);
		}
	}
}
