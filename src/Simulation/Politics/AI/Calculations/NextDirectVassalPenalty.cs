/*
 * Calculation-tree leaf that returns the politics domain's fractional vassal-limit penalty that
 * would apply on the faction's next direct vassal, reading the faction from the context under a
 * key that defaults to "Actor".
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Simulation.Core;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.AI.Calculations
{
  internal class NextDirectVassalPenalty : CalculationNode
  {
    private readonly string FactionMKey;
    private readonly PoliticsDom PoliticsDom;

    public NextDirectVassalPenalty(Game game, string factionMKey = "Actor")
      : base(game, "The penalty from having too many direct vassals (on the next vassal)")
    {
      FactionMKey = factionMKey;
      // Resolved once at construction and reused on each evaluation.
      PoliticsDom = Game.Domains.Get<PoliticsDom>();
    }

    public override float GetValue(Dictionary<string, object> context)
    {
      Faction faction = context.GetFaction(FactionMKey);
      return PoliticsDom.VassalLimit.GetNextFractionPenalty(faction);
    }
  }
}
