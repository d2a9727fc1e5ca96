/*
 * Runs character-related story events each turn for the character this component is attached to,
 * and offers them as debug actions. OnAttach takes the shared event lists from the StoryEventsDom
 * domain, and OnStart caches the character's CharacterAI component; PreTurn uses both, so it
 * depends on those two having run first. Once the pre-turn events tutorial lock is open, the
 * regular list runs every turn, the throttled list only on turns the AI is acting, and the player
 * list only for the player character.
 */
using Telmetra.StarDynasties.Engine.AI;
using Telmetra.StarDynasties.Engine.Creator.Story.Events;
using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.RevisedTutorial;
using Telmetra.StarDynasties.Engine.Simulation.StoryEvents.Creator.CustomEvents;
using System.Collections.Generic;
using System.Linq;

namespace Telmetra.StarDynasties.Engine.Simulation.StoryEvents.Components
{
    [AttachOnEnable(typeof(Character))]
    [DetachOnDisable(true)]
    internal class CharacterStoryEventsComponent : StoryEventsComponent
    {
        private CharacterAI CharacterAI;
        /// <summary>
        /// These lists come from StoryEventsDom rather than being built here; this component only
        /// holds references and runs them for its own character.
        /// </summary>
        private StoryEventsList<StoryEventRelatedToCharacter, Character> EventsList;
        private StoryEventsList<ThrottledStoryEventRelatedToCharacter, Character> ThrottledEventsList;
        private StoryEventsList<StoryEventRelatedToPlayerCharacter, Character> PlayerEventsList;
        private CustomEvents CustomEvents;

        public override void OnAttach()
        {
            base.OnAttach();
            EventsList = Game.Domains.Get<StoryEventsDom>().CharacterEvents;
            ThrottledEventsList = Game.Domains.Get<StoryEventsDom>().ThrottledCharacterEvents;
            PlayerEventsList = Game.Domains.Get<StoryEventsDom>().PlayerEvents;
            CustomEvents = Game.Domains.Get<StoryEventsDom>().CustomEvents;
        }

        public override void OnStart()
        {
            base.OnStart();
            CharacterAI = Entity.Get<CharacterAI>();
        }

        public override void PreTurn()
        {
            base.PreTurn();
            if(Game.TutorialStateManager.IsUnlocked(TutorialLock.PreTurnEvents))
            {
                var character = Entity as Character;
                EventsList.Do(character);
                // The throttled list is gated on CharacterAI, so a character whose AI is not
                // acting this turn gets only the regular list (and the player list, if it is the
                // player).
                if (CharacterAI.IsActingThisTurn())
                {
                    ThrottledEventsList.Do(character);
                }
                if (character.IsPlayerCharacter())
                {
                    PlayerEventsList.Do(character);
                }
            }
        }

        protected override IEnumerable<DebugAction> GetStoryEventDebugActions()
        {
            var character = Entity as Character;
            // Debug actions come in this order: regular events, then player events for the player
            // character only, then throttled events, then every custom event regardless of its
            // identifier.
            var events = EventsList.GetDebugActions(character);

            if (character.IsPlayerCharacter())
            {
                events = events.Concat(PlayerEventsList.GetDebugActions(character));
            }

            events = events.Concat(ThrottledEventsList.GetDebugActions(character));
            events = events.Concat(CustomEvents.GetDebugActions(character));
            return events;
        }
    }
}
