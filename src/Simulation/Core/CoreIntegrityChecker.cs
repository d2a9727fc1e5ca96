/*
 * Checks the core relationship graph of a game and records each broken rule as a failure on the
 * IntegrityReport rather than throwing. It walks the galaxy's character, house, star system,
 * faction and league lists in turn. Each two-sided link is checked from both ends: character and
 * house members, house and its home system's resident houses, system and faction systems, faction
 * and league factions. The report's IntegrityLevel decides how much runs; the comparisons use >=,
 * so a higher level runs every lower-level check plus those gated on Good. Nothing is changed,
 * only read.
 */
using System.Linq;
using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.Simulation.Core.Components;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using League = Telmetra.StarDynasties.Engine.Data.Entities.League;

namespace Telmetra.StarDynasties.Engine.Simulation.Core
{
	internal class CoreIntegrityChecker : IIntegrityChecker
	{
		private Game Game;
		private VisibilityDom VisibilityDom;
		private PersonalDom PersonalDom;

		/// <summary>
		/// Both domains are looked up once: visibility relaxes the legal-head rule and ages drive
		/// the parent-age check.
		/// </summary>
		public CoreIntegrityChecker(Game game)
		{
			Game = game;
			VisibilityDom = Game.Domains.Get<VisibilityDom>();
			PersonalDom = Game.Domains.Get<PersonalDom>();
		}

