/*
 * One entry in an update's related-character list: a list link to characters plus a dropdown for
 * the minimum importance. Populate registers every linked character on the update with the
 * selected importance, so all characters in one entry share the same threshold. The help text
 * explains how that threshold decides whether the update pops up for the player.
 */
namespace Telmetra.StarDynasties.Engine.Creator.Story.Update
{
    using Telmetra.StarDynasties.Engine.Creator.Story.Context;
    using Telmetra.StarDynasties.Engine.Evaluator;
    using System.Collections.Generic;

    internal class RelatedCharacter : StoryParentNode
    {
        private const string MinimumImportanceHelpInfo =
@"The minimum importance a character must have for this update to be popped
up (using default behaviour).

Each character in the game is assigned an importance level, based on their 
political and personal relationship to the player. By default, an update is
shown to the player if at least one of the related characters has an 
importance that meets the minimum importance specified for them.

As a rough guide;
- PlayerOnly    - Shown only if it happens to you (such as something that you'd have no interest in if it happened to someone else)
- Highest       - Shown only if it happens to your nearest and dearest (something personal or minor political event that you're only interested in if it happens to your child or father)
- High          - Shown only if it happens to your close kin or the key political players of your universe (significantly important life events or typical political event)
- Medium        - Shown only if it happens to someone in your house or a relative, or any political player that is potentially relevant to you (major life event or major political event)
- Low           - Shown if it happens to almost anyone that has any remote significance to you (should be something very significant and rare)
- Lowest        - Shown if it happens to virtually anyone (should be absolutely earth shattering)";

        private ListLink<Character> CharacterLink;
        private StoryEnumSelectionNode<MinimumImportance> MinimumImportanceSelector;
        /// <summary>
        /// A buffer reused by Populate and cleared after each call.
        /// </summary>
        private List<Character> CharacterList = new List<Character>();

        public RelatedCharacter()
            : base("Related Character")
        {
            AddFixedChild(CharacterLink = new ListLink<Character>(null));
            // The dropdown lists MinimumImportance values by numeric value and saves the member
            // name.
            AddFixedChild(MinimumImportanceSelector = new StoryEnumSelectionNode<MinimumImportance>("Shown at Minimum Importance", MinimumImportanceHelpInfo));
        }

        public void Populate(EventUpdate update)
        {
            // The link fills the buffer; because it is cleared at the end, each call starts empty.
            CharacterLink.Get(CharacterList);
            for (int i = 0; i < CharacterList.Count; i++) // using loop instead of foreach (Obfuscation workaround)
            {
                // Every character in this entry gets the same selected importance.
                update.AddRelatedCharacter(CharacterList[i], MinimumImportanceSelector.GetSelectedItem());
            }
            CharacterList.Clear();
        }
    }
}
