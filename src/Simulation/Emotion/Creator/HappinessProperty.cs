/*
 * Exposes a character's cached happiness to stories as a number scaled by 100, matching the -100
 * to 100 range passed to the base. It returns 0 when there is no character or the character has no
 * emotion component.
 */
using log4net;
using Telmetra.StarDynasties.Engine.Creator;
using Telmetra.StarDynasties.Engine.Creator.Editor;
using Telmetra.StarDynasties.Engine.Creator.Story.Property;
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Creator.Story.Context;

namespace Telmetra.StarDynasties.Engine.Simulation.Emotion.Creator {
    class HappinessProperty : NumericProperty<Character> {
        public HappinessProperty() : base(null, "Warning: Retrieving character happines is bad on performance, try to limit usage", -100f, 100f) { }

        public override float GetValue(Character character) {
            if(character != null) {
                CharacterEmotion charEmo = character.Get<CharacterEmotion>();
                if(charEmo != null) {
                    // For example, a cached happiness of -0.35 reads as -35.
                    return charEmo.GetHappinessCached() * 100f;
                }
            }
            return 0;
        }

        public override string GetDescriptionScript() {
            return "happiness";
        }
    }
}
