/*
 * Maps each house to the faction returned by GetFaction; the prefix phrases a group of results as
 * the factions of.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.Core.Creator {
	using Core;
	using StarDynasties.Engine;
	using StarDynasties.Engine.Creator.Story.Context.Elements;

	internal class FactionOfHouse : Derivation<Faction, House> {
		protected override void Derive(House house) {
			AddDerived(house.GetFaction());
		}

		protected override string GetLogicalMultiplesScriptPrefix() {
			return "the factions of ";
		}
	}
}
