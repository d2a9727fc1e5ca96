/*
 * Prudency delta for a leader with a colonized but unpopulated star system nearby: half the wealth
 * invested by the rebuild colony action. Master factions use the league's nearby list; others use
 * their own. The first match returns, so further such systems add nothing, and if none is found
 * the delta is 0.
 */
using Telmetra.StarDynasties.Engine.EconomySys;
using Telmetra.StarDynasties.Engine.ProximitySys;
using Telmetra.StarDynasties.Engine.Simulation.ProximitySys.Components;

namespace Telmetra.StarDynasties.Engine.Simulation.EconomySys.MoneyPrudency {
  internal class CanRebuildColonyPrudencyFactor : IMoneyPrudencyFactor {
    public float GetPrudencyPointDelta(Character character) {
      if (character.IsLeader()) {
        Faction faction = character.GetFaction();

        var list
          = faction.IsMasterFaction()
            ? faction.League.Get<LeagueProximity>().NearbySystemList
            : faction.Get<FactionProximity>().NearbySystemList;

        for (int i = 0; i < list.Count; i++) {
          StarSystem system = list[i];
          if (system.IsColonized && !system.IsPopulated()) {
            return RebuildColonyAction.WealthInvested * 0.5f;
          }
        }
      }

      return 0;
    }
  }
}
