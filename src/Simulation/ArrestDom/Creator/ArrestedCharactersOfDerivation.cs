/*
 * Story derivation that maps a house to the characters it holds under arrest, read from the
 * house's HouseArrest list.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Context.Elements;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Simulation.ArrestDom.Components;

namespace Telmetra.StarDynasties.Engine.Simulation.ArrestDom.Creator {
    class ArrestedCharactersOfDerivation : Derivation<Character, House> {

        public ArrestedCharactersOfDerivation() {
            HelpInfo = "The characters being held under arrest by the given house";
        }

        protected override void Derive(House house) {
            HouseArrest arrest = house.Get<HouseArrest>();
            // A house without a HouseArrest component derives nothing; otherwise every listed
            // prisoner is added.
            if (arrest != null) {
                AddDerived(arrest.ArrestedCharacterList);
            }
        }

        protected override string GetLogicalMultiplesScriptPrefix() {
            return "the characters imprisoned by ";
        }

    }
}
