/*
 * Reassigns non-capital systems among a list of factions so each goes to the faction holding the
 * strongest owning claim on it, with earlier factions winning ties. Systems outside the listed
 * factions, and all capitals, are left alone.
 */
using System.Collections.Generic;
using System.Linq;
using log4net;
using Telmetra.StarDynasties.Engine.Claims;

using Telmetra.StarDynasties.Engine.Simulation.Claims.Components;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Scripts {
  internal class BorderRebalancer {
    private static readonly ILog Log = LogManager.GetLogger(typeof(BorderRebalancer));

    private readonly Game Game;

    private readonly CoreDom CoreDom;

    public BorderRebalancer(Game game) {
      Game = game;

      CoreDom = Game.Domains.Get<CoreDom>();
    }

    public void Do(params Faction[] orderedFactions) {
      Do(orderedFactions.ToList());
    }

    public void Do(List<Faction> orderedFactionList) {
      if (Log.IsDebugEnabled) {
        Log.Debug($"Rebalancing borders between {orderedFactionList.ToSeriesSentencePart()}");
      }
      var orderedClaimList = orderedFactionList.Select(f => f.Get<FactionClaims>()).ToList();
      // The systems are copied to a list first because ChangeFactionOfStarSystem moves systems
      // between the SystemLists being read.
      foreach (var starSystem in orderedFactionList.SelectMany(f => f.SystemList.Where(s => !s.IsCapitalSystem())).ToList()) {
        int index = -1;
        ClaimStrength valueToBeat = ClaimStrength.None;

        // The strict comparison keeps the first of equal strengths, so if factions 1 and 2 tie
        // highest, faction 1 wins; a claim must beat None to count, and with no such claim the
        // system stays where it is.
        for (int j = 0; j < orderedClaimList.Count; j++) {
          var ownStrength = orderedClaimList[j].GetOwningClaimStrength(starSystem);
          if (ownStrength > valueToBeat) {
            index = j;
            valueToBeat = ownStrength;
          }
        }

        if (Log.IsDebugEnabled) {
          if (index == -1) {
            Log.Debug($" - No claimant for {starSystem}");
          } else {
            Log.Debug($" - First claimant for {starSystem} is {orderedFactionList[index]}");
          }
        }

        if (index != -1 && orderedFactionList[index] != starSystem.Faction) {
          CoreDom.EdgeChanges.ChangeFactionOfStarSystem(starSystem, orderedFactionList[index], true);
        }
      }
    }

  }
}
