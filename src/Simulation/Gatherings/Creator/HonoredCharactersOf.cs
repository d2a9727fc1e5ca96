/*
 * Derives every honored character of a gathering, with no check on whether they are usable.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Context.Elements;

namespace Telmetra.StarDynasties.Engine.Simulation.Gatherings.Creator {
    class HonoredCharactersOf : Derivation<Character, Gathering> {
        protected override void Derive(Gathering gathering) {
            AddDerived(gathering.HonoredCharacterList);
        }

        protected override string GetLogicalMultiplesScriptPrefix() {
            return "the individuals being honored by ";
        }
    }
}
