/*
 * Maps each faction to every system in its system list, passed whole to AddDerived; a group of
 * results is phrased as the systems within.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.Core.Creator {
	using Core;
	using StarDynasties.Engine;
	using StarDynasties.Engine.Creator.Story.Context.Elements;

	internal class SystemsOfFaction : Derivation<StarSystem, Faction> {
		protected override void Derive(Faction faction) {
			AddDerived(faction.SystemList);
		}

		protected override string GetLogicalMultiplesScriptPrefix() {
			return "the systems within ";
		}
	}
}
