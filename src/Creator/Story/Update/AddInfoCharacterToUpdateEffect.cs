/*
 * Story effect that adds every character resolved by its list link to the update as an info
 * character. It runs with Earlier ordering, reuses one buffer list that is cleared after each Do,
 * and gives no description script.
 */
namespace Telmetra.StarDynasties.Engine.Creator.Story.Update
{
    using Telmetra.StarDynasties.Engine.Creator.Story.Context;
    using Telmetra.StarDynasties.Engine.Creator.Story.Effects;
    using System.Collections.Generic;

    internal class AddInfoCharacterToUpdateEffect : StoryNodeEffect
    {
        private const string HelpInfoText =
@"Adds a character to the update that will be shown as a related character in the
UI. However, this character will not be used as part of evaluating the importance
of an update. Furthermore, if the character is the player, the update will not 
automatically be shown to them. Use this when you want to show that some character
is related to what has happened, but you do not want this to be popped up if that
character is the player.";

        private ListLink<Character> CharacterLink;
        /// <summary>
        /// A buffer reused across calls, so Do does not allocate a new list each time.
        /// </summary>
        private List<Character> CharacterList = new List<Character>();

        public AddInfoCharacterToUpdateEffect()
            : base(null)
        {
            // Earlier ordering.
            Ordering = StoryNodeEffectOrdering.Earlier;
            AddFixedChild(CharacterLink = new ListLink<Character>(null));
        }

        public override void Do(EventUpdate update, Decision decision)
        {
            // The link fills the buffer with the linked characters.
            CharacterLink.Get(CharacterList);
            for (int i = 0; i < CharacterList.Count; i++) // using loop instead of foreach (Obfuscation workaround)
            {
                update.AddInfoCharacter(CharacterList[i]);
            }
            // Clearing afterwards means each Do starts from an empty buffer.
            CharacterList.Clear();
        }

        public override string GetDescriptionScript()
        {
            // Returns null, adding no description script.
            return null;
        }
    }
}
