/*
 * Effect container whose Do runs its contained effects while change-record suppression is switched
 * on, so the update and prediction text they would produce stays hidden.
 */
namespace Telmetra.StarDynasties.Engine.Creator.Story.Effects
{
    internal class HideEffect : StoryNodeEffectCollection
    {
        public HideEffect()
        {
            // The identifier and the display name share the value "Hidden".
            Serialization.IdentifierName = Name = "Hidden";
            Serialization.DynamicChildName = "Effect";
            Serialization.DynamicChildFactory = DynamicChildFactory;
            HelpInfo =
                "Effects can generate text that is added to the update that contains them.\r\n" +
                "Furthermore, most effects generate prediction text that is shown in the tooltip\r\n" +
                "of decision choices. This effect will hide all such text for the effects it \r\n" +
                "contains. Note that if an effect generates its own update, this will not hide\r\n" +
                "that. You need to use a 'Replace' effect for that.";
        }

        public StoryNodeEffectOrdering Ordering => StoryNodeEffectOrdering.Normal;

        public void Do(EventUpdate update, Decision decision)
        {
            // The global flag on Game.Events is raised only around DoExceptChained. Changes made
            // by the contained effects are therefore not recorded, while anything run after this
            // call is recorded again.
            Game.Events.IsSuppressingChangeRecords = true;
            DoExceptChained(update, decision);
            Game.Events.IsSuppressingChangeRecords = false;
        }

        public override string GetDescriptionScript() { return null; }

        /// <summary>
        /// Static, so every HideEffect builds its child effects through one shared factory.
        /// </summary>
        private static StoryChildNodeFactory<IStoryNodeEffect> DynamicChildFactory = 
                new StoryChildNodeFactory<IStoryNodeEffect>(true, typeof(IStoryContainingEffect));
    }
}
