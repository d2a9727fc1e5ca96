/*
 * Maps each house to the head returned by GetCurrentHead; the prefix phrases a group of results as
 * the heads of.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.Core.Creator {
	using Core;
	using StarDynasties.Engine;
	using StarDynasties.Engine.Creator.Story.Context.Elements;

	internal class CurrentHeadOfDerivation : Derivation<Character, House> {
		protected override void Derive(House house) {
			AddDerived(house.GetCurrentHead());
		}

		protected override string GetLogicalMultiplesScriptPrefix() {
			return "the heads of ";
		}
	}
}
