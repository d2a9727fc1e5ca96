/*
 * Exposes a star system's per-turn rebellion probability to story scripts as a percentage.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Property;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics.SystemRebellion.Creator {
  internal class SystemRebellionRiskProperty : NumericProperty<StarSystem> {
    private PoliticsDom PoliticsDom;

    public SystemRebellionRiskProperty() : base(
      null,
      "Percentage probability that the system will rebel in one turn",
      0,
      100
    ) { }

    protected override void OnRefsUpdated() {
      if (Game == null) {
        PoliticsDom = null;
        return;
      }

      PoliticsDom = Game.Domains.Get<PoliticsDom>();
    }

    public override float GetValue(StarSystem starSystem) {
      // The probability is scaled, so 0.25 reads as 25; PoliticsDom is null without a game, so
      // this needs one.
      return PoliticsDom.SystemRebellion.GetProb(starSystem) * 100;
    }

    public override string GetDescriptionScript() {
      return "system rebellion risk";
    }
  }
}
