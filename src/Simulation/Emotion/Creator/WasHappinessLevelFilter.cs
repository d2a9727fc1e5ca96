/*
 * Story filter with the same levels and thresholds as the current-happiness filter, but it tests
 * the happiness that a character's emotion component recorded for the last tick instead of the
 * cached current value. Characters without an emotion component never pass, and the Negative level
 * has an empty description.
 */
using System.Reflection;
using log4net;
using Telmetra.StarDynasties.Engine.Creator;
using Telmetra.StarDynasties.Engine.Creator.Editor;
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;
using Telmetra.StarDynasties.Engine.Creator.Story;

namespace Telmetra.StarDynasties.Engine.Simulation.Emotion.Creator {
    class WasHappinessLevelFilter : ComplexFilter<Character> {
        private const string _HelpInfo = "Checks whether the happiness of this character at the end of the last turn was in\r\n" +
            "a pre-defined range. Does not have the same performance cost as 'Is Happiness Level'";
        private StoryEnumSelectionNode<HappinessLevel> HappinessLevelSelection;

        public WasHappinessLevelFilter() : base(null, _HelpInfo) {
            AddFixedChild(HappinessLevelSelection = new StoryEnumSelectionNode<HappinessLevel>());
        }

        public override bool PassesFilter(Character character) {
            CharacterEmotion charEmo = character.Get<CharacterEmotion>();
            if(charEmo != null) {
                // Uses the value recorded at the last tick; the current cached happiness is not
                // consulted here.
                float lastTurnHappySum = charEmo.LastTickHappiness;
                // For example, a last-tick value of -0.3 passes Negative and UnhappyOrWorse, whose
                // bound is inclusive, but not VeryUnhappyOrWorse.
                switch(HappinessLevelSelection.GetSelectedItem()) {
                    case HappinessLevel.Negative:
                        return lastTurnHappySum < 0f;
                    case HappinessLevel.UnhappyOrWorse:
                        return lastTurnHappySum <= -0.300f;
                    case HappinessLevel.VeryUnhappyOrWorse:
                        return lastTurnHappySum <= -0.550f;
                    case HappinessLevel.ExtremelyUnhappyOrWorse:
                        return lastTurnHappySum <= -0.800f;
                }
            }
            // Also reached for any selection outside the four levels.
            return false;
        }

        public override string GetDescriptionScript() {
            switch(HappinessLevelSelection.GetSelectedItem()) {
                case HappinessLevel.UnhappyOrWorse:
                    return "unhappy";
                case HappinessLevel.VeryUnhappyOrWorse:
                    return "very unhappy";
                case HappinessLevel.ExtremelyUnhappyOrWorse:
                    return "extremely unhappy";
            }
            return string.Empty;
        }

        [Obfuscation(Exclude = true, ApplyToMembers = false)]
        private enum HappinessLevel {
            Negative = 0,
            UnhappyOrWorse = 1,
            VeryUnhappyOrWorse = 2,
            ExtremelyUnhappyOrWorse = 3
        }
    }
}
