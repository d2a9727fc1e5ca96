/*
 * Answers relationship queries over the graph of characters, houses, star systems, factions and
 * leagues, reading only the Masked* values on each entity's core component (CharacterCore,
 * HouseCore, StarSystemCore, FactionCore, LeagueCore). A query reads one component, follows one
 * edge and, for longer paths, hands the next entity to the overload for that type, so a character
 * query climbs character → house → home system → faction → league. In most queries a null entity
 * or a missing component ends the chain with null, or with an empty MemoryHelper list for list
 * queries, so callers need not check each step. On top of these edges the class ranks a house,
 * finds the widest domain it heads, finds its master, tests master relations and gathers the
 * systems of a domain into a pooled list. It keeps no state of its own besides the Game reference.
 */
using System;
using System.Collections.Generic;
using log4net;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Simulation.Core.Components;

namespace Telmetra.StarDynasties.Engine.Simulation.Core
{
    internal class CoreNetworkTraversalMasked
    {
        private readonly Game Game;

        public CoreNetworkTraversalMasked(Game game)
        {
            this.Game = game;
        }

        #region Directional Edges

        /// <summary>
        /// Reads the house straight from the character's CharacterCore; null when the character or
        /// its component is missing.
        /// </summary>
        public House GetHouse(Character character)
        {
            if (character != null)
            {
                CharacterCore characterEcsCore = character.Get<CharacterCore>();
                if (characterEcsCore != null)
                {
                    return characterEcsCore.MaskedHouse.Value;
                }
            }

            return null;
        }
        /// <summary>
        /// Goes through the character's house; a null house is passed on and the House overload
        /// turns it into null.
        /// </summary>
        public StarSystem GetHomeSystem(Character character)
        {
            if (character != null)
            {
                CharacterCore characterEcsCore = character.Get<CharacterCore>();
                if (characterEcsCore != null)
                {
                    return GetHomeSystem(characterEcsCore.MaskedHouse.Value);
                }
            }

            return null;
        }
        /// <summary>
        /// Character → house → home system → that system's faction, so the faction is that of the
        /// house's home system, not one stored on the character.
        /// </summary>
        public Faction GetFaction(Character character)
        {
            if (character != null)
            {
                CharacterCore characterEcsCore = character.Get<CharacterCore>();
                if (characterEcsCore != null)
                {
                    return GetFaction(characterEcsCore.MaskedHouse.Value);
                }
            }

            return null;
        }
        /// <summary>
        /// Resolves to the faction leader of the character's house's home system, which is the
        /// current head of the house ruling that faction's capital, not necessarily the head of the
        /// character's own house.
        /// </summary>
        public Character GetCurrentLeader(Character character)
        {
            if (character != null)
            {
                CharacterCore characterEcsCore = character.Get<CharacterCore>();
                if (characterEcsCore != null)
                {
                    return GetCurrentLeader(characterEcsCore.MaskedHouse.Value);
                }
            }

            return null;
        }
        /// <summary>
        /// The master of a character is the current head of the master house of the character's
        /// house; when that house has no master, GetCurrentHead(null) gives null.
        /// </summary>
        internal Character GetMaster(Character character)
        {
            if (character != null)
            {
                House house = GetHouse(character);
                if (house != null)
                {
                    House masterHouse = GetMaster(house);
                    return GetCurrentHead(masterHouse);
                }
            }

            return null;
        }

