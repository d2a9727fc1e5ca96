/*
 * Maps each star system to the ruler returned by GetCurrentRuler; the prefix phrases a group of
 * results as the barons of.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.Core.Creator {
	using Core;
	using StarDynasties.Engine;
	using StarDynasties.Engine.Creator.Story.Context.Elements;

	internal class CurrentBaronOf : Derivation<Character, StarSystem> {
		protected override void Derive(StarSystem starSystem) {
			AddDerived(starSystem.GetCurrentRuler());
		}

		protected override string GetLogicalMultiplesScriptPrefix() {
			return "the barons of ";
		}
	}
}
