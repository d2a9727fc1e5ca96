/*
 * Maps each house to both its legal head and its acting head, adding two results per house in that
 * order, phrased as the heads of.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.Core.Creator {
	using Core;
	using StarDynasties.Engine;
	using StarDynasties.Engine.Creator.Story.Context.Elements;

	internal class HeadsOfDerivation : Derivation<Character, House> {
		protected override void Derive(House house) {
			AddDerived(house.LegalHead);
			AddDerived(house.GetActingHead());
		}

		protected override string GetLogicalMultiplesScriptPrefix() {
			return "the heads of ";
		}
	}
}
