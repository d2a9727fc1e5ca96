/*
 * Runs house story events before each turn for the house the component is attached to, once the
 * tutorial has unlocked pre-turn events. OnAttach takes the regular and throttled house event
 * lists from the story events domain, so it must run before PreTurn. Regular events are tried
 * every turn. Throttled events run only when the house has a current head whose AI acts this turn.
 */
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.Creator.Story.Events;
using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.RevisedTutorial;
using Attach = Telmetra.StarDynasties.Engine.DomainComponentModel.AttachOnEnable;
using Detach = Telmetra.StarDynasties.Engine.DomainComponentModel.DetachOnDisable;
 
namespace Telmetra.StarDynasties.Engine.Simulation.StoryEvents.Components
{
    /// <summary>
    /// Attached when a house is enabled and detached when it is disabled.
    /// </summary>
    [Attach(typeof(House), false), Detach(true)]
    internal class HouseStoryEventsComponent : StoryEventsComponent
    {
        private StoryEventsList<StoryEventRelatedToHouse, House>
            EventsList;

        private StoryEventsList<ThrottledStoryEventRelatedToHouse, House>
            ThrottledEventsList;

        public override void OnAttach()
        {
            base.OnAttach();

            this.EventsList = this.Game.Domains.Get<StoryEventsDom>().HouseEvents;
            this.ThrottledEventsList = this.Game.Domains.Get<StoryEventsDom>().ThrottledHouseEvents;
        }

        public override void PreTurn()
        {
            base.PreTurn();

            if (this.Game.TutorialStateManager.IsUnlocked(TutorialLock.PreTurnEvents))
            {
                House house = this.Entity as House;

                EventsList.Do(house);

                Character headOfState = house.GetCurrentHead();
                // Throttled events follow the head's AI schedule, so they fire only on turns when
                // the head acts.
                if (headOfState != null && headOfState.Get<AI.CharacterAI>().IsActingThisTurn())
                {
                    ThrottledEventsList.Do(house);
                }
            }
        }

        protected override IEnumerable<DebugAction> GetStoryEventDebugActions()
        {
            // Debug actions list the regular events first, then the throttled ones.
            return this.EventsList.GetDebugActions(this.Entity as House)
                .Concat(this.ThrottledEventsList.GetDebugActions(this.Entity as House));
        }
    }
}