        #region House
        public StarSystem GetHomeSystem(House house)
        {
            if (house != null)
            {
                HouseCore houseEcsCore = house.Get<HouseCore>();
                if (houseEcsCore != null)
                {
                    return houseEcsCore.MaskedHomeSystem.Value;
                }
            }

            return null;
        }
        /// <summary>
        /// Falls back to MemoryHelper's empty list rather than null, so callers can loop over the
        /// result without a null check.
        /// </summary>
        public IList<Character> GetLivingMembers(House house)
        {
            if (house != null)
            {
                HouseCore houseEcsCore = house.Get<HouseCore>();
                if (houseEcsCore != null)
                {
                    return houseEcsCore.MaskedLivingMemberList;
                }
            }

            return MemoryHelper.EmptyList<Character>();
        }
        public Character GetLegalHead(House house)
        {
            if (house != null)
            {
                HouseCore houseEcsCore = house.Get<HouseCore>();
                if (houseEcsCore != null)
                {
                    return houseEcsCore.MaskedLegalHead.Value;
                }
            }

            return null;
        }
        /// <summary>
        /// Returns only the acting head, which may be null even when a legal head exists;
        /// GetCurrentHead combines the two.
        /// </summary>
        internal Character GetActingHead(House house)
        {
            if (house != null)
            {
                HouseCore houseEcsCore = house.Get<HouseCore>();
                if (houseEcsCore != null)
                {
                    return houseEcsCore.MaskedActingHead.Value;
                }
            }

            return null;
        }
        /// <summary>
        /// The house's faction is the faction of its home system; a house without a home system has
        /// no faction.
        /// </summary>
        public Faction GetFaction(House house)
        {
            if (house != null)
            {
                HouseCore houseEcsCore = house.Get<HouseCore>();
                if (houseEcsCore != null)
                {
                    return GetFaction(houseEcsCore.MaskedHomeSystem.Value);
                }
            }

            return null;
        }
        /// <summary>
        /// The acting head takes precedence over the legal head, e.g. a house with legal head A and
        /// acting head B returns B, and returns A once the acting head is null.
        /// </summary>
        public Character GetCurrentHead(House house)
        {
            if (house != null)
            {
                HouseCore houseEcsCore = house.Get<HouseCore>();
                if (houseEcsCore != null)
                {
                    if (houseEcsCore.MaskedActingHead.Value != null) { return houseEcsCore.MaskedActingHead.Value; }
                    return houseEcsCore.MaskedLegalHead.Value;
                }
            }

            return null;
        }
        /// <summary>
        /// Like the Character overload, this gives the leader of the faction holding the home
        /// system, which can be a head of another house.
        /// </summary>
        public Character GetCurrentLeader(House house)
        {
            if (house != null)
            {
                HouseCore houseEcsCore = house.Get<HouseCore>();
                if (houseEcsCore != null)
                {
                    return GetCurrentLeader(houseEcsCore.MaskedHomeSystem.Value);
                }
            }

            return null;
        }

        /// <summary>
        /// Ranks a house by how far up the ladder it rules: Noble unless it rules its home system;
        /// Ruling if that system is not its faction's capital or there is no faction; Leading if it
        /// is the capital but the faction is not its league's master; Archon if the faction is the
        /// league's master. Example: house H rules S, S is capital of F, F's league L has master F,
        /// so H is Archon.
        /// </summary>
        public HouseType GetHouseType(House house)
        {
            if (house != null)
            {
                StarSystem homeSystem = GetHomeSystem(house);
                if (homeSystem != null)
                {
                    House rulingHouse = GetRulingHouse(homeSystem);
                    // A system with no ruling house yields null here, which never equals the
                    // non-null house, so such a house stays Noble.
                    if (house == rulingHouse)
                    {
                        Faction faction = GetFaction(homeSystem);
                        if (faction != null && GetCapitalSystem(faction) == homeSystem)
                        {
                            League league = GetLeague(faction);
                            if (league != null && GetMasterFaction(league) == faction)
                            {
                                return HouseType.Archon;
                            }
                            else
                            {
                                return HouseType.Leading;
                            }
                        }
                        else
                        {
                            return HouseType.Ruling;
                        }
                    }
                }
            }

            // Reached for a null house, a house without a home system, and a house that does not
            // rule its home system.
            return HouseType.Noble;
        }

        public League GetLeague(House house)
        {
            if (house != null)
            {
                HouseCore houseEcsCore = house.Get<HouseCore>();
                if (houseEcsCore != null)
                {
                    return GetLeague(houseEcsCore.MaskedHomeSystem.Value);
                }
            }

            return null;
        }

