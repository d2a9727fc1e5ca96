/*
 * Runs league story events before each turn for the league the component is attached to, once the
 * tutorial has unlocked pre-turn events. OnAttach takes the regular and throttled league event
 * lists from the story events domain, so it must run before PreTurn. Regular events are tried
 * every turn. Throttled events run only when the league has a current archon whose AI acts this
 * turn.
 */
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.Creator.Story.Events;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.RevisedTutorial;
using Attach = Telmetra.StarDynasties.Engine.DomainComponentModel.AttachOnEnable;
using Detach = Telmetra.StarDynasties.Engine.DomainComponentModel.DetachOnDisable;
 
namespace Telmetra.StarDynasties.Engine.Simulation.StoryEvents.Components
{
    /// <summary>
    /// Attached when a league is enabled and detached when it is disabled.
    /// </summary>
    [Attach(typeof(League), false), Detach(true)]
    internal class LeagueStoryEventsComponent : StoryEventsComponent
    {
        private StoryEventsList<StoryEventRelatedToLeague, League>
            EventsList;

        private StoryEventsList<ThrottledStoryEventRelatedToLeague, League>
            ThrottledEventsList;

        public override void OnAttach()
        {
            base.OnAttach();

            this.EventsList = this.Game.Domains.Get<StoryEventsDom>().LeagueEvents;
            this.ThrottledEventsList = this.Game.Domains.Get<StoryEventsDom>().ThrottledLeagueEvents;
        }

        public override void PreTurn()
        {
            base.PreTurn();
            if (this.Game.TutorialStateManager.IsUnlocked(TutorialLock.PreTurnEvents))
            {
                League league = this.Entity as League;

                EventsList.Do(league);

                // Without a current archon the throttled events are skipped for this turn.
                Character archon = league.GetCurrentArchon();
                if (archon != null && archon.Get<AI.CharacterAI>().IsActingThisTurn())
                {
                    ThrottledEventsList.Do(league);
                }
            }
        }

        protected override IEnumerable<DebugAction> GetStoryEventDebugActions()
        {
            // Debug actions list the regular events first, then the throttled ones.
            return this.EventsList.GetDebugActions(this.Entity as League)
                .Concat(this.ThrottledEventsList.GetDebugActions(this.Entity as League));
        }
    }
}
