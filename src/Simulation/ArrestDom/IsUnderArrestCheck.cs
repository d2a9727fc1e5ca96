/*
 * A condition node for AI action trees that is true when the character stored under a context key
 * has an arrest component reporting an active arrest. The key is Actor unless another is given.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.AI.ActionTree;
using Telmetra.StarDynasties.Engine.Simulation.ArrestDom.Components;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Simulation.ArrestDom
{
    internal class IsUnderArrestCheck : CheckNode
    {
        private readonly string CharMKey;

        public IsUnderArrestCheck(Game game, string charMKey = "Actor") : base(game)
        {
            CharMKey = charMKey;
        }

        public override LazyText GetName(Dictionary<string, object> context)
        {
            return LazyText.Get("Is ", context.GetCharacter(CharMKey), " under arrest?");
        }

        protected override bool IsTrue(Dictionary<string, object> context)
        {
            Character character = context.GetCharacter(CharMKey);
            if (character != null)
            {
                CharacterArrest arrest = character.Get<CharacterArrest>();
                return arrest != null && arrest.IsUnderArrest;
            }

            // A missing character, or one with no arrest component, counts as not under arrest.
            return false;
        }
    }
}
