/*
 * Maps each star system to its resident houses by passing the whole list to AddDerived; a group of
 * results is phrased as the houses on.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.Core.Creator {
	using Core;
	using StarDynasties.Engine;
	using StarDynasties.Engine.Creator.Story.Context.Elements;

	internal class ResidentHousesOfDerivation : Derivation<House, StarSystem> {
		protected override void Derive(StarSystem starSystem) {
			AddDerived(starSystem.ResidentHouseList);
		}

		protected override string GetLogicalMultiplesScriptPrefix() {
			return "the houses on ";
		}
	}
}
