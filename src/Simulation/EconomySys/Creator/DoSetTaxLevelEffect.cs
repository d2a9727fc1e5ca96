/*
 * Story effect that sets the tax level chosen in its enum selector on behalf of the linked leader
 * character. Do first asks the economy domain whether that leader may set that level, and it does
 * nothing if not or if no leader is linked. The domain is refreshed in OnRefsUpdated.
 */
using System.Diagnostics.CodeAnalysis;
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Creator.Story.Effects;
using Telmetra.StarDynasties.Engine.EconomySys;

namespace Telmetra.StarDynasties.Engine.Simulation.EconomySys.Creator {
  [SuppressMessage("ReSharper", "RedundantNameQualifier")]
  internal class DoSetTaxLevelEffect : StoryNodeEffect {
    private EconomyDom EconomyDom;
    private Link<Character> CurrentLeaderLink;
    private StoryEnumSelectionNode<TaxLevel> TaxLevelSelector;

    public DoSetTaxLevelEffect() : base(null, null) {
      AddFixedChild(CurrentLeaderLink = new Link<Character>("Leader"));
      AddFixedChild(TaxLevelSelector = new StoryEnumSelectionNode<TaxLevel>(null, null));
    }

    protected override void OnRefsUpdated() {
      EconomyDom = Game?.Domains.Get<EconomyDom>();
    }

    public override void Do(EventUpdate update, Decision decision) {
      Character head = CurrentLeaderLink.Get();
      if (head != null) {
        if (EconomyDom.CanSetTaxLevel(head, TaxLevelSelector.GetSelectedItem())) {
          EconomyDom.TaxationEventLogic.SetTaxLevel(head, TaxLevelSelector.GetSelectedItem());
        }
      }
    }

    public override string GetDescriptionScript() {
      if (CurrentLeaderLink.HasValue) {
        // The enum value is cast to object so the concatenation uses its ToString name. With no
        // linked leader, the description is null.
        return CurrentLeaderLink.GetDescriptionScript() + " sets the tax level to " + (object) TaxLevelSelector.GetSelectedItem();
      }

      return null;
    }
  }
}
