/*
 * Story event type used for expeditions, tied to the player character. Each event can trigger at
 * most once and can be marked as suitable for the first expedition. It also carries an authored
 * selection weight that GalaxyExpeditions uses to pick among events.
 */
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Creator.Story.Calculation;
using Telmetra.StarDynasties.Engine.Creator.Story.Events;
using Telmetra.StarDynasties.Engine.Simulation.StoryEvents.Components;
using Telmetra.StarDynasties.Engine.Steam;

namespace Telmetra.StarDynasties.Engine.Simulation.Expeditions
{
    internal class ExpeditionsStoryEvent : StoryEventRelatedToCharacterBase
    {
        private static readonly Config config = new Config(null,null,false, "MTTH", null,
            1f, null, true, true, true, true, false, "NewEvent");

        private const string SelectionWeightHelpInfo = 
            "This is the relative likelihood that this story (if the required context is \r\n" +
            "matched) is chosen as the expedition event";
        private readonly StoryBoolNode AppropriateAsFirst;
        private readonly CalculationPicker SelectionWeight;

        public bool IsAppropriateAsFirst => AppropriateAsFirst.IsChecked;

        public ExpeditionsStoryEvent() : base(config, "PlayerCharacter")
        {
            // Trigger-once is forced on and then disabled, so an expedition story runs at most
            // once.
            TriggerOnceFlag.IsChecked = true;
            TriggerOnceFlag.IsEnabled = false;
            InsertFixedChild(3, AppropriateAsFirst = new StoryBoolNode("Appropriate As First Expedition", true));
            InsertFixedChild(5, SelectionWeight = new CalculationPicker("Selection Weight", SelectionWeightHelpInfo, null, 1f));
        }

        protected override void OnUpdateGenerated(EventUpdate update)
        {
            base.OnUpdateGenerated(update);

            // Marks the generated update so it can be recognized as an expedition event.
            update.SetParameter(ExpeditionsDom.ExpeditionsUpdateMarker, true);
        }

        /// <summary>
        /// Returns 0 for an event that has already triggered. Otherwise it binds the player
        /// character before checking the mandatory context, evaluates the weight only if that
        /// context matches, and calls Reset afterwards so the binding does not stay on the event.
        /// </summary>
        public float GetSelectionWeight()
        {
            if (Game.Galaxy.Get<GalaxyStoryEventsComponent>().HasTriggered(this))
            {
                return 0f;
            }

            RelatedCharacter.Entity = Game.PlayerCharacter;
            float weight = 0f;
            if (StoryNodeContext.HasMandatory())
            {
                weight = SelectionWeight.GetValue();
            }

            Reset();
            return weight;
        }

    }
}
