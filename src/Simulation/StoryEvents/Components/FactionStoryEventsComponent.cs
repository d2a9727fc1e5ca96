/*
 * Runs faction-related story events each turn for the faction this component is attached to, and
 * lists them as debug actions. OnAttach takes both shared lists from StoryEventsDom. Once the
 * pre-turn events tutorial lock is open, PreTurn runs the regular list every turn and the
 * throttled list only when the faction's current leader's CharacterAI is acting this turn.
 */
using Telmetra.StarDynasties.Engine.AI;
using Telmetra.StarDynasties.Engine.Creator.Story.Events;
using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.RevisedTutorial;
using System.Collections.Generic;
using System.Linq;

namespace Telmetra.StarDynasties.Engine.Simulation.StoryEvents.Components
{
    [AttachOnEnable(typeof(Faction))]
    [DetachOnDisable(true)]
    internal class FactionStoryEventsComponent : StoryEventsComponent
    {
        private StoryEventsList<StoryEventRelatedToFaction, Faction> EventsList;
        private StoryEventsList<ThrottledStoryEventRelatedToFaction, Faction> ThrottledEventsList;

        public override void OnAttach()
        {
            base.OnAttach();
            EventsList = Game.Domains.Get<StoryEventsDom>().FactionEvents;
            ThrottledEventsList = Game.Domains.Get<StoryEventsDom>().ThrottledFactionEvents;
        }

        public override void PreTurn()
        {
            base.PreTurn();
            if(Game.TutorialStateManager.IsUnlocked(TutorialLock.PreTurnEvents))
            {
                var faction = Entity as Faction;
                EventsList.Do(faction);
                var leader = faction.GetCurrentLeader();
                // A faction with no current leader skips throttled events that turn; the null
                // check comes first so the CharacterAI lookup is never made on a missing leader.
                if (leader != null && leader.Get<CharacterAI>().IsActingThisTurn())
                {
                    ThrottledEventsList.Do(faction);
                }
            }
        }

        protected override IEnumerable<DebugAction> GetStoryEventDebugActions()
        {
            var faction = Entity as Faction;
            // Regular events come first, then throttled ones; the debug list ignores the leader
            // condition used in PreTurn.
            return EventsList.GetDebugActions(faction).Concat(ThrottledEventsList.GetDebugActions(faction));
        }
    }
}
