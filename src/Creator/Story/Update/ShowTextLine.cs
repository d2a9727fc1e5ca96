/*
 * Effect that adds a scripted text line to the update description when its prerequisites are met.
 * The script is stored as a text attribute, and Do adds a "!"-prefixed reference to it instead of
 * the text itself.
 */
namespace Telmetra.StarDynasties.Engine.Creator.Story.Update
{
    using Telmetra.StarDynasties.Engine.Creator.Editor;
    using Telmetra.StarDynasties.Engine.Creator.Story.Effects;
    using Telmetra.StarDynasties.Engine.Creator.Story.Effects.Decisions;

    internal class ShowTextLine : StoryNodeEffect
    {
        private StoryStringNode TextScript;
        private ChoicePrerequisiteCollection PrerequisiteCollection;

        public ShowTextLine()
            : base(null)
        {
            Serialization.TextKeyName = "UpdDescTextLine";
            Ordering = StoryNodeEffectOrdering.Earlier;
            HelpInfo =
@"Will add this text line to the update, after the description (if any).  You 
have access to the same context as the Update Description.";
            AddFixedChild(PrerequisiteCollection = new ChoicePrerequisiteCollection());
            // canBeEmpty is false, so an empty script makes the node invalid.
            AddFixedChild(TextScript = new StoryStringNode(StringPropertySize.Large, false, "Script"));
            TextScript.Serialization.Mode = SerializationMode.TextAttribute;
        }

        public override void Do(EventUpdate update, Decision decision)
        {
            // Prerequisites are checked each time the effect runs, not when the story is built.
            if (PrerequisiteCollection.MeetsPrerequisites())
            {
                // The suffix "Script" must match the child node's name; for a TextKey of K the
                // reference is "!K.Script".
                update.AddDescription("!" + TextKey + ".Script");
            }
        }

        public override string GetDescriptionScript()
        {
            return null;
        }
    }
}
