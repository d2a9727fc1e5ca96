/*
 * Story filter that passes a character only when it can pay the money cost chosen in its child
 * selector. A null character always fails. The description shows that cost's Money value in
 * credits.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Creator.Story.Effects;
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;

namespace Telmetra.StarDynasties.Engine.Simulation.EconomySys.Creator {
  internal class CanAffordMoneyCostFilter : ComplexFilter<Character> {
    private MoneyCostSelector CostSelector;

    public CanAffordMoneyCostFilter() : base(null, null) {
      AddFixedChild(CostSelector = new MoneyCostSelector());
    }

    public override bool PassesFilter(Character character) {
      if (character != null) {
        return CostSelector.GetSelectedItem().CanPay(character);
      }

      return false;
    }

    public override string GetDescriptionScript() {
      return "able to afford <v>" + CostSelector.GetSelectedItem().Money + "</v> credits";
    }
  }
}
