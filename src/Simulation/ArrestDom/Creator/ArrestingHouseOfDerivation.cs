/*
 * Story derivation that maps a character to the house holding it under arrest, read from its
 * CharacterArrest component.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Context.Elements;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Simulation.ArrestDom.Components;

namespace Telmetra.StarDynasties.Engine.Simulation.ArrestDom.Creator {
    class ArrestingHouseOfDerivation : Derivation<House, Character> {

        public ArrestingHouseOfDerivation() {
            HelpInfo = "The house holding this character under arrest";
        }

        protected override void Derive(Character character) {
            CharacterArrest arrest = character.Get<CharacterArrest>();
            // A character without CharacterArrest derives nothing; a free character passes its
            // ArrestingHouse as is, which is null.
            if (arrest != null) {
                AddDerived(arrest.ArrestingHouse);
            }
        }

        protected override string GetLogicalMultiplesScriptPrefix() {
            return "the house imprisoning ";
        }

    }
}
