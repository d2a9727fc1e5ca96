/*
 * Maps each character to that character's House through AddDerived; the prefix phrases a group of
 * results as the houses of.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.Core.Creator {
	using Core;
	using StarDynasties.Engine;
	using StarDynasties.Engine.Creator.Story.Context.Elements;

	internal class HouseOfDerivation : Derivation<House, Character> {
		protected override void Derive(Character character) {
			AddDerived(character.House);
		}

		protected override string GetLogicalMultiplesScriptPrefix() {
			return "the houses of ";
		}
	}
}
