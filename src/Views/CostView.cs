/*
 * Wraps a simulation Cost so code outside the engine can read it, keeping the Game so that every
 * member can first assert the game is static. Callers can ask whether the cost is free or payable
 * by a character, get the cost as a LazyText, or append it to existing text.
 */
using System.Linq;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.Simulation.Politics;
using Telmetra.StarDynasties.Engine.Simulation.SocialStatus;
using Telmetra.StarDynasties.Engine.Suggestions;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Views {
  public class CostView : ITextAppendable {
    private Game Game;
    private Cost Cost;

    internal CostView(Game game, Cost cost) {
      Game = game;
      Cost = cost;
    }

    public bool IsFree() {
      Error.Assert(Game.IsStatic, "You cannot read that item of simulation data at this time");
      return Cost.IsFree;
    }

    /// <summary>
    /// Unwraps the CharacterView to its underlying Character, because Cost.CanPay works on the
    /// simulation model rather than on the view.
    /// </summary>
    public bool CanPay(CharacterView payingChar) {
      Error.Assert(Game.IsStatic, "You cannot read that item of simulation data at this time");
      return Cost.CanPay(payingChar.Character);
    }

    public LazyText GetSummary(CharacterView payingChar) {
      Error.Assert(Game.IsStatic, "You cannot read that item of simulation data at this time");
      return LazyText.Get(Cost);
    }

    public void AppendTo(LazyText text, TextContext context) {
      Error.Assert(Game.IsStatic, "You cannot read that item of simulation data at this time");
      text.Append(Cost, context);
    }
  }
}