        /// <summary>
        /// Follows the same ladder as GetHouseType but returns the widest entity the house heads:
        /// the house itself, its home system, its faction or its league. A missing component at any
        /// level stops the climb at the last entity reached. The house must not be null, since its
        /// component is read at once.
        /// </summary>
        public Entity GetDomain(House house)
        {
            HouseCore houseCore = house.Get<HouseCore>();
            if (houseCore == null)
            {
                return house;
            }

            StarSystem houseHomeSystem = houseCore.MaskedHomeSystem.Value;
            if (houseHomeSystem == null)
            {
                return house;
            }

            StarSystemCore houseHomeSystemCore = houseHomeSystem.Get<StarSystemCore>();
            if (houseHomeSystemCore == null)
            {
                return house;
            }

            // Only the ruling house of its home system can head anything beyond itself.
            if (house == houseHomeSystemCore.MaskedRulingHouse.Value)
            {
                Faction faction = houseHomeSystemCore.MaskedFaction.Value;
                if (faction == null)
                {
                    return houseHomeSystem;
                }

                FactionCore factionCore = faction.Get<FactionCore>();
                if (factionCore == null)
                {
                    return houseHomeSystem;
                }

                // A ruled system that is not the faction capital ends the climb at that system.
                if (houseHomeSystem == factionCore.MaskedCapitalSystem.Value)
                {
                    League league = factionCore.MaskedLeague.Value;
                    if (league == null)
                    {
                        return faction;
                    }

                    LeagueCore leagueCore = league.Get<LeagueCore>();
                    if (leagueCore == null)
                    {
                        return faction;
                    }

                    // The league is returned only when this faction is its master; a member
                    // faction's capital house heads the faction only.
                    if (faction == leagueCore.MaskedMasterFaction.Value)
                    {
                        return league;
                    }
                    return faction;
                }

                return houseHomeSystem;
            }
            
            return house;
        }

        /// <summary>
        /// Finds the house directly above this one by checking the first level where it is not on
        /// top: another house ruling its home system, else the house ruling its faction's capital,
        /// else the leading house of its league's master faction. Null means no component on the
        /// path, or the house heads its faction and the faction is independent or the league's
        /// master.
        /// </summary>
        internal House GetMaster(House house)
        {
            if (house == null)
            {
                return null;
            }
            HouseCore houseCore = house.Get<HouseCore>();
            if (houseCore == null)
            {
                return null;
            }
            StarSystem houseCapital = houseCore.MaskedHomeSystem.Value;
            if (houseCapital == null)
            {
                return null;
            }
            StarSystemCore houseSystemCore = houseCapital.Get<StarSystemCore>();
            if (houseSystemCore == null)
            {
                return null;
            }
            // A home system whose ruling house is null also returns here, giving null.
            if (houseSystemCore.MaskedRulingHouse.Value != house)
            {
                return houseSystemCore.MaskedRulingHouse.Value;
            }
            Faction faction = houseSystemCore.MaskedFaction.Value;
            if (faction == null)
            {
                return null;
            }
            FactionCore factionCore = faction.Get<FactionCore>();
            if (factionCore == null)
            {
                return null;
            }
            if (factionCore.MaskedCapitalSystem.Value != houseCapital)
            {
                // If the faction has no capital, GetRulingHouse(null) yields null.
                return GetRulingHouse(factionCore.MaskedCapitalSystem.Value);
            }
            League league = factionCore.MaskedLeague.Value;
            if (league == null)
            {
                return null;
            }
            LeagueCore leagueCore = league.Get<LeagueCore>();
            if (leagueCore == null)
            {
                return null;
            }
            if (leagueCore.MaskedMasterFaction.Value != faction)
            {
                return GetLeadingHouse(leagueCore.MaskedMasterFaction.Value);
            }
            // The league's master faction is this house's own faction, so nothing sits above it.
            return null;
        }
        #endregion

