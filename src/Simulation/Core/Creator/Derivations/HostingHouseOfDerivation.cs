/*
 * Maps each character to the house hosting them, read from the character's CharacterCore
 * component, and supplies the phrase used when describing the derived houses as a group.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Context.Elements;

namespace Telmetra.StarDynasties.Engine.Simulation.Core.Creator.Derivations {
    internal class HostingHouseOfDerivation : Derivation<House, Character> {
        protected override void Derive(Character character) {
            // Characters without a CharacterCore component add nothing, so the derived set can be
            // smaller than the input set.
            CharacterCore characterCore = character.Get<CharacterCore>();

            if (characterCore != null) {
                AddDerived(characterCore.HostingHouse);
            }
        }

        protected override string GetLogicalMultiplesScriptPrefix() {
            return "the hosting house of ";
        }
    }
}
