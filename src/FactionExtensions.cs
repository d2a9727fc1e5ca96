/*
 * Extension helpers that read a faction's status, leaders, rulers and league role, mostly
 * returning null, false or an empty sequence for a null faction. Leadership goes through the
 * capital system's ruling house. Vassals are the rulers of the other systems and, for a league's
 * master faction, the leaders of the league's other factions. The Append methods fill a list the
 * caller passes or, when none is given, a PooledList taken with a size hint, so one list can
 * gather results across several factions.
 */
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine
{
  static class FactionExtensions
  {
    public static bool IsAlive(this Faction faction)
    {
      // Alive means enabled and holding at least one system.
      return faction != null && faction.IsEnabled && faction.SystemList.Any();
    }

    public static bool IsPlayerFaction(this Faction faction)
    {
      // Compares against the faction of the player's house; false when there is no player house.
      return faction != null && faction.Game.PlayerHouse != null && faction == faction.Game.PlayerHouse.GetFaction();
    }

    public static IEnumerable<House> GetRulingHouses(this Faction faction)
    {
      if (faction == null)
      {
        return Enumerable.Empty<House>();
      }
      // Yields one entry per system that has a ruling house, so a house ruling several systems
      // appears more than once.
      return faction.SystemList.Where(s => s.RulingHouse != null).Select(s => s.RulingHouse);
    }

    public static IList<Character> AppendRulers(this Faction faction, IList<Character> rulerList = null)
    {
      if (rulerList == null)
      {
        rulerList = PooledList<Character>.Get(64);
      }
      if (faction != null)
      {
        faction.SystemList.AppendRulers(rulerList);
      }

      return rulerList;
    }

    public static PooledList<Character> GetRulers(this Faction faction)
    {
      // The cast returns the pooled list that AppendRulers created, since no list is passed in.
      return AppendRulers(faction) as PooledList<Character>;
    }

    public static IList<Character> AppendRulers(this IList<Faction> factionList, IList<Character> rulerList = null)
    {
      if (rulerList == null)
      {
        // Example: 3 factions give a hint of 3 * 32 * 2 = 192 rulers.
        rulerList = PooledList<Character>.Get(factionList == null ? 0 : factionList.Count * Faction.MaxExpectedSystemsInFaction * 2);
      }

      if (factionList != null)
      {
        for (int i = 0; i < factionList.Count; i++)
        {
          // Passing the shared list makes each faction append into it instead of allocating its
          // own.
          AppendRulers(factionList[i], rulerList);
        }
      }

      return rulerList;
    }

    public static House GetLeadingHouse(this Faction faction)
    {
      // The leading house is the capital's ruling house; a disabled faction or one with no capital
      // has none.
      if (faction != null && faction.IsEnabled && faction.CapitalSystem != null)
      {
        return faction.CapitalSystem.RulingHouse;
      }

      return null;
    }

    public static Character GetLegalLeader(this Faction faction)
    {
      if (faction == null)
      {
        return null;
      }

      House primaryHouse = faction.GetLeadingHouse();
      if (primaryHouse == null)
      {
        // It's possible that nobody is in charge of a system (either currently (temporarily?) or permanently)
        return null;
      }
      // Returns the house's legal head; GetActingLeader and GetCurrentLeader follow the same path
      // but ask the house for its acting or current head.
      return primaryHouse.LegalHead;
    }

    public static Character GetActingLeader(this Faction faction)
    {
      if (faction == null)
      {
        return null;
      }

      House primaryHouse = faction.GetLeadingHouse();
      if (primaryHouse == null)
      {
        // It's possible that nobody is in charge of a system (either currently (temporarily?) or permanently)
        return null;
      }
      return primaryHouse.GetActingHead();
    }

    public static Character GetCurrentLeader(this Faction faction)
    {
      if (faction == null)
      {
        return null;
      }

      House primaryHouse = faction.GetLeadingHouse();
      if (primaryHouse == null)
      {
        // It's possible that nobody is in charge of a system (either currently (temporarily?) or permanently)
        return null;
      }
      return primaryHouse.GetCurrentHead();
    }

    public static IList<Character> AppendLeaders(this IList<Faction> factionList, IList<Character> leaderList = null)
    {
      if (leaderList == null)
      {
        // Hint of two per faction; each faction contributes its capital's rulers through
        // LeaderList.
        leaderList = PooledList<Character>.Get(factionList == null ? 0 : factionList.Count * 2);
      }

      if (factionList != null)
      {
        for (int i = 0; i < factionList.Count; i++)
        {
          MemoryHelper.AddFromList<Character, Character>(leaderList, factionList[i].LeaderList);
        }
      }

      return leaderList;
    }

    public static IList<Character> AppendHeads(this Faction faction, IList<Character> headList = null)
    {
      if (headList == null)
      {
        // Fixed capacity hint that does not depend on the input.
        headList = PooledList<Character>.Get(2048);
      }

      if (faction != null)
      {
        faction.SystemList.AppendHeads(headList);
      }

      return headList;
    }

    public static IList<Character> AppendHeads(this IList<Faction> factionList, IList<Character> headList = null)
    {
      if (headList == null)
      {
        headList = PooledList<Character>.Get(20096);
      }

      if (factionList != null)
      {
        for (int i = 0; i < factionList.Count; i++)
        {
          AppendHeads(factionList[i], headList);
        }
      }

      return headList;
    }

    public static IList<StarSystem> AppendSystems(this IList<Faction> factionList, IList<StarSystem> systemList = null)
    {
      if (systemList == null)
      {
        // Example: 4 factions hint 4 * 32 = 128 systems.
        systemList = PooledList<StarSystem>.Get(factionList == null ? 0 : factionList.Count * Faction.MaxExpectedSystemsInFaction);
      }

      if (factionList != null)
      {
        for (int i = 0; i < factionList.Count; i++)
        {
          MemoryHelper.AddFromList<StarSystem, StarSystem>(systemList, factionList[i].SystemList);
        }
      }

      return systemList;
    }


    public static IEnumerable<Character> GetCurrentRulers(this Faction faction)
    {
      if (faction == null)
      {
        return Enumerable.Empty<Character>();
      }
      // One head per ruling system with duplicates kept; null heads are not filtered here, unlike
      // in the vassal variants below.
      return faction.GetRulingHouses().Select(h => h.GetCurrentHead());
    }

    public static IEnumerable<Character> GetVassalLegalRulers(this Faction faction)
    {
      if (faction == null)
      {
        return Enumerable.Empty<Character>();
      }
      // Null legal heads are dropped.
      return faction.GetVassalRulingHouses().Select(h => h.LegalHead).Where(h => h != null);
    }

    public static IEnumerable<Character> GetVassalCurrentRulers(this Faction faction)
    {
      if (faction == null)
      {
        return Enumerable.Empty<Character>();
      }

      return faction.GetVassalRulingHouses().Select(h => h.GetCurrentHead()).Where(h => h != null);
    }

    /// <summary>
    /// A lazy iterator: the null check and every lookup run only when it is enumerated, so results
    /// reflect the state at that moment.
    /// </summary>
    public static IEnumerable<Character> GetAllCurrentVassals(this Faction faction)
    {
      if (faction == null)
      {
        yield break;
      }

      foreach (StarSystem system in faction.SystemList)
      {
        // The capital is skipped because its ruler leads the faction.
        if (system != faction.CapitalSystem)
        {
          Character vassalRuler = system.GetCurrentRuler();
          if (vassalRuler != null)
          {
            yield return vassalRuler;
          }
        }
      }

      if (faction.IsMasterFaction()) // Master Faction gets all the leaders
      {
        foreach (Faction vassalFaction in faction.League.FactionList)
        {
          // The master's own leader is excluded; every other league faction contributes its
          // current leader when it has one.
          if (vassalFaction != faction)
          {
            Character leader = vassalFaction.GetCurrentLeader();
            if (leader != null)
            {
              yield return leader;
            }
          }
        }
      }
    }

    public static IEnumerable<House> GetVassalRulingHouses(this Faction faction)
    {
      if (faction == null)
      {
        return Enumerable.Empty<House>();
      }
      House mainHouse = faction.GetLeadingHouse();
      if (mainHouse == null)
      {
        // Faction with no houses
        return Enumerable.Empty<House>();
      }
      else
      {
        // Excludes every system the leading house rules, including non-capital ones, whereas
        // GetAllCurrentVassals skips only the capital system.
        return faction.GetRulingHouses().Where(h => h != mainHouse);
      }
    }

    public static bool IsMasterFaction(this Faction faction)
    {
      return faction != null && faction.League != null && faction == faction.League.MasterFaction;
    }

    public static bool IsIndependentFaction(this Faction faction)
    {
      return faction != null && faction.League == null;
    }

    public static bool IsVassalFaction(this Faction faction)
    {
      // For a non-null faction, master, vassal and independent are mutually exclusive; a null
      // faction is none of them.
      return faction != null && faction.League != null && faction != faction.League.MasterFaction;
    }

    public static bool IsSovereign(this Faction faction)
    {
      // A null faction gives false, since both checks reject null.
      return faction.IsIndependentFaction() || faction.IsMasterFaction();
    }

    public static Character GetCurrentArchon(this Faction faction)
    {
      if (faction != null && faction.League != null)
      {
        return faction.League.GetCurrentArchon();
      }
      else
      {
        return null;
      }
    }

    public static Character GetLegalArchon(this Faction faction)
    {
      if (faction != null && faction.League != null)
      {
        return faction.League.GetLegalArchon();
      }
      else
      {
        return null;
      }
    }

    public static House GetArchonHouse(this Faction faction)
    {
      if (faction != null && faction.League != null)
      {
        return faction.League.GetArchonHouse();
      }
      else
      {
        return null;
      }
    }

    public static Faction GetMasterFaction(this Faction faction)
    {
      // Null for the master faction itself and for independents.
      if (faction != null && faction.League != null && faction.League.MasterFaction != faction)
      {
        return faction.League.MasterFaction;
      }
      return null;
    }

    /// <summary>
    /// Used to adjust the treatment of a faction.  Contacts, spies etc. are with the whole league
    /// whereas war, unification are typically individual faction to other faction.
    /// </summary>
    /// <returns>null or the league of a master faction, or retuns the faction</returns>
    public static object GetLeagueIfMaster(this Faction faction)
    {
      // Callers must handle both a League and a Faction as the result; a null faction comes back
      // as null.
      if (faction.IsMasterFaction())
      {
        return faction.League;
      }
      return faction;
    }
  }
}
