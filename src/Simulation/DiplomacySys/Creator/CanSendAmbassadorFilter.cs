/*
 * Relationship filter that passes a house when DiplomacyDom says it can send an ambassador to the
 * house named by the other link.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;
using Telmetra.StarDynasties.Engine.DiplomacySys;
namespace Telmetra.StarDynasties.Engine.Simulation.DiplomacySys.Creator {
    internal class CanSendAmbassadorFilter : FilterOnRelationship<House, House> {
    private DiplomacyDom DiplomacyDom;
    public CanSendAmbassadorFilter()
      : base(null) {
      this.HelpInfo = "Can this house send an ambassador to the other house?";
    }
    protected override void OnRefsUpdated() {
      // Resolved whenever the story references update, and null without a game.
      this.DiplomacyDom = this.Game == null ? null : this.Game.Domains.Get<DiplomacyDom>();
    }
    public override bool PassesFilter(House house) {
      House otherHouse = this.OtherLink.Get();
      // An unset other link fails the filter before DiplomacyDom is called.
      return otherHouse != null && this.DiplomacyDom.CanSendAmbassador(house, otherHouse);
    }
    public override string GetDescriptionScript() {
      return "able to send an ambassador to " + this.OtherLink.GetDescriptionScript();
    }
  }
}
