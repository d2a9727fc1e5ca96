/*
 * Maps each faction to the house returned by GetLeadingHouse; the prefix phrases a group of
 * results as the leading houses of.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.Core.Creator {
	using Core;
	using StarDynasties.Engine;
	using StarDynasties.Engine.Creator.Story.Context.Elements;

	internal class LeadingHouseOfDerivation : Derivation<House, Faction> {
		protected override void Derive(Faction faction) {
			AddDerived(faction.GetLeadingHouse());
		}

		protected override string GetLogicalMultiplesScriptPrefix() {
			return "the leading houses of ";
		}
	}
}
