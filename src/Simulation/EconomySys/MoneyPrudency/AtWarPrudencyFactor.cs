/*
 * Prudency delta for a leader at war. For each faction considered at war with the leader's
 * faction, it takes the opponent PWC of the least favourable attack from that faction and keeps
 * the largest value, then scales it by the large money cost. Master factions read the league
 * combat map; others read their own. Non-leaders and factions with no wars give 0.
 */
using System;
using Telmetra.StarDynasties.Engine.Actions;

namespace Telmetra.StarDynasties.Engine.Simulation.EconomySys.MoneyPrudency {
  internal class AtWarPrudencyFactor : IMoneyPrudencyFactor {
    public float GetPrudencyPointDelta(Character character) {
      if (character.IsLeader()) {
        Faction faction = character.GetFaction();

        var combatMap = faction.IsMasterFaction()
          ? faction.League.Get<Telmetra.StarDynasties.Engine.Simulation.Combat.Components.LeagueCombatMap>()
          : (Telmetra.StarDynasties.Engine.Simulation.Combat.Components.CombatMap)
            faction.Get<Telmetra.StarDynasties.Engine.Simulation.Combat.Components.FactionCombatMap>();

        var factionWars = faction.Get<Telmetra.StarDynasties.Engine.Simulation.Politics.Wars.Components.FactionWars>();

        float maxPWC = 0;
        foreach (var enemyFaction in factionWars.GetFactionsConsideredAtWarWith()) {
          maxPWC = Math.Max(maxPWC, combatMap.GetLeastFavourableAttackFrom(enemyFaction).OpponentPWC);
        }

        return maxPWC * Cost.Money_Large.Money;
      }

      return 0;
    }
  }
}
