/*
 * Exposes a War model's attacking and defending factions as faction views, calling ConfirmState
 * before each read.
 */
using Telmetra.StarDynasties.Engine.Views;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.Wars
{
  public class WarView : ViewBase
  {
    internal War War => (War)Model;

    public FactionView AttackingFaction
    {
      get
      {
        ConfirmState();
        return GetView<FactionView>(War.AttackingFaction);
      }
    }

    public FactionView DefendingFaction
    {
      get
      {
        ConfirmState();
        return GetView<FactionView>(War.DefendingFaction);
      }
    }

  }
}
