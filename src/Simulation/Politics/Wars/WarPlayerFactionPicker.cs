/*
 * Accepts a faction as a player start only if none of its enemies has an OpponentPWC above 0.33 in
 * the defense of its capital. Master factions use their league's combat map, and other factions
 * use their own.
 */
using Telmetra.StarDynasties.Engine.Simulation.Combat.AI;
using Telmetra.StarDynasties.Engine.Simulation.Combat.Components;
using Telmetra.StarDynasties.Engine.Simulation.Initialisation;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Wars.Components;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Wars
{
  class WarPlayerFactionPicker : IPlayerFactionPicker
  {
    public bool IsValidCandidate(Faction faction)
    {
      CombatMap combatMap;
      if (!faction.IsMasterFaction())
      {
        combatMap = faction.Get<FactionCombatMap>();
      } else
      {
        combatMap = faction.League.Get<LeagueCombatMap>();
      }
      // A faction that is at war with nobody passes the check.
      foreach (var enemy in faction.Get<FactionWars>().GetFactionsConsideredAtWarWith())
      {
        if (combatMap.GetDefense(enemy, faction.CapitalSystem).OpponentPWC > 0.33f)
        {
          return false;
        }
      }
      return true;
    }
  }
}
