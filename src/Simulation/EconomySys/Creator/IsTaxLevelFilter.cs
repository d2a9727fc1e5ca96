/*
 * Story filter that passes a faction when its economy component's tax level equals the level
 * picked in the selector. A null faction fails, and so does a faction with no economy component.
 */
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;
using Telmetra.StarDynasties.Engine.EconomySys;

namespace Telmetra.StarDynasties.Engine.Simulation.EconomySys.Creator {
  internal class IsTaxLevelFilter : ComplexFilter<Faction> {
    private StoryEnumSelectionNode<TaxLevel> TaxLevelSelector;

    public IsTaxLevelFilter() : base(null, null) {
      AddFixedChild(TaxLevelSelector = new StoryEnumSelectionNode<TaxLevel>(null, null));
    }

    public override bool PassesFilter(Faction faction) {
      if (faction != null) {
        var factionEconomy = faction.Get<Telmetra.StarDynasties.Engine.EconomySys.FactionEconomy>();
        return factionEconomy != null && factionEconomy.TaxLevel == TaxLevelSelector.GetSelectedItem();
      }

      return false;
    }

    public override string GetDescriptionScript() {
      // The enum's ToString name is placed as is into the sentence.
      return "taxing subjects at a " + TaxLevelSelector.GetSelectedItem().ToString() + " level";
    }
  }
}
