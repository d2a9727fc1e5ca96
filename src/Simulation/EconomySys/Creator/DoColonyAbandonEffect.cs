/*
 * Story effect that abandons the colony on the linked star system, using the economy domain's
 * collapse logic and the event update passed to Do. With no linked system, Do does nothing.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Creator.Story.Effects;
using Telmetra.StarDynasties.Engine.EconomySys;

namespace Telmetra.StarDynasties.Engine.Simulation.EconomySys.Creator {
  internal class DoColonyAbandonEffect : StoryNodeEffect {
    private EconomyDom EconomyDom;
    private Link<StarSystem> StarSystemLink;

    public DoColonyAbandonEffect() : base(null, null) {
      AddFixedChild(StarSystemLink = new Link<StarSystem>(null));
    }

    /// <summary>
    /// Fetches the economy domain from the current game each time references update. Do uses this
    /// cached value.
    /// </summary>
    protected override void OnRefsUpdated() {
      EconomyDom = Game?.Domains.Get<EconomyDom>();
    }

    public override void Do(EventUpdate update, Decision decision) {

      StarSystem starSystem = StarSystemLink.Get();
      if (starSystem != null) {
        EconomyDom.CollapseEventLogic.AbandonColony(starSystem, update);
      }
    }

    /// <summary>
    /// Returns null when no star system is linked, so no text is produced.
    /// </summary>
    public override string GetDescriptionScript() {
      if (StarSystemLink.HasValue) {
        return StarSystemLink.GetDescriptionScript() + " is abandoned";
      }

      return null;
    }
  }
}
