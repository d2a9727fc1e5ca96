/*
 * Builds the "Display" section of a storylet: summary, title, short summary, location, importance
 * algorithm, related characters, hidden flag, image, description and help topics. A Config decides
 * which optional children exist; the ones it turns off stay null, and the code checks for null
 * before using them. CreateUpdate opens an EventUpdate under this node's TextKey through
 * Game.Events. It then sets the image, location and hidden flag, copies context variables from
 * this story and each ancestor story, and adds importance data. Validity also requires a linked
 * location whenever the update has its own summary or a changed title.
 */
namespace Telmetra.StarDynasties.Engine.Creator.Story.Update
{
    using Telmetra.StarDynasties.Engine.Creator.Editor;
    using Telmetra.StarDynasties.Engine.Creator.Story.Context;
    using Telmetra.StarDynasties.Engine.Evaluator;
    using System;

    internal class StoryNodeUpdateGenerator : StoryParentNode
    {
        /// <summary>
        /// Summary and Title always exist; UpdateImage, UpdateDescription and UpdateHelpTopics are
        /// null when the config turns them off.
        /// </summary>
        public StoryStringNode UpdateSummary { get; private set; }

        public StoryStringNode UpdateTitle { get; private set; }

        public StoryImageNode UpdateImage { get; private set; }

        public StoryStringNode UpdateDescription { get; private set; }

        public StoryStringNode UpdateHelpTopics { get; private set; }

        public override bool IsValid
        {
            get
            {
                if (base.IsValid == false)
                {
                    return false;
                }

                // && binds tighter than ||, so the test is "summary not empty" or "title not
                // 'Title'". With summary "" and title "Title" no location is needed; with summary
                // "Battle" the location must be linked.
                if ((UpdateSummary != null && String.IsNullOrEmpty(UpdateSummary.GetValue()) == false) ||
                     UpdateTitle != null && UpdateTitle.GetValue() != "Title")
                {
                    // When the config has no location, LocationLink is null and this check is
                    // skipped.
                    if (LocationLink != null && LocationLink.IsLinked == false)
                    {
                        return false;
                    }
                }

                return true;
            }
        }

        private const string UpdateImportanceAlgoHelpInfo =
@"Determines the threshold of importance an update must meet to be popped up to
the player.

Maximum: The default behaviour will pop up an update if at least one related 
character has an importance level that is greater or equal to the minimum 
required for them. This is the most permissive calculation and typically used 
for events that are interesting for the player even if they only know one of 
the characters related to it.

Minimum: The update will pop up if ALL related characters have an importance
level that is greater or equal to the minimum required for them. This is the 
least permissive calculation and typically used for events that are only 
interesting for the player if they know and care about all the parties involved.

MinimumTwo: The update will pop up if at least TWO related characters have an 
importance level that is greater or equal to the minimum required for them.";

        #region Child Nodes

        private StoryStringNode UpdateShortSummary;

        private StoryEnumSelectionNode<UpdateCategory> UpdateCategorySelector;

        private StoryEnumSelectionNode<UpdateImportanceAlgo> UpdateImportanceAlgo;
        private StoryAudioNode UpdateAudio;
        /// <summary>
        /// Null unless DoLocation is set.
        /// </summary>
        private Link<StarSystem> LocationLink;
        private RelatedCharacterCollection RelatedCharacterCollection;
        private StoryBoolNode IsHidden;

        #endregion Child Nodes

        /// <summary>
        /// Uses Config.Default, which turns on every optional child.
        /// </summary>
        public StoryNodeUpdateGenerator()
            : this(Config.Default)
        {
        }

