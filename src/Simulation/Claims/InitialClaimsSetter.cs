/*
 * Seeds the starting claims of a new game, with every chance drawn from game.Random. Set runs four
 * passes in a fixed order: owning claims of factions on their own and nearby systems, master
 * claims within leagues and between neighbors, ruling claims on systems that have a ruling house,
 * and leading claims on enabled factions. The neighbor half of the master pass reads master claims
 * already made, both by the league half and earlier in its own loop. The ruling and leading passes
 * also create new houses through PoliticsDom and give their heads a claim.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Claims;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.ProximitySys;
using Telmetra.StarDynasties.Engine.Simulation.Claims.Components;
using Telmetra.StarDynasties.Engine.Simulation.Politics;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Scripts;

namespace Telmetra.StarDynasties.Engine.Simulation.Claims
{
	internal static class InitialClaimsSetter
	{
		/// ------------------------------------------------------------------------------------
		public static void Set(
			Game game)
		{
			SetInitialOwningClaims(game, game.Galaxy.FactionList);
			SetInitialMasterClaims(game, game.Galaxy.LeagueList, game.Galaxy.FactionList);
			SetInitialRulingClaims(game, game.Galaxy.AllStarSystemList);
			SetInitialLeadingClaims(game, game.Galaxy.FactionList);
		}

		/// ------------------------------------------------------------------------------------
		private static void SetInitialOwningClaims(
			Game game,
			IList<Faction> factionList)
		{
			for (int i = 0; i < factionList.Count; i++)
			{
				Faction faction = factionList[i];

				if (faction.IsEnabled)
				{
					SetInternalOwningClaims(game, faction);
					SetExternalOwningClaims(game, faction);
				}
			}
		}

		/// ------------------------------------------------------------------------------------
		private static void SetInitialMasterClaims(
			Game game,
			IList<League> leagueList,
			IList<Faction> factionList)
		{
			for (int i = 0; i < leagueList.Count; i++)
			{
				League league = leagueList[i];

				if (league.IsEnabled)
				{
					FactionClaims claims = league.MasterFaction.Get<FactionClaims>();

					for (int f = 0; f < league.FactionList.Count; f++)
					{
						Faction faction = league.FactionList[f];

						if (faction != league.MasterFaction)
						{
							// Each branch makes its own draw. Strong is taken 40% of the time. Of
							// the remaining 60%, half becomes Weak, which is 30% overall. The
							// other 30% of vassals get no claim from their master.
							if (game.Random.NextDouble() < .4)
								claims.AddMasterClaim(faction, ClaimStrength.Strong);
							else if (game.Random.NextDouble() < .5)
								claims.AddMasterClaim(faction, ClaimStrength.Weak);
						}
					}
				}
			}

			for (int f = 0; f < factionList.Count; f++)
			{
				Faction faction = factionList[f];

				// Only about 35% of enabled factions try to claim a neighbor; the rest skip
				// straight to the next faction.
				if (!faction.IsEnabled || game.Random.NextDouble() >= .35)
					continue;

				FactionProximity proximity = faction.Get<FactionProximity>();

				for (int i = 0; i < proximity.NearbyFactionList.Count; i++)
				{
					Faction neighbor = proximity.NearbyFactionList[i];

					// A neighbor is passed over when it already claims to be this faction's
					// master, so two factions do not end up claiming each other. The break stops
					// after the first match, so a faction makes at most one such claim.
					if (neighbor.Get<FactionClaims>().GetMasterAsMasterClaimStrength(faction) == ClaimStrength.None)
					{
						// A faction for which IsVassalFaction is true always gets Weak. Any other
						// faction gets Strong 30% of the time.
						faction.Get<FactionClaims>().AddMasterClaim(neighbor,
							(!faction.IsVassalFaction() && (game.Random.NextDouble() < .3) ?
							ClaimStrength.Strong : ClaimStrength.Weak));
						break;
					}
				}
			}
		}


		/// ------------------------------------------------------------------------------------
		private static void SetInitialRulingClaims(
			Game game,
			IList<StarSystem> systemList)
		{
			var personalDom = game.Domains.Get<PersonalDom>();
			var politicsDom = game.Domains.Get<PoliticsDom>();

			for (int i = 0; i < systemList.Count; i++)
			{
				var starSystem = systemList[i];

				if (starSystem.RulingHouse != null)
				{
					var ruler = starSystem.GetLegalRuler();

					// A leader always gets Strong. For any other ruler, Strong comes up 60% of the
					// time, Weak 20% (half of the remaining 40%), and no claim 20%.
					var strength = (ruler.IsLeader() || (game.Random.NextDouble() < .6) ?
						ClaimStrength.Strong : (game.Random.NextDouble() < .5 ? ClaimStrength.Weak : ClaimStrength.None));

					if (strength != ClaimStrength.None)
					{
						ruler.Get<CharacterClaims>().AddRulingClaim(starSystem, strength);

						// Any living siblings should also have the claim.
						using (var siblingList = personalDom.GetSiblings(ruler, true))
						{
							// Siblings receive the same strength as the ruler, and disabled
							// siblings are skipped. The using block disposes the list once the
							// loop ends.
							for (int c = 0; c < siblingList.Count; c++)
							{
								if (siblingList[c].IsEnabled)
									siblingList[c].Get<CharacterClaims>().AddRulingClaim(starSystem, strength);
							}
						}
					}

					// Give a couple of random house in the star system a chance at
					// a weak ruling claim.
					int numRandomHouseClaimsToMake = game.Random.Next(2) + 1;
					// Next(2) returns 0 or 1, so one or two houses are generated per ruled system.
					for (int c = 0; c < numRandomHouseClaimsToMake; c++)
					{
						StarSystem targetSystem = null;

						if (game.Random.NextDouble() < .4)
						{
							targetSystem = starSystem;
						}
						else
						{
							// Find a random target system that's colonized
							// and close to this system.
							var proximity = starSystem.Get<StarProximity>();

							// This loops until a system with a faction is drawn. If no nearby
							// system has a faction, the house is placed in this system instead.
							bool hasFactionSystem = false;
							// This scan makes sure at least one nearby system has a faction before
							// the random draw below. Without it, the while loop would never end.
							for (int n = 0; n < proximity.NearbySystemList.Count; n++)
							{
								if (proximity.NearbySystemList[n].Faction != null)
								{
									hasFactionSystem = true;
									break;
								}
							}

							if (!hasFactionSystem)
								targetSystem = starSystem;
							else while (targetSystem == null || targetSystem.Faction == null)
								targetSystem = proximity.NearbySystemList[game.Random.Next(proximity.NearbySystemList.Count)];
						}

						// The new house is placed in targetSystem, which may be a neighbor of this
						// system.
						using (var args = NewHouseArgs.Get(targetSystem))
						{
							args.GenerateMembersAndHead = true;
							args.GenerateFullFamily = true;

							var house = politicsDom.GenerateNew.NewHouse(args);

							// The claim is always on starSystem, even when the house was placed in
							// a nearby system. Strong and Weak are equally likely.
							house.LegalHead.Get<CharacterClaims>().AddRulingClaim(starSystem,
								(game.Random.NextDouble() < .5 ? ClaimStrength.Strong : ClaimStrength.Weak));
						}
					}
				}
			}
		}

		/// ------------------------------------------------------------------------------------
		private static void SetInitialLeadingClaims(
			Game game,
			IList<Faction> factionList)
		{
			var personalDom = game.Domains.Get<PersonalDom>();

			for (int i = 0; i < factionList.Count; i++)
			{
				var faction = factionList[i];

				if (faction.IsEnabled)
				{
					var archon = faction.GetLegalLeader();

					// This uses the same split as ruling claims. An archon always gets Strong;
					// anyone else gets Strong 60%, Weak 20% or nothing 20%.
					var strength = (archon.IsArchon() || (game.Random.NextDouble() < .6) ?
						ClaimStrength.Strong : (game.Random.NextDouble() < .5 ? ClaimStrength.Weak : ClaimStrength.None));

					if (strength != ClaimStrength.None)
					{
						archon.Get<CharacterClaims>().AddLeadingClaim(faction, strength);

						// Any living siblings should also have the claim.
						using (var siblingList = personalDom.GetSiblings(archon, true))
						{
							for (int c = 0; c < siblingList.Count; c++)
							{
								if (siblingList[c].IsEnabled)
									siblingList[c].Get<CharacterClaims>().AddLeadingClaim(faction, strength);
							}
						}
					}

					// Runs for every enabled faction, even when its own leader received no claim.
					SetExternalLeadingClaims(game, faction);
				}
			}
		}

		/// ------------------------------------------------------------------------------------
		private static void SetInternalOwningClaims(
			Game game,
			Faction faction)
		{
			var claims = faction.Get<FactionClaims>();

			for (int i = 0; i < faction.SystemList.Count; i++)
			{
				var starSystem = faction.SystemList[i];

				// A capital always gets a Strong claim, whatever lies near it.
				if (starSystem.IsCapitalSystem())
				{
					claims.AddOwningClaim(starSystem, ClaimStrength.Strong);
				}
				else
				{
					// We want to check if there are foreign systems nearby, so we set
					// a "contested" flag.
					var starProximity = starSystem.Get<StarProximity>();

					bool contested = false;
					// Only a nearby system held by a different faction counts as contested.
					// Systems with no faction do not.
					for (int f = 0; f < starProximity.NearbySystemList.Count; f++)
					{
						if (starProximity.NearbySystemList[f].Faction != null &&
							starProximity.NearbySystemList[f].Faction != faction)
						{
							contested = true;
							break;
						}
					}

					if (contested)
					{
						// Contested systems get Strong 60% of the time, Weak 20% and no claim 20%.
						if (game.Random.NextDouble() < .6)
							claims.AddOwningClaim(starSystem, ClaimStrength.Strong);
						else if (game.Random.NextDouble() < .5)
							claims.AddOwningClaim(starSystem, ClaimStrength.Weak);
					}
					else
					{
						// No nearby enemies. Give them a strong claim.
						claims.AddOwningClaim(starSystem, ClaimStrength.Strong);
					}
				}
			}
		}

		/// ------------------------------------------------------------------------------------
		private static void SetExternalOwningClaims(
			Game game,
			Faction faction)
		{
			// Give them claims to a few random nearby colonized systems.
			var claims = faction.Get<FactionClaims>();
			var factionProximity = faction.Get<FactionProximity>();

			for (int f = 0; f < factionProximity.NearbySystemList.Count; f++)
			{
				var starSystem = factionProximity.NearbySystemList[f];

				// Each nearby colonized system has its own 20% chance. With ten of them, about two
				// claims are expected, each equally likely to be Strong or Weak.
				if (starSystem.IsColonized &&
					game.Random.NextDouble() < .2)
				{
					claims.AddOwningClaim(starSystem,
						(game.Random.NextDouble() < .5 ?
							ClaimStrength.Strong : ClaimStrength.Weak));
				}
			}
		}

		/// ------------------------------------------------------------------------------------
		private static void SetExternalLeadingClaims(
			Game game,
			Faction faction)
		{
			var politicsDom = game.Domains.Get<PoliticsDom>();

			// The pooled list starts with capacity 115 and is disposed when the using block ends.
			using (var systemList = PooledList<StarSystem>.Get(115))
			{
				systemList.AddFromList(faction.SystemList);
				// The faction's own capital is removed, so it is never picked as a source of
				// outside leaders.
				systemList.Remove(faction.CapitalSystem);

				var proximity = faction.Get<FactionProximity>();

				for (int i = 0; i < proximity.NearbyFactionList.Count; i++)
				{
					// Systems of every nearby faction are candidates too.
					systemList.AddFromList(proximity.NearbyFactionList[i].SystemList);
				}

				// Two or three picks are made.
				int numRandomCharacterClaimsToMake = game.Random.Next(2) + 2;

				for (int i = 0; i < numRandomCharacterClaimsToMake && systemList.Count > 0; i++)
				{
					// No claims are made when the list is empty, for example with a single-system
					// faction and no neighbors. A system can be picked twice.
					var starSystem = systemList[game.Random.Next(systemList.Count)];

					// Half of the picks give a Weak leading claim to whoever currently rules the
					// picked system. The other half generate a new house in that system and give
					// the claim to its head.
					if (game.Random.NextDouble() < .5)
					{
						var ruler = starSystem.GetCurrentRuler();
						ruler.Get<CharacterClaims>().AddLeadingClaim(faction, ClaimStrength.Weak);
					}
					else
					{
						using (var args = NewHouseArgs.Get(starSystem))
						{
							args.GenerateMembersAndHead = true;
							args.GenerateFullFamily = true;

							var house = politicsDom.GenerateNew.NewHouse(args);
							house.LegalHead.Get<CharacterClaims>().AddLeadingClaim(faction, ClaimStrength.Weak);
						}
					}
				}
			}
		}
	}
}
