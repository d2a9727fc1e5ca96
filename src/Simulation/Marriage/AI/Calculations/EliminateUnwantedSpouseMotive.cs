/*
 * Decides whether a character has a motive to eliminate another character, and only their own
 * spouse can qualify. Inside a marriage it gives a motive for either of two reasons. The first is
 * when the character's remaining fertile years far outstrip the marriage's fertile years for the
 * spouse. The second is when the character is not sexually attracted to the spouse.
 */
using Telmetra.StarDynasties.Engine.Simulation.MurderSys.AI;

namespace Telmetra.StarDynasties.Engine.Simulation.Marriage.AI.Calculations {
	class EliminateUnwantedSpouseMotive : IEliminationMotiveTester {
		private RelationshipsDom RelationshipsDom;
		private PersonalDom PersonalDom;
		private Engine.ChildrenSys.ChildrenDom ChildrenDom;

		public EliminateUnwantedSpouseMotive(Game game) {
			PersonalDom = game.Domains.Get<PersonalDom>();
			RelationshipsDom = game.Domains.Get<RelationshipsDom>();
            ChildrenDom = game.Domains.Get<Engine.ChildrenSys.ChildrenDom>();
		}

		public bool HasEliminationMotive(Character character, Character targetCharacter) {
			// Any target other than the current spouse falls through to false.
			if (PersonalDom.GetSpouse(character) == targetCharacter) {
				float myHeirDelta = ChildrenDom.CalcPersonalFertilityYears(character);
				float otherHeirDelta = ChildrenDom.CalcMarriageFertilityYears(targetCharacter);
				// Both margins must hold. Actor 20 and spouse 4 gives 20 > 9 and 20 > 12, so true.
				// Actor 10 and spouse 4 passes 10 > 9 but fails 10 > 12, so it falls to the
				// attraction test.
				if (myHeirDelta > otherHeirDelta + 5f && myHeirDelta > otherHeirDelta * 3f) {
					return true;
				}
				return !PersonalDom.IsSexuallyAttractedTo(character, targetCharacter);
			}
			return false;
		}
	}
}
