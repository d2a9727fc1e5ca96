/*
 * Story filter that passes a character whose current cached happiness is at or below the threshold
 * of the level chosen in the editor. Characters without an emotion component never pass. The
 * description names the chosen level, and the plain Negative level is described by an empty
 * string.
 */
using System;
using System.Reflection;
using log4net;
using Telmetra.StarDynasties.Engine.Creator;
using Telmetra.StarDynasties.Engine.Creator.Editor;
using Telmetra.StarDynasties.Engine.Creator.Story.Filter;
using Telmetra.StarDynasties.Engine.Creator.Story;

namespace Telmetra.StarDynasties.Engine.Simulation.Emotion.Creator {
    class IsHappinessLevelFilter : ComplexFilter<Character> {
        private StoryEnumSelectionNode<HappinessLevel> HappinessLevelSelection;

        public IsHappinessLevelFilter() : base(null, "Checks whether the happiness of this character is in a pre-defined range" +
            Environment.NewLine + "Use sparingly, as this can be a slow check.") {
            AddFixedChild(HappinessLevelSelection = new StoryEnumSelectionNode<HappinessLevel>());
        }

        public override bool PassesFilter(Character character) {
            CharacterEmotion charEmo = character.Get<CharacterEmotion>();
            if(charEmo != null) {
                float currHappySum = charEmo.GetHappinessCached();
                // The thresholds are nested: a happiness of -0.6 passes Negative, UnhappyOrWorse
                // and VeryUnhappyOrWorse, but not ExtremelyUnhappyOrWorse, which needs -0.8 or
                // less. Negative is strict, so exactly 0 fails; the other levels include their
                // bound.
                switch(HappinessLevelSelection.GetSelectedItem()) {
                    case HappinessLevel.Negative:
                        return currHappySum < 0f;
                    case HappinessLevel.UnhappyOrWorse:
                        return currHappySum <= -0.300f;
                    case HappinessLevel.VeryUnhappyOrWorse:
                        return currHappySum <= -0.550f;
                    case HappinessLevel.ExtremelyUnhappyOrWorse:
                        return currHappySum <= -0.800f;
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
