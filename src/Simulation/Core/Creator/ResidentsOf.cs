/*
 * Maps each star system to the living members of every resident house, walking houses and then
 * members in list order. A system without resident houses adds nothing, and groups read as the
 * nobles of.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.Core.Creator {
	using Core;
	using StarDynasties.Engine;
	using StarDynasties.Engine.Creator.Story.Context.Elements;

	internal class ResidentsOf : Derivation<Character, StarSystem> {
		protected override void Derive(StarSystem starSystem) {
			foreach (var residentHouse in starSystem.ResidentHouseList) {
				foreach (var member in residentHouse.LivingMemberList)
					AddDerived(member);
			}
		}

		protected override string GetLogicalMultiplesScriptPrefix() {
			return "the nobles of ";
		}
	}
}
