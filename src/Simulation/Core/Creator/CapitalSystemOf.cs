/*
 * Maps each given faction to its capital system through AddDerived; the prefix phrases a group of
 * results as the capital systems of.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.Core.Creator {
	using Core;
	using StarDynasties.Engine;
	using StarDynasties.Engine.Creator.Story.Context.Elements;

	internal class CapitalSystemOf : Derivation<StarSystem, Faction> {
		protected override void Derive(Faction faction) {
			AddDerived(faction.CapitalSystem);
		}

		protected override string GetLogicalMultiplesScriptPrefix() {
			return "the capital systems of ";
		}
	}
}
