/*
 * Calculation-tree leaf that reads a faction from the evaluation context under a configurable key
 * (default "Actor") and returns the politics domain's fractional penalty for that faction's number
 * of direct vassals.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Simulation.Core;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.AI.Calculations
{
  internal class DirectVassalPenalty : CalculationNode
  {
    private readonly string FactionMKey;
    private readonly PoliticsDom PoliticsDom;

    public DirectVassalPenalty(Game game, string factionMKey = "Actor")
      : base(game, "The penalty from having too many direct vassals")
    {
      FactionMKey = factionMKey;
      // The domain is looked up once here and reused by every GetValue call.
      PoliticsDom = Game.Domains.Get<PoliticsDom>();
    }

    public override float GetValue(Dictionary<string, object> context)
    {
      Faction faction = context.GetFaction(FactionMKey);
      return PoliticsDom.VassalLimit.GetFractionPenalty(faction);
    }
  }
}
