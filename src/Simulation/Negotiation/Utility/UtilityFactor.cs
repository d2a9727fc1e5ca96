/*
 * Base for utility factors: it stores the game and a display name. Without a name given, the name
 * is the type name with every "Utility" and "Factor" removed, then spaced by AddSpacesToSentence.
 * Subclasses supply GetValue and may override AppendName.
 */
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Simulation.Negotiation.Utility {
    internal abstract class UtilityFactor : IUtilityFactor {
        protected readonly Game Game;

        protected readonly string Name;

        public UtilityFactor(Game game, string name = null) {
            Game = game;
            if (string.IsNullOrEmpty(name))
                Name = GetType().Name.Replace("Utility", "").Replace("Factor", "").AddSpacesToSentence(true);
            else Name = name;
        }

        public abstract float GetValue(Character character);

        public virtual void AppendName(Character character, LazyText text, TextContext context) {
            text.Append(Name);
        }
    }
}
