/*
 * Maps each character to the star system in its Location; the prefix phrases a group of results as
 * the locations of.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.Core.Creator {
	using Core;
	using StarDynasties.Engine;
	using StarDynasties.Engine.Creator.Story.Context.Elements;

	internal class LocationOfDerivation : Derivation<StarSystem, Character> {
		protected override void Derive(Character character) {
			AddDerived(character.Location);
		}

		protected override string GetLogicalMultiplesScriptPrefix() {
			return "the locations of ";
		}
	}
}
