/*
 * Maps each character to the faction returned by GetFaction; the prefix phrases a group of results
 * as the factions of.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.Core.Creator {
	using Core;
	using StarDynasties.Engine;
	using StarDynasties.Engine.Creator.Story.Context.Elements;

	internal class FactionOfCharacter : Derivation<Faction, Character> {
		protected override void Derive(Character character) {
			AddDerived(character.GetFaction());
		}

		protected override string GetLogicalMultiplesScriptPrefix() {
			return "the factions of ";
		}
	}
}
