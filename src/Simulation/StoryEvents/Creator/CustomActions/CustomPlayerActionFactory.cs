/*
 * Turns the story events held by the story-events domain into player actions for a given
 * character, house or star system. Each GetActions overload walks its event list in order. For
 * every event whose validity is not InvalidHide, it lazily yields a wrapper action bound to the
 * queried entity, so events that are invalid but shown still appear. The domain is fetched once in
 * the constructor and shared by all overloads.
 */
using JetBrains.Annotations;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Actions;

namespace Telmetra.StarDynasties.Engine.Simulation.StoryEvents.Creator.CustomActions
{
    [UsedImplicitly]
    class CustomPlayerActionFactory : PlayerActionFactory
    {
        private StoryEventsDom StoryEventsDom;
        public CustomPlayerActionFactory(Game game) : base(game)
        {
            // Read through the Game set up by the base constructor; fetched once and reused for
            // every later query.
            StoryEventsDom = Game.Domains.Get<StoryEventsDom>();
        }

        /// <summary>
        /// This is an iterator, so the event lists and each validity check are read when the result
        /// is enumerated, not when GetActions is called.
        /// </summary>
        public override IEnumerable<ICharacterAction> GetActions(Character character)
        {
            // Targetless events are offered only when the queried character is the player; the
            // on-character events below are checked for every character.
            if (character.IsPlayerCharacter())
            {
                for (int i = 0; i < StoryEventsDom.PlayerActionEvents.EventList.Count; ++i)
                {
                    StoryEventAsPlayerAction storyEventAsPlayerAction = StoryEventsDom.PlayerActionEvents.EventList[i];
                    // A null reason skips building invalid-reason text, and only InvalidHide drops
                    // the event, so both Valid and InvalidShow yield an action.
                    if (storyEventAsPlayerAction.GetValidityExt(null)
                            != VisibleValidity.InvalidHide)
                    {
                        yield return new CustomPlayerAction(Game, storyEventAsPlayerAction);
                    }
                }
            }

            for (int i = 0; i < StoryEventsDom.PlayerActionOnCharacterEvents.EventList.Count; ++i)
            {
                StoryEventAsPlayerActionOnCharacter
                    storyEventAsPlayerActionOnCharacter
                        = StoryEventsDom.PlayerActionOnCharacterEvents.EventList
                            [i];

                // The queried character is set as the event's target before the check, so validity
                // is judged against that character.
                if (storyEventAsPlayerActionOnCharacter.GetValidityExt(character, null)
                        != VisibleValidity.InvalidHide)
                {
                    yield return new CustomPlayerActionOnCharacter(
                        Game,
                        storyEventAsPlayerActionOnCharacter,
                        character);
                }
            }
        }

        public override IEnumerable<ICharacterAction>
        GetActions(House house)
        {
            int i = 0;
            while (i < StoryEventsDom.PlayerActionOnHouseEvents.EventList.Count)
            {
                StoryEventAsPlayerActionOnHouse storyEventAsPlayerActionOnHouse = StoryEventsDom.PlayerActionOnHouseEvents.EventList[i];
                if (storyEventAsPlayerActionOnHouse.GetValidityExt(house, null) != VisibleValidity.InvalidHide)
                {
                    yield return new CustomPlayerActionOnHouse(Game, 
                    storyEventAsPlayerActionOnHouse, house);
                }
                i++;
            }
        }

        public override IEnumerable<ICharacterAction> GetActions(StarSystem starSystem)
        {
            int i = 0;
            while (i < this.StoryEventsDom.PlayerActionOnStarSystemEvents.EventList.Count)
            {
                StoryEventAsPlayerActionOnStarSystem storyEventAsPlayerActionOnStarSystem = this.StoryEventsDom.PlayerActionOnStarSystemEvents.EventList[i];
                // The trailing false is the star-system event's trace-debug flag, so no validity
                // logging happens here.
                if (storyEventAsPlayerActionOnStarSystem.GetValidityExt(starSystem, null, false) != VisibleValidity.InvalidHide)
                {
                    yield return new CustomPlayerActionOnStarSystem(Game, storyEventAsPlayerActionOnStarSystem, starSystem);
                }
                i++;
            }
        }
    }
}
