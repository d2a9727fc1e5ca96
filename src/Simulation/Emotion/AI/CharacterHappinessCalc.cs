/*
 * Calculation-tree node that yields the cached happiness of one character, found in the
 * calculation context under a configurable key that defaults to "Actor". Its display name names
 * that character and gives the value range as -1 to 1.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Simulation.Core;

namespace Telmetra.StarDynasties.Engine.Simulation.Emotion.AI {
    class CharacterHappinessCalc : CalculationNode {
        readonly string CharMKey;
        readonly EmotionDom Emotion;

        public override LazyText GetName(Dictionary<string, object> context) {
            return LazyText.Get("Happiness of ", context.GetCharacter(CharMKey),
                " [-1..1]");
        }

        public override float GetValue(Dictionary<string, object> context) {
            return context.GetCharacter(CharMKey).Get<CharacterEmotion>().GetHappinessCached();
        }

        public CharacterHappinessCalc(Game game, string charMKey = "Actor") : base() {
            Emotion = game.Domains.Get<EmotionDom>();
            CharMKey = charMKey;
        }
    }
}
