/*
 * Maps each star system to its RulingHouse through AddDerived; the prefix phrases a group of
 * results as the ruling houses of.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.Core.Creator {
	using Core;
	using StarDynasties.Engine;
	using StarDynasties.Engine.Creator.Story.Context.Elements;

	internal class RulingHouseOfDerivation : Derivation<House, StarSystem> {
		protected override void Derive(StarSystem starSystem) {
			AddDerived(starSystem.RulingHouse);
		}

		protected override string GetLogicalMultiplesScriptPrefix() {
			return "the ruling houses of ";
		}
	}
}