        #region StarSystem
        public Faction GetFaction(StarSystem starSystem)
        {
            if (starSystem != null)
            {
                StarSystemCore starSystemCore = starSystem.Get<StarSystemCore>();
                if (starSystemCore != null)
                {
                    return starSystemCore.MaskedFaction.Value;
                }
            }

            return null;
        }
        public House GetRulingHouse(StarSystem starSystem)
        {
            if (starSystem != null)
            {
                StarSystemCore starSystemCore = starSystem.Get<StarSystemCore>();
                if (starSystemCore != null)
                {
                    return starSystemCore.MaskedRulingHouse.Value;
                }
            }

            return null;
        }
        /// <summary>
        /// Gives the ruling house of the capital of the system's faction, which may differ from
        /// this system's own ruling house.
        /// </summary>
        public House GetLeadingHouse(StarSystem starSystem) 
        {
            if (starSystem != null)
            {
                StarSystemCore starSystemCore = starSystem.Get<StarSystemCore>();
                if (starSystemCore != null)
                {
                    return GetLeadingHouse(starSystemCore.MaskedFaction.Value);
                }
            }

            return null;
        }
        public League GetLeague(StarSystem starSystem)
        {
            if (starSystem != null)
            {
                StarSystemCore starSystemCore = starSystem.Get<StarSystemCore>();
                if (starSystemCore != null)
                {
                    return GetLeague(starSystemCore.MaskedFaction.Value);
                }
            }

            return null;
        }
        /// <summary>
        /// Uses the legal head only, ignoring any acting head; reached from GetLegalLeader.
        /// </summary>
        private Character GetLegalRuler(StarSystem starSystem)
        {
            if (starSystem != null)
            {
                StarSystemCore starSystemCore = starSystem.Get<StarSystemCore>();
                if (starSystemCore != null)
                {
                    return GetLegalHead(starSystemCore.MaskedRulingHouse.Value);
                }
            }

            return null;
        }
        /// <summary>
        /// Uses GetCurrentHead, so an acting head of the ruling house wins over its legal head.
        /// </summary>
        public Character GetCurrentRuler(StarSystem starSystem)
        {
            if (starSystem != null)
            {
                StarSystemCore starSystemCore = starSystem.Get<StarSystemCore>();
                if (starSystemCore != null)
                {
                    return GetCurrentHead(starSystemCore.MaskedRulingHouse.Value);
                }
            }

            return null;
        }
        public Character GetCurrentLeader(StarSystem starSystem)
        {
            if (starSystem != null)
            {
                StarSystemCore starSystemCore = starSystem.Get<StarSystemCore>();
                if (starSystemCore != null)
                {
                    return GetCurrentLeader(starSystemCore.MaskedFaction.Value);
                }
            }

            return null;
        }
        /// <summary>
        /// Chain: system → faction → league → master faction → capital → ruling house → current
        /// head; null at the first missing link.
        /// </summary>
        public Character GetCurrentArchon(StarSystem starSystem)
        {
            if (starSystem != null)
            {
                StarSystemCore starSystemCore = starSystem.Get<StarSystemCore>();
                if (starSystemCore != null)
                {
                    return GetCurrentArchon(starSystemCore.MaskedFaction.Value);
                }
            }

            return null;
        }
        #endregion

        #region Faction
        public StarSystem GetCapitalSystem(Faction faction)
        {
            if (faction != null)
            {
                FactionCore factionCore = faction.Get<FactionCore>();
                if (factionCore != null)
                {
                    return factionCore.MaskedCapitalSystem.Value;
                }
            }

            return null;
        }
        /// <summary>
        /// Empty MemoryHelper list instead of null when the faction or its component is missing.
        /// </summary>
        public IList<StarSystem> GetSystems(Faction faction)
        {
            if (faction != null)
            {
                FactionCore factionCore = faction.Get<FactionCore>();
                if (factionCore != null)
                {
                    return factionCore.MaskedSytemList;
                }
            }

            return MemoryHelper.EmptyList<StarSystem>();
        }
        public League GetLeague(Faction faction)
        {
            if (faction != null)
            {
                FactionCore factionCore = faction.Get<FactionCore>();
                if (factionCore != null)
                {
                    return factionCore.MaskedLeague.Value;
                }
            }

            return null;
        }
        /// <summary>
        /// Returns the league's master faction only when it is another faction; null when this
        /// faction is the master or has no league, because GetMasterFaction(null) is null and null
        /// differs from the non-null faction.
        /// </summary>
        internal Faction GetMasterFaction(Faction faction)
        {
            if (faction != null)
            {
                FactionCore factionCore = faction.Get<FactionCore>();
                if (factionCore != null)
                {
                    Faction masterFaction = GetMasterFaction(factionCore.MaskedLeague.Value);

                    if (masterFaction != faction)
                    {
                        return masterFaction;
                    }
                }
            }

            return null;
        }
        /// <summary>
        /// A faction's leading house is the ruling house of its capital system.
        /// </summary>
        internal House GetLeadingHouse(Faction faction)
        {
            if (faction != null)
            {
                FactionCore factionCore = faction.Get<FactionCore>();
                if (factionCore != null)
                {
                    return GetRulingHouse(factionCore.MaskedCapitalSystem.Value);
                }
            }

            return null;
        }
        /// <summary>
        /// Legal head of the house ruling the capital; GetCurrentLeader gives the acting head
        /// instead when one is set.
        /// </summary>
        public Character GetLegalLeader(Faction faction)
        {
            if (faction != null)
            {
                FactionCore factionCore = faction.Get<FactionCore>();
                if (factionCore != null)
                {
                    return GetLegalRuler(factionCore.MaskedCapitalSystem.Value);
                }
            }

            return null;
        }
        public Character GetCurrentLeader(Faction faction)
        {
            if (faction != null)
            {
                FactionCore factionCore = faction.Get<FactionCore>();
                if (factionCore != null)
                {
                    return GetCurrentRuler(factionCore.MaskedCapitalSystem.Value);
                }
            }

            return null;
        }
        /// <summary>
        /// The archon is the current leader of the league's master faction, reached through the
        /// private League overload.
        /// </summary>
        public Character GetCurrentArchon(Faction faction)
        {
            if (faction != null)
            {
                FactionCore factionCore = faction.Get<FactionCore>();
                if (factionCore != null)
                {
                    return GetCurrentArchon(factionCore.MaskedLeague.Value);
                }
            }

            return null;
        }
        #endregion

