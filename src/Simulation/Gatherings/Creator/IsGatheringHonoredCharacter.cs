/*
 * Checks a character against the gathering bound to "Gathering": the character must be honored
 * there, and when "Must Be Usable" is checked (the default) must also be among its usable
 * participants.
 */
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;

namespace Telmetra.StarDynasties.Engine.Simulation.Gatherings.Creator {
	class IsGatheringHonoredCharacter : FilterOnRelationship<Character, Gathering> {
		StoryBoolNode MustBeUsableNode;

		public IsGatheringHonoredCharacter() : base("Gathering") {
			AddFixedChild(MustBeUsableNode = new StoryBoolNode(
				"Must Be Usable",
				"If set, will only return true for characters that have not been tagged as unusable in this gathering",
				true
			));
		}

		public override bool PassesFilter(Character character) {
			var gathering = OtherLink.Get();
			if (gathering != null) {
				if (MustBeUsableNode.IsChecked) {
					// An honored character who is missing from the usable participants fails here.
					return gathering.HonoredCharacterList.Contains(character) && gathering.UsableParticipantList.Contains(character);
				} else {
					return gathering.HonoredCharacterList.Contains(character);
				}
			}
			// When no gathering resolves, no character passes.
			return false;
		}

        public override string GetDescriptionScript() {
			return "a guest of honor in the feast";
        }
    }
}