        public StoryNodeUpdateGenerator(Config config)
            : base("Display")
        {
            Serialization.TextKeyName = "Update";
            // The summary may be empty and starts as "".
            AddFixedChild(UpdateSummary = new StoryStringNode(StringPropertySize.Medium, true, null, "Summary",
@"This is the line that will represent the storylet in event lists. If left 
blank, Title will be used instead.

Note that you do not need to populate this for storylets that are decisions 
with 'Show Only To Actor' ticked.", ""));
            UpdateSummary.Serialization.Mode = SerializationMode.TextAttribute;
            // The title starts as "Title", the value IsValid compares against to see whether it
            // was changed.
            AddFixedChild(UpdateTitle = new StoryStringNode(StringPropertySize.Medium, true, null, "Title",
                "This is the title of the event when it is shown as a popup on the map",
                "Title"));
            UpdateTitle.Serialization.Mode = SerializationMode.TextAttribute;

            if (config.DoShortSummary)
            {
                AddFixedChild(UpdateShortSummary = new StoryStringNode(StringPropertySize.Small, true, null, "Short Summary",
                    "This is the short piece of text that will be used to group emotions coming from this event", null));
                // Saved under the identifier "Short" instead of a name derived from the label.
                UpdateShortSummary.Serialization.IdentifierName = "Short";
                UpdateShortSummary.Serialization.Mode = SerializationMode.TextAttribute;
            }

            if (config.DoLocation)
            {
                AddFixedChild(LocationLink = new Link<StarSystem>("Location", true));
                LocationLink.Serialization.IdentifierName = "Location";
            }

            // The importance selector and the collection are always added together, so
            // CreateUpdate only checks the collection before reading the selector.
            if (config.DoRelatedCharacters)
            {
                AddFixedChild(UpdateImportanceAlgo = new StoryEnumSelectionNode<UpdateImportanceAlgo>("Importance Algorithm", UpdateImportanceAlgoHelpInfo));
                AddFixedChild(RelatedCharacterCollection = new RelatedCharacterCollection());
            }

            if (config.DoIsHidden)
            {
                // Not hidden by default.
                AddFixedChild(IsHidden = new StoryBoolNode("Is Hidden",
                    "Updates that are hidden will not be shown to the player unless they are a \r\n" +
                    "related character.  Any emotions / opinions added as part of this storylet \r\n" +
                    "will also be hidden, and will not generate empathy.", false));
            }

            if (config.DoAudioVisual)
            {
                AddFixedChild(UpdateImage = new StoryImageNode("Image", null, "landing"));
            }

            // Description and help topics are added together.
            if (config.DoDescription)
            {
                AddFixedChild(UpdateDescription = new StoryStringNode(StringPropertySize.Large, true, "Description"));
                UpdateDescription.Serialization.Mode = SerializationMode.TextAttribute;
                AddFixedChild(UpdateHelpTopics = new StoryStringNode(StringPropertySize.Small, true, null, "Help",
                    @"Reference to Codex topic. Use the Topic column in pedia.csv, without the 
'Link.' prefix, e.g. 'collapse' will reference the topic 'The Collapse'. Can
reference multiple topics if you seperate them with a ';'.", null));
                UpdateHelpTopics.Serialization.Mode = SerializationMode.TextAttribute;
            }
        }

        public EventUpdate CreateUpdate()
        {
            EventUpdate newUpdate = Game.Events.OpenUpdate(TextKey, ContextWhileOpen.Normal, StoryAbstraction.TightDependent);
            // With no Is Hidden checkbox, the update is never hidden.
            newUpdate.IsHidden = IsHidden != null ? IsHidden.IsChecked : false;

            if (UpdateImage != null)
            {
                newUpdate.ImageKey = UpdateImage.GetValue();
            }

            if (LocationLink != null)
            {
                var location = LocationLink.Get();
                // An unresolved location leaves the update without one.
                if (location != null)
                {
                    newUpdate.SetLocation(location);
                }
            }

            // Walks up the ParentStory chain, this story first, so the update gets variables from
            // every level.
            for (StoryletBase s = Story; s != null; s = s.ParentStory) // Include variables from this and any ancestor stories
            {
                s.Context.Populate(newUpdate);
            }

            if (RelatedCharacterCollection != null)
            {
                // Update Importance
                newUpdate.ImportanceAlgorithm = UpdateImportanceAlgo.GetSelectedItem();
                // Each RelatedCharacter entry adds its characters with its own minimum importance.
                RelatedCharacterCollection.Populate(newUpdate);
            }

            return newUpdate;
        }

        public class Config
        {
            public bool DoCategorySelector { get; private set; }
            public bool DoShortSummary { get; private set; }
            public bool DoLocation { get; private set; }
            public bool DoRelatedCharacters { get; private set; }
            public bool DoIsHidden { get; private set; }
            public bool DoAudioVisual { get; private set; }
            public bool DoDescription { get; private set; }

            /// <summary>
            /// Each flag defaults to true. DoCategorySelector is not set here and keeps its default
            /// of false.
            /// </summary>
            public Config(bool doShortSummary = true, bool doLocation = true, bool doRelatedCharacters = true, bool doIsHidden = true, bool doAudioVisual = true, bool doDescription = true)
            {
                DoShortSummary = doShortSummary;
                DoLocation = doLocation;
                DoRelatedCharacters = doRelatedCharacters;
                DoIsHidden = doIsHidden;
                DoAudioVisual = doAudioVisual;
                DoDescription = doDescription;
            }

            public static readonly Config Default = new Config(
                doShortSummary: true,
                doLocation: true,
                doRelatedCharacters: true,
                doIsHidden: true,
                doAudioVisual: true,
                doDescription: true);

            /// <summary>
            /// Keeps only Summary and Title, so IsValid never needs a location and CreateUpdate
            /// only opens the update and copies context variables.
            /// </summary>
            public static readonly Config SilentUpdate = new Config(
                doShortSummary: false,
                doLocation: false,
                doRelatedCharacters: false,
                doIsHidden: false,
                doAudioVisual: false,
                doDescription: false);
        }
    }
}
