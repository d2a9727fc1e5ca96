/*
 * A story effect that adds a signed, rounded amount of action points to a linked character. The
 * same rounding feeds the description text, so the number shown matches the change applied.
 */
using System;
using Telmetra.StarDynasties.Engine.Creator.Story.Context;
using Telmetra.StarDynasties.Engine.Creator.Story.Effects;
using Telmetra.StarDynasties.Engine.Creator.Story;

namespace Telmetra.StarDynasties.Engine.Simulation.Core.Creator.Effects {
    internal class ModifyActionPointsEffect : CoreDomStoryNodeEffect {
        private Link<Character> CharacterLink;
        private StoryNumberNode APChange;

        public ModifyActionPointsEffect() {
            AddFixedChild(CharacterLink = new Link<Character>(null, false));
            // The editor value starts at 0 and is bounded to the range -20 to 20.
            AddFixedChild(APChange = new StoryNumberNode("AP Change", 0.0f, -20.0f, 20.0f));
        }

        public override void Do(EventUpdate update, Decision decision) {
            Character character = CharacterLink.Get();

            if (character != null) {
                // Math.Round rounds halves to the nearest even number. For example, 2.5 becomes 2
                // and 3.5 becomes 4, while -2.5 becomes -2.
                int proposedAPChange = (int) Math.Round(APChange.GetValue());
                // The new total is the current points plus the change. A missing character leaves
                // everything untouched.
                character.SetActionPointsLoud(character.ActionPoints + proposedAPChange);
            }
        }

        public override string GetDescriptionScript() {
            return CharacterLink.GetDescriptionScript() + " {cr(" + ((int) Math.Round(APChange.GetValue())).ToString() + ")}";
        }
    }
}
