/*
 * Maps each star system to the faction holding it; the prefix phrases a group of results as the
 * factions containing.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.Core.Creator {
	using Core;
	using StarDynasties.Engine;
	using StarDynasties.Engine.Creator.Story.Context.Elements;

	internal class FactionOfSystem : Derivation<Faction, StarSystem> {
		protected override void Derive(StarSystem starSystem) {
			AddDerived(starSystem.Faction);
		}

		protected override string GetLogicalMultiplesScriptPrefix() {
			return "the factions containing ";
		}
	}
}
