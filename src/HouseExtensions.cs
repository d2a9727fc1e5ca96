/*
 * Answers questions, mostly null-tolerant, about a house's place in the political ladder: its
 * heads, faction, league, type, domain and vassals. Rank rises from a noble house, to the house
 * ruling its home system, to the leading house when that system is its faction's capital, to the
 * archon house when that faction is its league's master faction. GetHouseType, GetDomain and
 * GetVassalHouses each walk this same ladder.
 */
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.Data.Entities;

namespace Telmetra.StarDynasties.Engine
{
    internal static class HouseExtensions
    {
        /// <summary>
        /// Note that IsPlayerHouse will return false when the game is being initialized
        /// </summary>
        public static bool IsPlayerHouse(this House house)
        {
            // The null check means a null house is never the player's house.
            return house != null && house == house.Game.PlayerHouse;
        }

		/// <summary>
		/// Gets the head of the house.
		/// </summary>
		/// <param name="house">The house.</param>
		/// <returns></returns>
		public static Character GetCurrentHead(this House house)
        {
            // An acting head takes precedence; the legal head is used only when there is no acting
            // head.
            return house == null ? null : (GetActingHead(house) ?? house.LegalHead);
        }

		public static Faction GetFaction(this House house)
		{
			return house == null || house.HomeSystem == null ? null : house.HomeSystem.Faction;
		}

		public static Character GetActingHead(this House house)
		{
			if (house == null) return null;
			return ((IHouseDataAccess)house).ActingHead;
		}

		public static bool IsRuling(this House house)
		{
			return house != null && house.HomeSystem != null && house.HomeSystem.RulingHouse == house;
		}

		public static bool IsLeading(this House house)
		{
			// IsRuling rejects a null house or home system, so HomeSystem is non-null by the time
			// the capital test runs.
			return house.IsRuling() && house.HomeSystem.IsCapitalSystem();
		}

		public static bool IsArchon(this House house)
		{
			return house.IsLeading() && house.GetFaction().IsMasterFaction();
		}

		/// <summary>
		/// Returns at the first failed step. A house ruling a non-capital system is Ruling; one
		/// ruling its faction's capital while its faction is not the league's master faction is
		/// Leading.
		/// </summary>
		public static HouseType GetHouseType(this House house)
		{
			if (house == null) return HouseType.Noble;

			StarSystem starSystem = house.HomeSystem;
			if (starSystem == null) return HouseType.Noble;

			House rulingHouse = starSystem.RulingHouse;
			if (house != rulingHouse) return HouseType.Noble;

			Faction faction = house.GetFaction();
			if (faction == null || faction.CapitalSystem != starSystem) return HouseType.Ruling;

			League league = faction.League;
			if (league != null && league.MasterFaction == faction) return HouseType.Archon;

			return HouseType.Leading;
		}

		public static IList<Character> AppendHeads(this IList<House> houseList, IList<Character> headList = null)
		{
			// Reserves two slots per house, one for each possible head, so three houses reserve
			// six. A null houseList returns the given list, or a new empty one.
			if (headList == null) headList = PooledList<Character>.Get(houseList == null ? 0 : houseList.Count * 2);
			if (houseList == null) return headList;

			for (int i = 0; i < houseList.Count; i++)
			{
				// Heads are appended to whatever the caller's list already held, and duplicates
				// are not removed.
				headList.AddFromList(houseList[i].HeadList);
			}
			return headList;
		}

		public static Character GetCurrentLeader(this House house)
		{
			if (house == null || house.HomeSystem == null) return null;

			return house.HomeSystem.GetCurrentLeader();
		}

		public static League GetLeague(this House house)
		{
			if (house == null || house.HomeSystem == null)
			{
				return null;
			}
			else
			{
				return house.HomeSystem.GetLeague();
			}
		}


		/// <summary>
		/// Returns the widest entity the house governs: the house itself, its home system, its
		/// faction or its league, using the same checks as GetHouseType.
		/// </summary>
		public static Entity GetDomain(this House house)
		{
			if (house == null) return null;

			StarSystem homeSystem = house.HomeSystem;
			if (homeSystem == null || homeSystem.RulingHouse != house) return house;

			Faction faction = homeSystem.Faction;
			if (faction == null || faction.CapitalSystem != homeSystem) return homeSystem;

			League league = faction.League;
			if (league == null || league.MasterFaction != faction) return faction;

			return league;
		}


		public static IEnumerable<House> GetVassalHouses(this House house)
		{
			StarSystem homeSystem = house?.HomeSystem;
			if (house == null || homeSystem == null || homeSystem.RulingHouse != house) return Enumerable.Empty<House>();

			Faction faction = homeSystem.Faction;
			// The ruling house of a non-capital system has every other house resident there as a
			// vassal.
			if (faction == null || faction.CapitalSystem != homeSystem) return homeSystem.ResidentHouseList.Where(h => h != house);

			if (faction.League != null && faction.League.MasterFaction == faction)
			{
				// A master-faction house gets its faction's vassal ruling houses plus the leading
				// house of each other faction in the league.
				return faction.GetVassalRulingHouses().Concat(faction.League.FactionList.Where(f => f != faction).Select(f => f.GetLeadingHouse()));
			}

			return faction.GetVassalRulingHouses();
		}


        /// <summary>
        /// Returns the Character which is acting as the Archon of the Archon Faction owned by a house's faction
        /// </summary>
        public static Character GetCurrentArchon(this House house)
        {
            if (house == null || house.HomeSystem == null) return null;

            return house.HomeSystem.GetCurrentArchon();
        }

        /// <summary>
        /// Returns the Character which is next in the archon legal inheritence of the Archon Faction owned by a house's faction
        /// </summary>
        public static Character GetLegalArchon(this House house)
        {
            if (house == null || house.HomeSystem == null) return null;

            return house.HomeSystem.GetLegalArchon();
        }
    }
}
