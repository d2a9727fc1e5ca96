/*
 * Runs star system story events before each turn for the system the component is attached to, once
 * the tutorial has unlocked pre-turn events. OnAttach takes the regular and throttled star system
 * event lists from the story events domain, so it must run before PreTurn. Regular events are
 * tried every turn. Throttled events run only when the system has a current ruler whose AI acts
 * this turn.
 */
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.Creator.Story.Events;
using Telmetra.StarDynasties.Engine.RevisedTutorial;
using Attach = Telmetra.StarDynasties.Engine.DomainComponentModel.AttachOnCreate;
 
namespace Telmetra.StarDynasties.Engine.Simulation.StoryEvents.Components
{
    /// <summary>
    /// Attached when the star system is created, with no detach on disable, unlike the house and
    /// league components.
    /// </summary>
    [Attach(typeof(StarSystem), false)]
    internal class SystemStoryEventsComponent : StoryEventsComponent
    {
        private StoryEventsList<StoryEventRelatedToStarSystem, StarSystem>
            EventsList;

        private StoryEventsList<ThrottledStoryEventRelatedToStarSystem, StarSystem>
            ThrottledEventsList;

        public override void OnAttach()
        {
            base.OnAttach();

            this.EventsList = this.Game.Domains.Get<StoryEventsDom>().StarSystemEvents;
            this.ThrottledEventsList = this.Game.Domains.Get<StoryEventsDom>().ThrottledStarSystemEvents;
        }

        public override void PreTurn()
        {
            base.PreTurn();

            if (this.Game.TutorialStateManager.IsUnlocked(TutorialLock.PreTurnEvents))
            {
                StarSystem starSystem = this.Entity as StarSystem;

                EventsList.Do(starSystem);

                // Throttled events wait for a ruler whose AI acts this turn, so a system with no
                // ruler gets only regular events.
                var ruler = starSystem.GetCurrentRuler();
                if (ruler != null && ruler.Get<AI.CharacterAI>().IsActingThisTurn())
                {
                    ThrottledEventsList.Do(starSystem);
                }
            }
        }

        protected override IEnumerable<Diagnostics.DebugAction> GetStoryEventDebugActions()
        {
            // Debug actions list the regular events first, then the throttled ones.
            return this.EventsList.GetDebugActions(this.Entity as StarSystem)
                .Concat(this.ThrottledEventsList.GetDebugActions(this.Entity as StarSystem));
        }
    }
}
