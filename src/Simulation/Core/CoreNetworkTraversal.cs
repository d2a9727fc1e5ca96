/*
 * Answers questions about the chain of authority linking characters, houses, star systems,
 * factions and leagues. Each step climbs one level: a character serves its house head; a head
 * whose house does not rule its home system serves that system's ruler; a ruler whose system is
 * not the faction capital serves the faction leader; a leader whose faction is not the league's
 * master faction serves the archon. The GetMaster overloads compute that single step, and the
 * other present-time queries either walk it upward or list the reverse step downward into
 * caller-given or pooled lists. The time-based queries repeat the same tests through the entities'
 * at-time accessors, and the network queries collect a domain's systems and their nearby systems.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.ProximitySys;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Wars;

namespace Telmetra.StarDynasties.Engine.Simulation.Core {
	/// <summary>
	/// Utility to assist is looping through objects hierarchies using game rules.
	/// </summary>
	internal class CoreNetworkTraversal {

		/// <summary>
		/// Reference to the parent game object.
		/// </summary>
		private Game Game;

		public CoreNetworkTraversal(Game game) {
			this.Game = game;
		}

		#region COMPARISON QUERIES (Master / Subject Relationships)

		/// <summary>
		/// True only for the direct master, one step up; use IsDirectOrIndirectMaster for any
		/// ancestor.
		/// </summary>
		internal bool IsMaster(Character master, Character subject) {

			return GetMaster(subject) == master;
		}

		/// <summary>
		/// Climbs one GetMaster step at a time from the subject and stops when the chain ends in
		/// null. A null master matches that final null, so passing null returns true for any
		/// subject.
		/// </summary>
		internal bool IsDirectOrIndirectMaster(Character master, Character subject) {

			Character nextMaster = subject;
			while (nextMaster != null) {
				nextMaster = GetMaster(nextMaster);
				if (nextMaster == master)
					return true;
			}

			return false;
		}

		/// <summary>
		/// Tests the levels in order and returns at the first one where the character is not on
		/// top. A noble head of a house that does not rule its home system gets that system's
		/// ruler; a ruler of a non-capital system gets the faction leader; a leader of a non-master
		/// faction gets the archon. The top of a league, or any character with a missing house,
		/// system, faction or league, gets null.
		/// </summary>
		internal Character GetMaster(Character character) {

			House house = character.House;
			if (house == null)
				return null;

			Character head = house.GetCurrentHead();
			if (character != head)
				return head;

			StarSystem homeSystem = house.HomeSystem;
			if (homeSystem == null)
				return null;

			if (homeSystem.RulingHouse != house)
				return homeSystem.GetCurrentRuler();

			Faction faction = homeSystem.Faction;
			if (faction == null)
				return null;

			if (faction.CapitalSystem != homeSystem) {
				return faction.GetCurrentLeader();
			}

			Data.Entities.League league = faction.League;
			if (league == null)
				return null;

			if (league.MasterFaction != faction)
				return league.GetCurrentArchon();

			return null;
		}

		/// <summary>
		/// Lists the direct vassals of a character only when that character is head of a house that
		/// rules its home system and that system is the faction capital. The vassals are the
		/// current rulers of the faction's other systems, plus, for the league's master faction,
		/// the current leaders of the league's other factions. Noble house heads are not included.
		/// Any other character adds nothing, so the list is returned unchanged or empty.
		/// </summary>
		public IList<Character> AppendVassalRulers(Character currentHead, IList<Character> vassalList = null) {

			// With no list given, a pooled list is rented; the caller owns it and must return it
			// to the pool.
			if (vassalList == null)
				vassalList = PooledList<Character>.Get(314);

			House house = currentHead.House;
			if (house != null && house.GetCurrentHead() == currentHead) {
				StarSystem capitalOfA = house.HomeSystem;
				if (capitalOfA != null) {
					if (capitalOfA.RulingHouse == house) {
						Faction factionA = capitalOfA.Faction;
						if (factionA != null) {
							if (factionA.CapitalSystem == capitalOfA) {
								foreach (StarSystem starSystemB in factionA.SystemList) {
									// The capital is skipped because its ruler is the character
									// being queried.
									if (starSystemB != capitalOfA) {
										Character starSystemRulerB = starSystemB.GetCurrentRuler();
										if (starSystemRulerB != null)
											vassalList.Add(starSystemRulerB);
									}
								}
								Data.Entities.League league = factionA.League;
								if (league != null) {
									if (league.MasterFaction == factionA) {
										foreach (Faction factionB in league.FactionList) {
											if (factionB != factionA) {
												Character leaderB = factionB.GetCurrentLeader();
												if (leaderB != null)
													vassalList.Add(leaderB);
											}
										}
									}
								}
							}
						}
					}
				}
			}

			return vassalList;
		}

		/// <summary>
		/// The cast works because no list is passed, so AppendVassalRulers rents a PooledList.
		/// </summary>
		public PooledList<Character> GetVassalRulers(Character currentHead) {

			return AppendVassalRulers(currentHead) as PooledList<Character>;
		}
		
		/// <summary>
		/// Walks up from the subject and returns the link whose own master is the given master, so
		/// the result is the master's direct report on the subject's chain. If the master is the
		/// subject's direct master, the subject itself is returned. If the chain ends first, the
		/// result is null; a null master instead yields the top of the chain.
		/// </summary>
		internal Character GetReportThatIsMasterOf(Character master, Character subject) {

			while (true) {

				Character subjectMaster = GetMaster(subject);
				if (subjectMaster == master)
					return subject;
				else if (subjectMaster == null)
					return null;

				subject = subjectMaster;
			}
		}

		/// <summary>
		/// Direct master only, using the House overload of GetMaster.
		/// </summary>
		internal bool IsMaster(House master, House subject) {

			return GetMaster(subject) == master;
		}

		/// <summary>
		/// Same climb as the Character version, with the same result for a null master.
		/// </summary>
		internal bool IsDirectOrIndirectMaster(House master, House subject) {

			House nextMaster = subject;
			while (nextMaster != null) {
				nextMaster = GetMaster(nextMaster);
				if (nextMaster == master)
					return true;
			}

			return false;
		}

		/// <summary>
		/// An unclaimed system, with no ruling house, has no sovereign.
		/// </summary>
		internal House GetSovereignOf(StarSystem starSystem) {

			if (starSystem.RulingHouse == null)
				return null;
			else
				return GetSovereignOf(starSystem.RulingHouse);
		}

		/// <summary>
		/// Climbs masters until none is left and returns the last house. A house that has no master
		/// is its own sovereign.
		/// </summary>
		internal House GetSovereignOf(House house) {

			while (true) {

				House master = GetMaster(house);
				if (master == null)
					return house;
				else
					house = master;
			}
		}

		/// <summary>
		/// The subject only has to share the league of the master faction; a faction's own systems
		/// are not considered here.
		/// </summary>
		internal bool IsMaster(Faction master, Faction subject) {

			return (master.League != null && master.League.MasterFaction == master && subject.League == master.League);
		}

		/// <summary>
		/// The house-level mirror of GetMaster(Character). A house that does not rule its home
		/// system answers to the house that does; a ruling house of a non-capital system answers to
		/// the faction's leading house; a leading house of a non-master faction answers to the
		/// archon house. Otherwise it has no master.
		/// </summary>
		internal House GetMaster(House house) {

			if (house == null)
				return null;

			StarSystem capital = house.HomeSystem;
			if (capital == null)
				return null;

			if (capital.RulingHouse != house)
				return capital.RulingHouse;

			Faction faction = capital.Faction;
			if (faction == null)
				return null;

			if (faction.CapitalSystem != capital) {
				return faction.GetLeadingHouse();
			}

			Data.Entities.League league = faction.League;
			if (league == null)
				return null;

			if (league.MasterFaction != faction)
				return league.GetArchonHouse();

			return null;
		}

		/// <summary>
		/// Lists direct subjects of a ruling house: the other houses resident in its home system,
		/// then, if that system is the capital, the ruling houses of the faction's other systems,
		/// then, if the faction is the league master, the leading houses of the other factions. A
		/// house that does not rule its home system adds nothing.
		/// </summary>
		public IList<House> AppendSubjects(House house, IList<House> list) {

			StarSystem capital = house.HomeSystem;
			if (capital != null) {
				if (capital.RulingHouse == house) {

					IList<House> residents = capital.ResidentHouseList;
					for (int i = 0; i < residents.Count; i++) {
						// The house itself is skipped, because it is normally among its own
						// system's residents.
						if (residents[i] != house)
							list.Add(residents[i]);
					}

					Faction faction = capital.Faction;
					if (faction != null) {
						if (faction.CapitalSystem == capital) {
							for (int i = 0; i < faction.SystemList.Count; i++) {
								// Unclaimed systems of the faction have no ruling house to add.
								if (faction.SystemList[i] != capital && faction.SystemList[i].RulingHouse != null) {
									list.Add(faction.SystemList[i].RulingHouse);
								}
							}
							Data.Entities.League league = faction.League;
							if (league != null) {
								if (league.MasterFaction == faction) {
									IList<Faction> factions = league.FactionList;
									for (int i = 0; i < factions.Count; i++) {
										if (factions[i] != faction) {
											House leadingHouse = factions[i].GetLeadingHouse();
											if (leadingHouse != null)
												list.Add(leadingHouse);
										}
									}
								}
							}
						}
					}
				}
			}

			return list;
		}

		/// <summary>
		/// The list is rented from the pool here and handed to the caller, who must return it.
		/// </summary>
		public PooledList<House> GetSubjects(House house) {

			return AppendSubjects(house, PooledList<House>.Get(230)) as PooledList<House>;
		}

		/// <summary>
		/// Same as AppendSubjects without the resident noble houses of the capital, so only system
		/// rulers and faction leaders are added.
		/// </summary>
		public IList<House> AppendVassalRulingHouses(House house, IList<House> houseList) {

			StarSystem capital = house.HomeSystem;
			if (capital != null) {
				if (capital.RulingHouse == house) {
					Faction faction = capital.Faction;
					if (faction != null) {
						if (faction.CapitalSystem == capital) {
							for (int i = 0; i < faction.SystemList.Count; i++) {
								if (faction.SystemList[i] != capital && faction.SystemList[i].RulingHouse != null) {
									houseList.Add(faction.SystemList[i].RulingHouse);
								}
							}
							Data.Entities.League league = faction.League;
							if (league != null) {
								if (league.MasterFaction == faction) {
									for (int i = 0; i < league.FactionList.Count; i++) {
										if (league.FactionList[i] != faction) {
											House leadingHouse = league.FactionList[i].GetLeadingHouse();
											if (leadingHouse != null)
												houseList.Add(leadingHouse);
										}
									}
								}
							}
						}
					}
				}
			}

			return houseList;
		}

		public PooledList<House> GetVassalRulingHouses(House house) {

			return AppendVassalRulingHouses(house, PooledList<House>.Get(115)) as PooledList<House>;
		}

		/// <summary>
		/// Adds every house below the given one, recursing into each subject that can have subjects
		/// of its own. Leading houses of other league factions are always recursed into, which adds
		/// the rulers of their systems. System rulers are recursed into only when noble houses are
		/// wanted, because a ruling house of a non-capital system has no subjects other than its
		/// resident nobles. The recursion depth follows the hierarchy: house, faction, league.
		/// </summary>
		public IList<House> AppendDirectAndIndirectSubjects(House house, bool includeNobleHouses, IList<House> subjectList) {

			if (house == null)
				throw new ArgumentNullException("house");
			if (subjectList == null)
				throw new ArgumentNullException("subjectList");

			StarSystem capital = house.HomeSystem;
			if (capital != null) {
				if (capital.RulingHouse == house) {

					// Unlike AppendSubjects, the residents are copied unfiltered, so whatever
					// ResidentHouseList holds is added.
					if (includeNobleHouses)
						MemoryHelper.AddFromList<House, House>(subjectList, capital.ResidentHouseList);

					Faction faction = capital.Faction;
					if (faction != null) {
						if (faction.CapitalSystem == capital) {
							for (int i = 0; i < faction.SystemList.Count; i++) {
								if (faction.SystemList[i] != capital && faction.SystemList[i].RulingHouse != null) {
									subjectList.Add(faction.SystemList[i].RulingHouse);
									if (includeNobleHouses)
										AppendDirectAndIndirectSubjects(faction.SystemList[i].RulingHouse, true, subjectList);
								}
							}
							Data.Entities.League league = faction.League;
							if (league != null) {
								if (league.MasterFaction == faction) {
									for (int i = 0; i < league.FactionList.Count; i++) {
										Faction subFaction = league.FactionList[i];
										if (subFaction != faction) {
											House leadingHouse = subFaction.GetLeadingHouse();
											if (leadingHouse != null) {
												subjectList.Add(leadingHouse);
												// The recursive call on a faction's leading house
												// stops after its own faction, because that faction
												// is not the league master.
												AppendDirectAndIndirectSubjects(leadingHouse, includeNobleHouses, subjectList);
											}
										}
									}
								}
							}
						}
					}
				}
			}

			return subjectList;
		}

		public PooledList<House> GetDirectAndIndirectSubjects(House house, bool includeNobleHouses) {

			return AppendDirectAndIndirectSubjects(house, includeNobleHouses, PooledList<House>.Get(115)) as PooledList<House>;
		}

		/// <summary>
		/// Compares only one step in each direction; indirect masters do not count.
		/// </summary>
		public bool IsEitherMasterOfOther(Character character, Character otherCharacter) {

			return (GetMaster(character) == otherCharacter
					|| GetMaster(otherCharacter) == character);
		}

		public bool IsEitherMasterOfOther(House house, House otherHouse) {

			return (GetMaster(house) == otherHouse
					|| GetMaster(otherHouse) == house);
		}

		/// <summary>
		/// True when both factions share a league and one of them is its master faction.
		/// </summary>
		public bool IsEitherMasterOfOther(Faction faction, Faction otherFaction) {

			return (faction.League != null && faction.League == otherFaction.League &&
					(faction.League.MasterFaction == faction || faction.League.MasterFaction == otherFaction));
		}

		/// <summary>
		/// Returns the difference of the two HouseType values, not a bool. The result is zero for
		/// equal types, and its sign follows the enum order of HouseType.
		/// </summary>
		public int IsGreaterInRank(House house, House otherHouse) {

			HouseType type = house.GetHouseType();
			HouseType otherType = otherHouse.GetHouseType();

			return (int)type - (int)otherType;
		}

		#endregion

		#region PAST QUERIES (Time Based Queries)

		/// <summary>
		/// A character counts as head at a time if it was either the legal head or the acting head
		/// then.
		/// </summary>
		public bool WasHead(Character character, WorldTime atTime) {

			House house = character.GetHouseAtTime(atTime);
			return (house != null && (house.GetLegalHeadAtTime(atTime) == character || house.GetActingHeadAtTime(atTime) == character));
		}

		internal bool WasLegal(Character character, WorldTime atTime) {

			House house = character.GetHouseAtTime(atTime);
			return (house != null && house.GetLegalHeadAtTime(atTime) == character);
		}

		/// <summary>
		/// Uses GetCurrentHeadAtTime, so when an acting head existed, the legal head does not count
		/// as current.
		/// </summary>
		internal bool WasCurrent(Character character, WorldTime atTime) {

			House house = character.GetHouseAtTime(atTime);
			return (house != null && GetCurrentHeadAtTime(house, atTime) == character);
		}

		internal bool WasActing(Character character, WorldTime atTime) {

			House house = character.GetHouseAtTime(atTime);
			return (house != null && house.GetActingHeadAtTime(atTime) == character);
		}

		/// <summary>
		/// Requires the character to have been a head of a house that ruled its home system at that
		/// time.
		/// </summary>
		public bool WasRuler(Character character, WorldTime atTime) {

			House house = character.GetHouseAtTime(atTime);

			return (house != null && WasRulingHouse(house, atTime)
					&& (house.GetLegalHeadAtTime(atTime) == character || house.GetActingHeadAtTime(atTime) == character));
		}

		/// <summary>
		/// Adds to WasRuler's test that the ruled system was its faction's capital at that time.
		/// </summary>
		public bool WasLeader(Character character, WorldTime atTime) {

			if (WasHead(character, atTime)) {

				House house = character.GetHouseAtTime(atTime);
				StarSystem starSystem = house.GetHomeSystemAtTime(atTime);
				if (starSystem != null && starSystem.GetRulingHouseAtTime(atTime) == house) {
					Faction faction = starSystem.GetFactionAtTime(atTime);
					if (faction != null && faction.GetCapitalSystemAtTime(atTime) == starSystem) {
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Adds to WasLeader's test that the faction was its league's master faction at that time.
		/// </summary>
		public bool WasArchon(Character character, WorldTime atTime) {

			if (WasHead(character, atTime)) {

				House house = character.GetHouseAtTime(atTime);
				StarSystem starSystem = house.GetHomeSystemAtTime(atTime);
				if (starSystem != null && starSystem.GetRulingHouseAtTime(atTime) == house) {
					Faction faction = starSystem.GetFactionAtTime(atTime);
					if (faction != null && faction.GetCapitalSystemAtTime(atTime) == starSystem) {
						Data.Entities.League league = faction.GetLeagueAtTime(atTime);
						if (league != null && league.GetMasterFactionAtTime(atTime) == faction) {
							return true;
						}
					}
				}
			}
			return false;
		}

		public bool WasCapitalSystem(StarSystem starSystem, WorldTime atTime) {

			Faction faction = starSystem.GetFactionAtTime(atTime);
			return (faction != null && faction.GetCapitalSystemAtTime(atTime) == starSystem);
		}

		internal bool WasRulingHouse(House house, WorldTime atTime) {

			StarSystem starSystem = house.GetHomeSystemAtTime(atTime);
			if (starSystem != null && starSystem.GetRulingHouseAtTime(atTime) == house) {
				return true;
			}

			return false;
		}

		internal bool WasLeadingHouse(House house, WorldTime atTime) {

			StarSystem starSystem = house.GetHomeSystemAtTime(atTime);
			if (starSystem != null && starSystem.GetRulingHouseAtTime(atTime) == house) {
				if (WasCapitalSystem(starSystem, atTime))
					return true;
			}

			return false;
		}

		/// <summary>
		/// WasLeadingHouse has already made sure the home system existed and was a capital, so the
		/// faction lookup follows the same home system.
		/// </summary>
		internal bool WasArchonHouse(House house, WorldTime atTime) {

			if (WasLeadingHouse(house, atTime)) {
				Faction faction = GetFactionAtTime(house, atTime);
				if (faction != null) {
					Data.Entities.League league = faction.GetLeagueAtTime(atTime);
					if (league != null && league.GetMasterFactionAtTime(atTime) == faction) {
						return true;
					}
				}
			}

			return false;
		}

		internal bool WasMasterFaction(Faction faction, WorldTime atTime) {

			Data.Entities.League league = faction.GetLeagueAtTime(atTime);
			if (league != null && league.GetMasterFactionAtTime(atTime) == faction) {
				return true;
			}

			return false;
		}

		/// <summary>
		/// Classifies the house at that time by the highest level it held. A house that did not
		/// rule its home system is Noble; a ruler of a non-capital system, or of a system with no
		/// faction, is Ruling; a capital ruler is Leading; and a capital ruler whose faction was
		/// the league master is Archon. A null house is Noble.
		/// </summary>
		public HouseType GetHouseTypeAtTime(House house, WorldTime atTime) {

			if (house != null) {

				StarSystem homeSystem = house.GetHomeSystemAtTime(atTime);
				if (homeSystem != null) {

					House rulingHouse = homeSystem.GetRulingHouseAtTime(atTime);
					if (rulingHouse != null && house == rulingHouse) {
						Faction faction = homeSystem.GetFactionAtTime(atTime);
						if (faction != null) {

							StarSystem capitalSystem = faction.GetCapitalSystemAtTime(atTime);
							if (capitalSystem != null && capitalSystem == homeSystem) {
								Data.Entities.League league = faction.GetLeagueAtTime(atTime);
								if (league != null && league.GetMasterFactionAtTime(atTime) == faction) {
									return HouseType.Archon;
								}

								return HouseType.Leading;
							}
						}

						return HouseType.Ruling;
					}
				}
			}

			return HouseType.Noble;
		}
		
		/// <summary>
		/// An acting head takes precedence over the legal head. The legal head is returned only
		/// when no acting head existed at that time.
		/// </summary>
		public Character GetCurrentHeadAtTime(House house, WorldTime atTime) {

			Character actingHead = house.GetActingHeadAtTime(atTime);
			if (actingHead != null)
				return actingHead;
			else
				return house.GetLegalHeadAtTime(atTime);
		}

		/// <summary>
		/// The current ruler is the current head of the house that ruled the system then, or null
		/// for an unclaimed system.
		/// </summary>
		public Character GetCurrentRulerAtTime(StarSystem starSystem, WorldTime atTime) {

			Character currentRuler = null;
			House house = starSystem.GetRulingHouseAtTime(atTime);
			if (house != null) {
				currentRuler = GetCurrentHeadAtTime(house, atTime);
			}

			return currentRuler;
		}

		/// <summary>
		/// The leader is the current head of the house ruling the capital at that time.
		/// </summary>
		public Character GetCurrentLeaderAtTime(Faction faction, WorldTime atTime) {

			Character currentLeader = null;
			StarSystem capitalSystem = faction.GetCapitalSystemAtTime(atTime);
			if (capitalSystem != null) {
				House house = capitalSystem.GetRulingHouseAtTime(atTime);
				if (house != null) {
					currentLeader = GetCurrentHeadAtTime(house, atTime);
				}
			}

			return currentLeader;
		}

		/// <summary>
		/// The archon is the current leader of the master faction at that time.
		/// </summary>
		public Character GetCurrentArchonAtTime(Data.Entities.League league, WorldTime atTime) {

			Character currentArchon = null;
			Faction masterFaction = league.GetMasterFactionAtTime(atTime);
			if (masterFaction != null) {
				currentArchon = GetCurrentLeaderAtTime(masterFaction, atTime);
			}

			return currentArchon;
		}

		public Character GetLegalRulerAtTime(StarSystem starSystem, WorldTime atTime) {

			House house = starSystem.GetRulingHouseAtTime(atTime);
			if (house == null)
				return null;

			return house.GetLegalHeadAtTime(atTime);
		}

		/// <summary>
		/// Unlike GetCurrentLeaderAtTime, this ignores any acting head.
		/// </summary>
		public Character GetLegalLeaderAtTime(Faction faction, WorldTime atTime) {
				
			House leadingHouse = GetLeadingHouseAtTime(faction, atTime);
			if (leadingHouse == null)
				return null;
						
			return leadingHouse.GetLegalHeadAtTime(atTime);
		}

		internal House GetLeadingHouseAtTime(Faction faction, WorldTime atTime) {

			StarSystem capitalSystem = faction.GetCapitalSystemAtTime(atTime);
			if (capitalSystem != null) {
				return capitalSystem.GetRulingHouseAtTime(atTime);
			}

			return null;
		}

		internal House GetArchonHouseAtTime(Data.Entities.League league, WorldTime atTime) {

			Faction faction = league.GetMasterFactionAtTime(atTime);
			// With no master faction at that time there is no archon house.
			return faction != null ? GetLeadingHouseAtTime(faction, atTime) : null;
		}

		internal StarSystem GetHomeSystemAtTime(Character character, WorldTime atTime) {

			House house = character.GetHouseAtTime(atTime);
			if (house != null) {
				return house.GetHomeSystemAtTime(atTime);
			}

			return null;
		}

		internal StarSystem GetCapitalSystemAtTime(Data.Entities.League league, WorldTime atTime) {

			Faction masterFaction = league.GetMasterFactionAtTime(atTime);
			if (masterFaction != null) {
				return masterFaction.GetCapitalSystemAtTime(atTime);
			}

			return null;
		}

		internal Faction GetFactionAtTime(House house, WorldTime atTime) {

			StarSystem starSystem = house.GetHomeSystemAtTime(atTime);
			if (starSystem != null) {
				return starSystem.GetFactionAtTime(atTime);
			}

			return null;
		}

		internal Faction GetFactionAtTime(Character character, WorldTime atTime) {

			House house = character.GetHouseAtTime(atTime);
			if (house != null) {
				return GetFactionAtTime(house, atTime);
			}

			return null;
		}

		internal Data.Entities.League GetLeagueAtTime(StarSystem starSystem, WorldTime atTime) {

			if (starSystem != null) {
				Faction faction = starSystem.GetFactionAtTime(atTime);
				if (faction != null) {
					return faction.GetLeagueAtTime(atTime);
				}
			}

			return null;
		}

		internal Data.Entities.League GetLeagueAtTime(House house, WorldTime atTime) {

			if (house != null) {

				StarSystem homeSystem = house.GetHomeSystemAtTime(atTime);
				if (homeSystem != null) {

					return GetLeagueAtTime(homeSystem, atTime);
				}
			}

			return null;
		}

		internal Data.Entities.League GetLeagueAtTime(Character character, WorldTime atTime) {

			if (character != null) {

				House house = character.GetHouseAtTime(atTime);
				if (house != null) {
					return GetLeagueAtTime(house, atTime);
				}
			}

			return null;
		}

		/// <summary>
		/// Maps an entity to its star system: a system is itself; a character is its location; a
		/// house is its home system; a faction is its capital; a league is its master faction's
		/// capital. Without a time the present properties are read. Other entity types give null.
		/// </summary>
		internal StarSystem GetLocationAtTime(Entity entity, WorldTime atTime = null) {

			StarSystem starSystem = entity as StarSystem;
			if (starSystem != null)
				return starSystem;

			Character character = entity as Character;
			if (character != null) {
				if (atTime != null)
					return character.GetLocationAtTime(atTime);
				else
					return character.Location;
			}

			House house = entity as House;
			if (house != null) {
				if (atTime != null)
					return house.GetHomeSystemAtTime(atTime);
				else
					return house.HomeSystem;
			}

			Faction faction = entity as Faction;
			if (faction != null) {
				if (atTime != null)
					return faction.GetCapitalSystemAtTime(atTime);
				else
					return faction.CapitalSystem;
			}

			Data.Entities.League league = entity as Data.Entities.League;
			if (league != null) {
				if (atTime != null)
					return GetCapitalSystemAtTime(league, atTime);
				else
					return league.GetCapitalSystem();
			}

			return null;
		}

		/// <summary>
		/// For a disabled faction, reads who ruled its capital shortly before the faction last held
		/// it. The lookup time keeps the same tick and steps back 50 sub-ticks, clamped at zero.
		/// For example, a last time of tick 10, sub-tick 120 reads tick 10, sub-tick 70, while
		/// sub-tick 30 reads tick 10, sub-tick 0.
		/// </summary>
		internal House GetLastLeadingHouse(Faction faction) {

			if (faction.IsEnabled)
				return faction.GetLeadingHouse();

			StarSystem capital = faction.CapitalSystem;
			WorldTime time = capital.GetLastTimeWhenFactionWas(faction);
			return capital.GetRulingHouseAtTime(new WorldTime(time.Tick, Math.Max(0, time.SubTick - 50)));
		}

		/// <summary>
		/// Same lookback as GetLastLeadingHouse, but returns the ruling house's current head
		/// (acting before legal) at that moment.
		/// </summary>
		internal Character GetLastCurrentLeader(Faction faction) {

			if (faction.IsEnabled)
				return faction.GetCurrentLeader();

			StarSystem capital = faction.CapitalSystem;
			WorldTime time = capital.GetLastTimeWhenFactionWas(faction);
			return GetCurrentRulerAtTime(capital, new WorldTime(time.Tick, Math.Max(0, time.SubTick - 50)));
		}

		#endregion

		#region NETWORK QUERIES (Generic Relationships)

		/// <summary>
		/// A system adds itself, a faction adds all its systems, and a league adds the systems of
		/// every member faction. Any other entity, such as a house or character, adds nothing. With
		/// no list given, a pooled list is rented for the caller.
		/// </summary>
		internal IList<StarSystem> AppendSystems(Entity domain, IList<StarSystem> systemList = null) {

			if (systemList == null)
				systemList = PooledList<StarSystem>.Get(314);

			StarSystem starSystem = domain as StarSystem;
			if (starSystem != null) {
				systemList.Add(starSystem);
			}
			else {
				Faction faction = domain as Faction;
				if (faction != null) {
					MemoryHelper.AddFromList<StarSystem, StarSystem>(systemList, faction.SystemList);
				}
				else {
					Data.Entities.League league = domain as Data.Entities.League;
					if (league != null) {
						for (int i = 0; i < league.FactionList.Count; i++) {
							MemoryHelper.AddFromList<StarSystem, StarSystem>(systemList, league.FactionList[i].SystemList);
						}
					}
				}
			}

			return systemList;
		}

		/// <summary>
		/// The cast works because AppendSystems rents a PooledList when none is passed.
		/// </summary>
		internal PooledList<StarSystem> GetSystems(Entity domain) {

			return AppendSystems(domain) as PooledList<StarSystem>;
		}

		/// <summary>
		/// Which nearby systems do not count as accessible. A system is foreign when it lies in a
		/// faction other than the house's, even if it is empty.
		/// </summary>
		internal enum ExcludeFromAccessible {
			/// <summary>
			/// Every nearby system is accessible.
			/// </summary>
			None,
			Foreign,
			/// <summary>
			/// Nearby systems of a faction at war with the house's faction are excluded; unclaimed
			/// systems stay accessible.
			/// </summary>
			AtWar,
		}

		/// <summary>
		/// A system is accessible to a house if it is in the house's domain, or nearby to a system
		/// of the domain and not excluded.
		/// </summary>
		internal bool IsAccessible(House house, StarSystem starSystem, ExcludeFromAccessible exclude) {

			// Builds the full accessible list on every call; the using block returns the pooled
			// list when done.
			using (var list = PooledList<StarSystem>.Get()) {
				return AppendAccessible(house, list, exclude).Contains(starSystem);
			}
		}

		/// <summary>
		/// Adds the systems of the house's domain, then every system near any of them, unless it is
		/// already in the list or excluded. The Contains check also keeps out duplicates between
		/// neighbours and anything the caller already put in the list. A null house leaves the list
		/// unchanged.
		/// </summary>
		internal IList<StarSystem> AppendAccessible(House house, IList<StarSystem> systemList, ExcludeFromAccessible exclude) {

			if (house == null)
				return systemList;
			var faction = house.GetFaction();
			// The rented domain list is disposed at the end of the block, which is why its systems
			// are copied into the caller's list first.
			using (var domainList = GetSystems(house.GetDomain())) {
				MemoryHelper.AddFromList<StarSystem, StarSystem>(systemList, domainList);
				for (int i = 0; i < domainList.Count; i++) {
					foreach (var nearby in domainList[i].Get<StarProximity>().NearbySystemList) {
						// With Foreign, unclaimed nearby systems are kept; with AtWar, the war
						// check is skipped when the house has no faction.
						if (systemList.Contains(nearby)
						    || (exclude == ExcludeFromAccessible.Foreign && nearby.Faction != null && nearby.Faction != faction)
						    || (exclude == ExcludeFromAccessible.AtWar && nearby.Faction != null && faction != null && Game.Domains.Get<WarDom>().AreAtWar(faction, nearby.Faction)))
							continue;
						systemList.Add(nearby);
					}
				}
			}
			return systemList;
		}

		/// <summary>
		/// A system belongs to a house's domain only if the house rules its home system and the
		/// candidate is that system, or, when that system is a capital, any system of the same
		/// faction, or, when the faction is the league master, any system of a faction in that
		/// league. Unclaimed candidates never belong.
		/// </summary>
		public bool IsMemberOfDomainOf(House house, StarSystem candidate) {

			if (house != null && candidate != null) {
				if (candidate.RulingHouse != null) {
					StarSystem capital = house.HomeSystem;
					if (capital != null && capital.RulingHouse == house) {
						if (candidate == capital)
							return true;
						else {
							if (candidate.Faction != null) {
								Faction faction = capital.Faction;
								if (faction != null && faction.CapitalSystem == capital) {
									if (candidate.Faction == faction)
										return true;
									else {
										if (candidate.Faction.League != null) {
											Data.Entities.League league = faction.League;
											if (league != null && league.MasterFaction == faction && candidate.Faction.League == league)
												return true;
										}
									}
								}
							}
						}
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Compares the candidate with the domain cast to each type in turn; a failed cast gives
		/// null, which never equals a non-null candidate. A House domain is always rejected here;
		/// use IsMemberOfDomainOf for houses.
		/// </summary>
		public bool IsMemberOf(Entity domain, StarSystem candidate) {

			if (candidate != null && domain != null) {
				if (!(domain is House)) {
					if ((domain as StarSystem) == candidate)
						return true;
					else {
						if (candidate.Faction != null) {
							if ((domain as Faction) == candidate.Faction)
								return true;
							else {
								if (candidate.Faction.League != null) {
									if ((domain as Data.Entities.League) == candidate.Faction.League)
										return true;
								}
							}
						}
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Two systems share a domain when they are the same system, or lie in the same faction or
		/// in factions of the same league.
		/// </summary>
		public bool AreMembersOfSameDomain(StarSystem starSystem, StarSystem otherStarSystem) {

			// This also makes two null systems share a domain.
			if (starSystem == otherStarSystem)
				return true;
			if (starSystem == null || otherStarSystem == null || starSystem.Faction == null || otherStarSystem.Faction == null)
				return false;
			return starSystem.Faction == otherStarSystem.Faction
			       || (starSystem.Faction.League != null && starSystem.Faction.League == otherStarSystem.Faction.League);
		}

		/// <summary>
		/// True when both are enabled and the subject's faction is the given faction, or has it as
		/// its master faction.
		/// </summary>
		public bool IsSubject(Faction faction, Character subject) {

			if (faction != null && subject != null && faction.IsEnabled && subject.IsEnabled) {
				Faction subjectFaction = subject.GetFaction();
				return (subjectFaction == faction || subjectFaction.GetMasterFaction() == faction);
			}

			return false;
		}

		/// <summary>
		/// Leagues return their Name regardless of the visibility flag, and unhandled entity types
		/// return an empty string.
		/// </summary>
		public string GetName(Entity entity, bool forceVisibility = true) {

			Character character = entity as Character;
			if (character != null)
				return character.GetName(forceVisibility);

			House house = entity as House;
			if (house != null)
				return house.GetName(forceVisibility);

			StarSystem starSystem = entity as StarSystem;
			if (starSystem != null)
				return starSystem.GetName(forceVisibility);

			Faction faction = entity as Faction;
			if (faction != null)
				return faction.GetName(forceVisibility);

			Data.Entities.League league = entity as Data.Entities.League;
			if (league != null)
				return league.Name;

			return string.Empty;
		}


		#endregion
	}
}
