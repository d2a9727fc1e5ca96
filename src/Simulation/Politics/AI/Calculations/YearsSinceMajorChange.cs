/*
 * Calculation-tree leaf giving the years since a faction's last major political change, taken as
 * the later of its last league change and its last capital-system change.
 */
using System;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.AI.Calculations
{
  internal class YearsSinceMajorChange : CalculationNode
  {
    private readonly string FactionMKey;

    public YearsSinceMajorChange(Game game, string factionMKey = "Actor")
      : base(game)
    {
      FactionMKey = factionMKey;
    }

    public override LazyText GetName(Dictionary<string, object> context)
    {
      return
        LazyText.Get("Years since Last Major Political Change for ",
                     context.GetFaction(FactionMKey));
    }

    public override float GetValue(Dictionary<string, object> context)
    {
      Faction faction = context.GetFaction(FactionMKey);
      // A faction with no league timestamp counts it as tick 0, so only the capital change
      // applies. Example: current tick 500, league changed at 300, capital at 420; Max picks 420,
      // and 80 ticks are converted to years.
      return TimeDom.TicksToYears(Game.Galaxy.CurrentTime.Tick -
                                  Math.Max(faction.League_LastModifiedTime?.Tick ?? 0,
                                           faction.CapitalSystem_LastModifiedTime.Tick));
    }
  }
}
