/*
 * Maps each faction to the leader returned by GetCurrentLeader; the prefix phrases a group of
 * results as the dukes of.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.Core.Creator {
	using Core;
	using StarDynasties.Engine;
	using StarDynasties.Engine.Creator.Story.Context.Elements;

	internal class CurrentDukeOf : Derivation<Character, Faction> {
		protected override void Derive(Faction faction) {
			AddDerived(faction.GetCurrentLeader());
		}

		protected override string GetLogicalMultiplesScriptPrefix() {
			return "the dukes of ";
		}
	}
}
