/*
 * Maps each house to its legal head only, leaving out any acting head; a group of results is
 * phrased as the legal heads of.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.Core.Creator {
	using Core;
	using StarDynasties.Engine;
	using StarDynasties.Engine.Creator.Story.Context.Elements;

	internal class LegalHeadOfDerivation : Derivation<Character, House> {
		protected override void Derive(House house) {
			AddDerived(house.LegalHead);
		}

		protected override string GetLogicalMultiplesScriptPrefix() {
			return "the legal heads of ";
		}
	}
}