        #region League
        internal Faction GetMasterFaction(League league)
        {
            if (league != null)
            {
                LeagueCore leagueCore = league.Get<LeagueCore>();
                if (leagueCore != null)
                {
                    return leagueCore.MaskedMasterFaction.Value;
                }
            }

            return null;
        }
        /// <summary>
        /// Empty MemoryHelper list instead of null when the league or its component is missing.
        /// </summary>
        internal IList<Faction> GetFactions(League league)
        {
            if (league != null)
            {
                LeagueCore leagueCore = league.Get<LeagueCore>();
                if (leagueCore != null)
                {
                    return leagueCore.MaskedFactionList;
                }
            }

            return MemoryHelper.EmptyList<Faction>();
        }
        private Character GetCurrentArchon(League league)
        {
            if (league != null)
            {
                LeagueCore leagueCore = league.Get<LeagueCore>();
                if (leagueCore != null)
                {
                    return GetCurrentLeader(leagueCore.MaskedMasterFaction.Value);
                }
            }

            return null;
        }
        /// <summary>
        /// Leading house of the league's master faction, i.e. the ruling house of that faction's
        /// capital.
        /// </summary>
        internal House GetArchonHouse(League league)
        {
            if (league != null)
            {
                LeagueCore leagueCore = league.Get<LeagueCore>();
                if (leagueCore != null)
                {
                    return GetLeadingHouse(leagueCore.MaskedMasterFaction.Value);
                }
            }

            return null;
        }
        #endregion
        #endregion

        #region Derivative Links

        /// <summary>
        /// Appends the systems a domain covers to systemList, taking a new list from PooledList
        /// when none is given: a StarSystem adds itself, a Faction adds its system list, a League
        /// adds the systems of every member faction that has a FactionCore. Any other entity type,
        /// such as a House, adds nothing. Entries are appended after what the list already holds,
        /// without checking for a system already present.
        /// </summary>
        public IList<StarSystem> AppendSystems(
            Entity domain,
            IList<StarSystem> systemList = null)
        {
            if (systemList == null)
            {
                systemList = PooledList<StarSystem>.Get(314);
            }


            StarSystem asStarSystem = domain as StarSystem;
            if (asStarSystem != null)
            {
                systemList.Add(asStarSystem);
                return systemList;
            }


            Faction asFaction = domain as Faction;
            if (asFaction != null)
            {
                FactionCore factionCore = asFaction.Get<FactionCore>();
                if (factionCore == null)
                {
                    return systemList;
                }

                MemoryHelper.AddFromList(systemList, factionCore.MaskedSytemList);
                return systemList;
            }


            League asLeague = domain as League;
            if (asLeague != null)
            {
                LeagueCore leagueCore = asLeague.Get<LeagueCore>();
                if (leagueCore == null)
                {
                    return systemList;
                }
                // Member factions without a FactionCore are skipped instead of ending the loop.
                for (int i = 0; i < leagueCore.MaskedFactionList.Count; i++)
                {
                    FactionCore factionCore = leagueCore.MaskedFactionList[i].Get<FactionCore>();
                    if (factionCore != null)
                    {
                        MemoryHelper.AddFromList(systemList, factionCore.MaskedSytemList);
                    }
                }
                return systemList;
            }

            return systemList;
        }

