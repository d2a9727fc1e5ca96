/*
 * Story effect in which a linked faction rebuilds the colony on a linked star system. Do acts only
 * when both links resolve and the economy domain says the faction's current leader can rebuild
 * there. Otherwise it does nothing. The domain is cached in OnRefsUpdated.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Creator.Story.Effects;
using Telmetra.StarDynasties.Engine.EconomySys;
using Telmetra.StarDynasties.Engine.ProximitySys;
using Telmetra.StarDynasties.Engine.Simulation.ProximitySys.Components;

namespace Telmetra.StarDynasties.Engine.Simulation.EconomySys.Creator {
  internal class DoColonyRebuildEffect : StoryNodeEffect {
    private EconomyDom EconomyDom;
    private Link<Faction> FactionLink;
    private Link<StarSystem> StarSystemLink;

    public DoColonyRebuildEffect() : base(null, null) {
      AddFixedChild(FactionLink = new Link<Faction>("Rebuilding Faction"));
      AddFixedChild(StarSystemLink = new Link<StarSystem>(null));
    }

    protected override void OnRefsUpdated() {
      EconomyDom = Game?.Domains.Get<EconomyDom>();
    }

    public override void Do(EventUpdate update, Decision decision) {
      Faction faction = FactionLink.Get();
      if (faction != null) {
        StarSystem starSystem = StarSystemLink.Get();
        // The permission check is made against the faction's current leader, but the rebuild
        // itself is credited to the faction.
        if (starSystem != null && EconomyDom.CanRebuildColony(faction.GetCurrentLeader(), starSystem)) {
          EconomyDom.RebuildEventLogic.Rebuild(faction, starSystem);
        }
      }
    }

    public override string GetDescriptionScript() {
      // Both links must be set for a description; otherwise it returns null.
      if (StarSystemLink.HasValue && FactionLink.HasValue) {
        return "The colony on " + StarSystemLink.GetDescriptionScript() + " is rebuilt by " + FactionLink.GetDescriptionScript();
      }

      return null;
    }
  }
}
