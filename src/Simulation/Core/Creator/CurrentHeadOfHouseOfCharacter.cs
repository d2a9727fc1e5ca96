/*
 * Maps each character to the head returned by that character's GetCurrentHead, sharing the prefix
 * the heads of with the house-based derivation.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.Core.Creator {
	using Core;
	using StarDynasties.Engine;
	using StarDynasties.Engine.Creator.Story.Context.Elements;

	internal class CurrentHeadOfHouseOfCharacter : Derivation<Character, Character> {
		protected override void Derive(Character character) {
			AddDerived(character.GetCurrentHead());
		}

		protected override string GetLogicalMultiplesScriptPrefix() {
			return "the heads of ";
		}
	}
}
