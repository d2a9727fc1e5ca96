/*
 * Extension helpers that answer questions about a league either through its master faction
 * (archons, archon house, capital) or by walking every member faction (systems, heads). The
 * master-faction lookups return null when the league or its master faction is null; GetArchons
 * returns an empty list instead. The system helpers expect a non-null league.
 */
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.Memory;

namespace Telmetra.StarDynasties.Engine.Data.Entities
{
    internal static class LeagueExtensions
    {
        public static bool IsPlayerLeague(this League league)
        {
            return league != null && league.MasterFaction.IsPlayerFaction();
        }

        /// <summary>
        /// Returns either null or the correct principle archon character for a league.
        /// </summary>
        /// <param name="league">The league.</param>
        /// <returns>The principal archon.</returns>
        public static Character GetLegalArchon(this League league)
        {
            // The legal, acting and current archon lookups differ only in which leader query they
            // forward to the master faction.
            if (league == null || league.MasterFaction == null)
            {
                return null;
            }

            return league.MasterFaction.GetLegalLeader();
        }

        public static Character GetActingArchon(this League league)
        {
            if (league == null || league.MasterFaction == null)
            {
                return null;
            }

            return league.MasterFaction.GetActingLeader();
        }

        public static Character GetCurrentArchon(this League league)
        {
            if (league == null || league.MasterFaction == null)
            {
                return null;
            }

            return league.MasterFaction.GetCurrentLeader();
        }

        public static IEnumerable<Character> GetArchons(this League league)
        {
            if (league == null || league.MasterFaction == null)
            {
                // An empty list rather than null lets callers enumerate the result without a null
                // check.
                return Memory.MemoryHelper.EmptyList<Character>();
            }

            return league.MasterFaction.LeaderList;
        }

        public static House GetArchonHouse(this League league)
        {
            if (league == null || league.MasterFaction == null)
            {
                return null;
            }

            return league.MasterFaction.GetLeadingHouse();
        }

        public static StarSystem GetCapitalSystem(this League league)
        {
            if (league == null || league.MasterFaction == null)
            {
                return null;
            }

            return league.MasterFaction.CapitalSystem;
        }

        public static int GetNumSystems(this League league)
        {
            // Sums the system counts over the member factions without building a list; for
            // example, factions with 3 and 5 systems give 8.
            int systemCount = 0;
            for (int i = 0; i < league.FactionList.Count; i++)
            {
                systemCount += league.FactionList[i].SystemList.Count;
            }
            return systemCount;
        }

        public static Memory.Collections.PooledList<StarSystem> GetSystems(this League league)
        {
            // Fetches a pooled list with a starting size of 115 and fills it through
            // AppendSystems. The cast back succeeds because AppendSystems returns the same list it
            // was given.
            return AppendSystems(league, Memory.Collections.PooledList<StarSystem>.Get(115)) as Memory.Collections.PooledList<StarSystem>;
        }

        public static IList<StarSystem> AppendSystems(this League league, IList<StarSystem> systemList)
        {
            for (int i = 0; i < league.FactionList.Count; i++)
            {
                // The systems of each faction are appended in FactionList order, after anything
                // already in the list.
                systemList.AddFromList(league.FactionList[i].SystemList);
            }
            return systemList;
        }

        public static IEnumerable<House> GetRulingHouses(this League league)
        {
            // Yields one ruling house per system, so a house that rules several systems appears
            // several times.
            return league.GetSystems().Select(s => s.RulingHouse);
        }

        public static IList<Character> AppendHeads(this League league, IList<Character> headList = null)
        {
            // For a null league a new pooled list is returned. Otherwise the heads of all member
            // factions go through FactionExtensions.AppendHeads with the given list.
            if (league == null)
            {
                return Memory.Collections.PooledList<Character>.Get();
            }

            return FactionExtensions.AppendHeads(league.FactionList, headList);
        }
    }
}
