/*
 * Story filter that passes an ambassador when the head of their own house could swap them out now,
 * using the same check as the player action.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;
namespace Telmetra.StarDynasties.Engine.Simulation.Diplomacy.Creator {
    internal class CanSwapAmbassadorFilter : Filter<Character> {
    private Telmetra.StarDynasties.Engine.DiplomacySys.DiplomacyDom DiplomacyDom;
    public CanSwapAmbassadorFilter()
      : base(null, null) {
      this.HelpInfo = "Can this ambassador be swapped by their house's current head?";
    }
    protected override void OnRefsUpdated() {
      // Set to null when there is no game, and PassesFilter dereferences it, so filtering needs a
      // game first.
      this.DiplomacyDom = this.Game == null ? (Telmetra.StarDynasties.Engine.DiplomacySys.DiplomacyDom) null : this.Game.Domains.Get<Telmetra.StarDynasties.Engine.DiplomacySys.DiplomacyDom>();
    }
    public override bool PassesFilter(Character currentAmbassador) {
      // The actor passed is the ambassador's own head, which satisfies the check's rule that actor
      // and ambassador share a house.
      return this.DiplomacyDom.SwapAmbassador.CanSwapAmbassador(currentAmbassador.GetCurrentHead(), currentAmbassador);
    }
    public override string GetDescriptionScript() {
      return "swappable with another ambassador";
    }
  }
}
