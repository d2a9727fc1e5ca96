/*
 * Maps each house to all of its living members, adding one result per member, so an empty member
 * list adds nothing. Groups read as the members of.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.Core.Creator {
	using Core;
	using StarDynasties.Engine;
	using StarDynasties.Engine.Creator.Story.Context.Elements;

	internal class MembersOfDerivation : Derivation<Character, House> {
		protected override void Derive(House house) {
			foreach (var member in house.LivingMemberList)
				AddDerived(member);
		}

		protected override string GetLogicalMultiplesScriptPrefix() {
			return "the members of ";
		}
	}
}