		public void IntegrityCheck(IntegrityReport report)
		{
			// The player-leader check runs at every level. Most structural checks below run at
			// every level, and the ones that need Good are marked.
			if (report.IntegrityLevel >= IntegrityLevel.UIRobust)
			{
				// A game with no player character passes this check.
				if (Game.PlayerCharacter != null && !Game.PlayerCharacter.IsLeader())
				{
					report.AddFailure("The player character is not a leader");
				}
			}

			// Galaxy.AllCharacterList

			foreach (var character in Game.Galaxy.AllCharacterList)
			{
				// Runs for every listed character, enabled or not.
				if (character.House == null)
				{
					report.AddFailure("Character " + character.ID + " does not belong to a house");
				}

				if (character.IsEnabled && character.House != null && !character.House.IsEnabled)
				{
					report.AddFailure("Enabled character " + character + " belongs to a disabled house");
				}

				if (character.House != null && !character.House.MemberList.Contains(character))
				{
					report.AddFailure("Link inconsistency between Character.House and House.Members for " + character + ", " + character.House);
				}
				
				if (character.IsEnabled)
				{
					// Each enabled parent must be at least the adult age older than the character.

					var characterAge = PersonalDom.GetAgeInYearsFractional(character);

					// Missing or disabled parents are skipped.
					if (character.Father != null && character.Father.IsEnabled)
					{
						var fatherAge = PersonalDom.GetAgeInYearsFractional(character.Father);

						if (fatherAge - characterAge < PersonalDom.AdultAge)
						{
							report.AddFailure(character + " (bt: " + character.BirthDate.Tick + ") is only " + (fatherAge - characterAge) +
											  " younger than their father (" + character.Father + " / bt: " + character.Father.BirthDate.Tick + ")");
						}
					}

					if (character.Mother != null && character.Mother.IsEnabled)
					{
						var motherAge = PersonalDom.GetAgeInYearsFractional(character.Mother);

						if (motherAge - characterAge < PersonalDom.AdultAge)
						{
							report.AddFailure(character + " (bt: " + character.BirthDate.Tick + ") is only " + (motherAge - characterAge) +
											  " younger than their mother (" + character.Mother + " / bt: " + character.Mother.BirthDate.Tick + ")");
						}
					}
				}
			}

			// Galaxy.AllHouseList

			foreach (var house in Game.Galaxy.AllHouseList)
			{
				// This is the reverse side of the Character.House check above: every member must
				// point back to this house.
				foreach (var member in house.MemberList)
				{
					if (member.House != house)
					{
						report.AddFailure(house + " contains a member (" + member + ") whose .House reference is " + member.House);
					}
				}

				if (house.IsEnabled)
				{
					if (house.LegalHead == null)
					{
						// Below Good, a missing legal head is reported only for houses that
						// VisibilityDom reports as visible.
						if (report.IntegrityLevel >= IntegrityLevel.Good || VisibilityDom.IsVisible(house))
						{
							report.AddFailure("House " + house.ID + " does not have a legal head");
						}
					}
					else
					{
						if (report.IntegrityLevel >= IntegrityLevel.Good)
						{
							if (!house.MemberList.Contains(house.LegalHead))
							{
								report.AddFailure("The legal head (" + house.LegalHead + ") of " + house + " is not tracked in .Members");
							}
						}
					}
				}

				// A missing home system fails only for enabled houses, but a home system that is
				// set gets the back-link check whether the house is enabled or not.
				if (house.HomeSystem == null)
				{
					if (house.IsEnabled)
					{
						report.AddFailure(house + " has no home system");
					}
				}
				else
				{
					if (!house.HomeSystem.ResidentHouseList.Contains(house))
					{
						report.AddFailure("Link inconsistency between House.HomeSystem and System.ResidentHouses for " + house + ", " +
										  house.HomeSystem);
					}
				}
			}

			// Galaxy.AllStarSystemList

			foreach (var starSystem in Game.Galaxy.AllStarSystemList)
			{
				// Unpopulated systems are skipped entirely, so their resident, ruling-house and
				// faction links go unchecked.
				if (starSystem.IsPopulated())
				{
					foreach (var residentHouse in starSystem.ResidentHouseList)
					{
						if (!residentHouse.IsEnabled)
						{
							report.AddFailure(starSystem + " contains a resident house (" + residentHouse + ") that is disabled");
						}
						
						if (residentHouse.HomeSystem != starSystem)
						{
							report.AddFailure(starSystem + " contains a resident house (" + residentHouse + ") whose .HomeSystem reference is " +
											  residentHouse.HomeSystem);
						}
					}
					if (report.IntegrityLevel >= IntegrityLevel.Good)
					{
						if (starSystem.RulingHouse == null)
						{
							report.AddFailure(starSystem + " has no ruling house");
						}
						else
						{
							if (!starSystem.ResidentHouseList.Contains(starSystem.RulingHouse))
							{
								report.AddFailure("The ruling house (" + starSystem.RulingHouse + ") of " + starSystem +
												  " is not tracked in .ResidentHouses");
							}
						}
					}

					// Unlike the ruling-house check above, the faction check runs at every level.
					if (starSystem.Faction == null)
					{
						report.AddFailure(starSystem + " has no faction");
					}
					else
					{
						if (!starSystem.Faction.SystemList.Contains(starSystem))
						{
							report.AddFailure("Link inconsistency between StarSystem.Faction and Faction.Systems for " + starSystem + ", " +
											  starSystem.Faction);
						}
					}
				}
			}

			// Galaxy.AllFactionList

			foreach (var faction in Game.Galaxy.AllFactionList)
			{
				// This back-link check also covers dead factions; the capital and league checks
				// below apply only to living ones.
				foreach (var starSystem in faction.SystemList)
				{
					if (starSystem.Faction != faction)
					{
						report.AddFailure(faction + " contains a system (" + starSystem + ") whose .Faction reference is " + starSystem.Faction);
					}
				}
				if (faction.IsAlive())
				{
					if (report.IntegrityLevel >= IntegrityLevel.Good)
					{
						if (faction.CapitalSystem == null)
						{
							report.AddFailure(faction + " has no capital system");
						}
						else
						{
							if (!faction.SystemList.Contains(faction.CapitalSystem))
							{
								report.AddFailure("The capital system (" + faction.CapitalSystem + ") of " + faction +
												  " is not tracked in .Systems");
							}
						}
					}

					if (faction.League != null && !faction.League.FactionList.Contains(faction))
					{
						report.AddFailure("Link inconsistency between Faction.League and League.Factions for " + faction + ", " + faction.League);
					}
				}
			}

			// Galaxy.AllLeagueList

			foreach (var league in Game.Galaxy.AllLeagueList)
			{
				foreach (var faction in league.FactionList)
				{
					if (faction.League != league)
					{
						report.AddFailure(league + " contains a faction (" + faction + ") whose .League reference is " + faction.League);
					}

					// Dead members are reported only at Good, and this happens for disabled
					// leagues as well.
					if (report.IntegrityLevel >= IntegrityLevel.Good && !faction.IsAlive())
					{
						report.AddFailure(league + " contains a faction (" + faction + ") that is dead");
					}
				}
				
				if (league.IsEnabled)
				{
					if (report.IntegrityLevel >= IntegrityLevel.Good)
					{
						// Only enabled factions count. A league holding one enabled and one
						// disabled faction counts 1 and fails the next check; a league with no
						// enabled faction fails this one.
						if (league.FactionList.Where(f => f.IsEnabled).Count() == 0)
						{
							report.AddFailure(league + " has no factions");
						}
					}

					if (report.IntegrityLevel >= IntegrityLevel.Good)
					{
						if (league.FactionList.Where(f => f.IsEnabled).Count() == 1)
						{
							report.AddFailure(league + " has only one faction");
						}
					}

					// A missing master faction fails at any level, but whether the master is in
					// FactionList is checked only at Good.
					if (league.MasterFaction == null)
					{
						report.AddFailure(league + " has no master faction");
					}
					else
					{
						if (report.IntegrityLevel >= IntegrityLevel.Good)
						{
							if (!league.FactionList.Contains(league.MasterFaction))
							{
								report.AddFailure("The master faction (" + league.MasterFaction + ") of " + league +
												  " is not tracked in .Factions");
							}
						}
					}
				}
			}
		}
	}
}
