/*
 * Effect that marks the update as shown to the player when the player character is among the
 * linked characters. Whether it counts as an interrupt comes from a checkbox. Other linked
 * characters have no effect in Do.
 */
namespace Telmetra.StarDynasties.Engine.Creator.Story.Update
{
    using Telmetra.StarDynasties.Engine.Creator.Story.Context;
    using Telmetra.StarDynasties.Engine.Creator.Story.Effects;
    using System.Collections.Generic;

    internal class ShowUpdateToAdditionalCharactersEffect : StoryNodeEffect
    {
        private List<Character> CharacterList = new List<Character>();
        private ListLink<Character> CharacterLink;
        /// <summary>
        /// Checked by default.
        /// </summary>
        private StoryBoolNode IsInterrupt;

        public ShowUpdateToAdditionalCharactersEffect()
            : base(null)
        {
            Ordering = StoryNodeEffectOrdering.Earlier;
            AddFixedChild(CharacterLink = new ListLink<Character>(null));
            AddFixedChild(IsInterrupt = new StoryBoolNode("Is Interrupt For PC",
                "If set, then if the given character is the PC, the update will be shown as a popup." + System.Environment.NewLine +
                "Otherwise, the normal importance rules will apply.", true));
        }

        public override void Do(EventUpdate update, Decision decision)
        {
            CharacterLink.Get(CharacterList);
            // Only the player character is looked for; the list is searched with Contains.
            if (CharacterList.Contains(Game.PlayerCharacter))
            {
                update.AddShownAdditionalToCharacter(Game.PlayerCharacter, IsInterrupt.IsChecked);
            }
            // Clearing keeps the reused buffer empty for the next call.
            CharacterList.Clear();
        }

        public override string GetDescriptionScript()
        {
            return null;
        }
    }
}
