/*
 * Derives every character in the given character's KnownCharacterList, and a null character
 * derives nothing. The prefix forms script text such as "the characters known by " followed by the
 * source description.
 */
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Creator.Story.Context.Elements;

namespace Telmetra.StarDynasties.Engine.Simulation.Visibility.Creator {
	/// <summary>
	/// A derivation to obtain the characters known by a character
	/// </summary>
	internal class CharactersKnownByDerivation : Derivation<Character, Character> {
		protected override void Derive(Character character) {
			if (character != null) {
				foreach (Character knownCharacter in character.KnownCharacterList) {
					AddDerived(knownCharacter);
				}
			}
		}

		protected override string GetLogicalMultiplesScriptPrefix() {
			return "the characters known by ";
		}
	}
}
