/*
 * Maps each character to its children so story logic can reach them, and supplies the phrase used
 * when describing the derived group of multiple characters.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Context.Elements;

namespace Telmetra.StarDynasties.Engine.Simulation.Core.Creator.Derivations {
    internal class ChildrenOfDerivation : Derivation<Character, Character> {
        protected override void Derive(Character character) {
            AddDerived(character.ChildList);
        }

        protected override string GetLogicalMultiplesScriptPrefix() {
            return "the children of ";
        }
    }
}
