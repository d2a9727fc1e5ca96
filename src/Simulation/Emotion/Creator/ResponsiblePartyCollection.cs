/*
 * Editor collection of characters to blame for an emotion, where each entry links one character.
 * It turns its linked characters into responsible parties that share the blame equally.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Creator;
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Creator.Story.Context;

namespace Telmetra.StarDynasties.Engine.Simulation.Emotion.Creator {
    [UseReadableName("Responsible Character")]
    class ResponsiblePartyConfig : Link<Character> {
        public ResponsiblePartyConfig() : base("Responsible Character", false) { }
    }

    class ResponsiblePartyCollection : StoryCollectionNode<ResponsiblePartyConfig> {
        public ResponsiblePartyCollection()
            : base("Blamed Characters") {

            Serialization.IdentifierName = "ResponsibleParty";
            Serialization.DynamicChildName = "ResponsibleCharacter";
            Serialization.FixedChildBlueprintName = "ResponsiblePartyConfig";
        }


        /// <summary>
        /// Returns null rather than an empty list when no entry links a character, and callers
        /// check for null. Unlinked entries are skipped and take no share.
        /// </summary>
        public List<ResponsibleParty> GetResponsibleParties() {
            List<ResponsibleParty> retVal = null;
            for(int a = 0; a < NumChildren; a++) {
                Character c = (GetChild(a) as ResponsiblePartyConfig).Get();
                if(c != null) {
                    if(retVal == null) retVal = new List<ResponsibleParty>();
                    retVal.Add(new ResponsibleParty(c, 0f));
                }
            }

            // splitting the portion evenly
            if(retVal != null) {
                for(int a = 0; a < retVal.Count; a++) {
                    // With three linked characters, each gets 1/3; a character linked twice gets
                    // two entries and therefore two shares.
                    retVal[a].Portion = 1f / retVal.Count;
                }
            }

            return retVal;
        }
    }
}
