/*
 * Passes characters who can pay the action point cost currently chosen in the selector, and
 * describes that cost in its text.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Effects;
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;

namespace Telmetra.StarDynasties.Engine.Simulation.Core.Creator.Filters {
    internal class CanAffordAPCostFilter : ComplexFilter<Character> {
        private APCostSelector APCostSelector;

        public CanAffordAPCostFilter() {
            AddFixedChild(APCostSelector = new APCostSelector());
        }

        public override bool PassesFilter(Character character) {
            // A null character fails before the selector is consulted. Otherwise the chosen cost
            // item decides through CanPay.
            return character != null && APCostSelector.GetSelectedItem().CanPay(character);
        }

        public override string GetDescriptionScript() {
            return "able to afford <v>" + APCostSelector.GetSelectedItem().AP + "</v> AP";
        }
    }
}
