/*
 * Maps each house to its home star system, and supplies the descriptive phrase used when the
 * derived systems are shown as a group.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Context.Elements;

namespace Telmetra.StarDynasties.Engine.Simulation.Core.Creator.Derivations {
    internal class HomeSystemOfDerivation : Derivation<StarSystem, House> {
        protected override void Derive(House house) {
            AddDerived(house.HomeSystem);
        }

        protected override string GetLogicalMultiplesScriptPrefix() {
            return "the home system of ";
        }
    }
}
