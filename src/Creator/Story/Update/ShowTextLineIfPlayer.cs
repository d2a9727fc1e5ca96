/*
 * Effect that picks one of two scripted lines by whether the linked character is the player. It
 * adds a reference to "ShowPC" if so and to "ShowNonPC" otherwise. Both scripts may be empty and
 * are stored as text attributes. The references are "!"-prefixed keys built from TextKey.
 */
namespace Telmetra.StarDynasties.Engine.Creator.Story.Update
{
    using Telmetra.StarDynasties.Engine.Creator.Editor;
    using Telmetra.StarDynasties.Engine.Creator.Story.Context;
    using Telmetra.StarDynasties.Engine.Creator.Story.Effects;

    internal class ShowTextLineIfPlayer : StoryNodeEffect
    {
        private Link<Character> CharacterLink;
        private StoryStringNode TextScript;
        private StoryStringNode AlternateTextScript;

        public ShowTextLineIfPlayer()
            : base(null)
        {
            Serialization.TextKeyName = "UpdDescTextLine";
            Ordering = StoryNodeEffectOrdering.Earlier;
            HelpInfo =
@"Will add this text line to the update, after the description (if any), if the 
given character is the player character.  Otherwise, appends the alternate 
description.  You have access to the same context as the Update Description.";
            AddFixedChild(CharacterLink = new Link<Character>(null, false));
            // canBeEmpty is true for both scripts, so either line may be left blank.
            AddFixedChild(TextScript = new StoryStringNode(StringPropertySize.Large, true, "ShowPC"));
            AddFixedChild(AlternateTextScript = new StoryStringNode(StringPropertySize.Large, true, "ShowNonPC"));
            TextScript.Serialization.Mode = SerializationMode.TextAttribute;
            AlternateTextScript.Serialization.Mode = SerializationMode.TextAttribute;
        }

        public override void Do(EventUpdate update, Decision decision)
        {
            Character c = CharacterLink.Get();
            // If the character does not resolve, neither line is added.
            if (c == null)
            {
                return;
            }

            if (c.IsPlayerCharacter())
            {
                // The suffix must match the child node name; for a TextKey of K this adds
                // "!K.ShowPC".
                update.AddDescription("!" + TextKey + ".ShowPC");
            }
            else
            {
                // A non-player character gets the alternate line, "!K.ShowNonPC" for a TextKey of
                // K.
                update.AddDescription("!" + TextKey + ".ShowNonPC");
            }
        }

        public override string GetDescriptionScript()
        {
            return null;
        }
    }
}
