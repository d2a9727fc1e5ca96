/*
 * Story filter that passes characters DiplomacyDom accepts as possible ambassadors.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;
using Telmetra.StarDynasties.Engine.DiplomacySys;
namespace Telmetra.StarDynasties.Engine.Simulation.DiplomacySys.Creator {
    internal class CanBeAmbassadorFilter : Filter<Character> {
    private DiplomacyDom DiplomacyDom;
    public CanBeAmbassadorFilter()
      : base(null, null) {
    }
    protected override void OnRefsUpdated() {
      base.OnRefsUpdated();
      // Refreshed after the base update. It is null without a game, and PassesFilter dereferences
      // it.
      this.DiplomacyDom = this.Game == null ? null : this.Game.Domains.Get<DiplomacyDom>();
    }
    public override bool PassesFilter(Character character) {
      // A null character fails before DiplomacyDom is consulted.
      return character != null && this.DiplomacyDom.CanBeAmbassador(character);
    }
    public override string GetDescriptionScript() {
      return "available to be an ambassador";
    }
  }
}