        /// <summary>
        /// Passes no list, so AppendSystems always takes a new one from PooledList and the cast to
        /// PooledList matches.
        /// </summary>
        public PooledList<StarSystem> GetSystems(
            Entity domain)
        {
            return AppendSystems(domain) as PooledList<StarSystem>;
        }
        /// <summary>
        /// Takes the same cases as AppendSystems: a system adds itself, a faction its systems, a
        /// league the systems of its member factions.
        /// </summary>
        public IList<StarSystem> AppendNearbySystems(Entity domain, IList<StarSystem> systemList = null)
        {
            if (systemList == null)
            {
                systemList = PooledList<StarSystem>.Get(314);
            }


            StarSystem asStarSystem = domain as StarSystem;
            if (asStarSystem != null)
            {
                systemList.Add(asStarSystem);
                return systemList;
            }


            Faction asFaction = domain as Faction;
            if (asFaction != null)
            {
                FactionCore factionCore = asFaction.Get<FactionCore>();
                if (factionCore == null)
                {
                    return systemList;
                }

                MemoryHelper.AddFromList(systemList, factionCore.MaskedSytemList);
                return systemList;
            }


            League asLeague = domain as League;
            if (asLeague != null)
            {
                LeagueCore leagueCore = asLeague.Get<LeagueCore>();
                if (leagueCore == null)
                {
                    return systemList;
                }
                for (int i = 0; i < leagueCore.MaskedFactionList.Count; i++)
                {
                    FactionCore factionCore = leagueCore.MaskedFactionList[i].Get<FactionCore>();
                    if (factionCore != null)
                    {
                        MemoryHelper.AddFromList(systemList, factionCore.MaskedSytemList);
                    }
                }
                return systemList;
            }

            return systemList;
        }
        /// <summary>
        /// Like GetSystems(Entity), the result is a new list taken from the pool because no list is
        /// passed.
        /// </summary>
        public PooledList<StarSystem> GetNearbySystems(Entity domain)
        {
            return AppendNearbySystems(domain) as PooledList<StarSystem>;
        }


        #region Boolean
        /// <summary>
        /// Checks only the direct master in each direction. Two null houses give true, since
        /// GetMaster(null) is null.
        /// </summary>
        public bool IsEitherMasterOfOther(House house, House otherHouse)
        {
            return GetMaster(house) == otherHouse || GetMaster(otherHouse) == house;
        }
        /// <summary>
        /// Walks up the master chain from the subject one step at a time and returns true when a
        /// step reaches master; the subject itself does not count. The loop ends only when the
        /// chain reaches null or master.
        /// </summary>
        public bool IsDirectOrIndirectMaster(Character master, Character subject)
        {
            Character iterationMaster = subject;
            while (iterationMaster != null)
            {
                iterationMaster = GetMaster(iterationMaster);
                if (iterationMaster == master)
                {
                    return true;
                }
            }

            return false;
        }
        /// <summary>
        /// Same walk as the Character overload, over GetMaster(House).
        /// </summary>
        public bool IsDirectOrIndirectMaster(House master, House subject)
        {
            House iterationMaster = subject;
            while (iterationMaster != null)
            {
                iterationMaster = GetMaster(iterationMaster);
                if (iterationMaster == master)
                {
                    return true;
                }
            }

            return false;
        }
        /// <summary>
        /// True when master is the master faction of a league that subject also belongs to; a
        /// faction that is its league's master counts as master of itself.
        /// </summary>
        public bool IsMaster(Faction master, Faction subject)
        {
            League league = GetLeague(master);
            return league != null && GetMasterFaction(league) == master && GetLeague(subject) == league;
        }
        #endregion
        #endregion



        #region Logging
        private static ILog Log = LogManager.GetLogger(typeof(CoreNetworkTraversalMasked));
        #endregion
    }
}
