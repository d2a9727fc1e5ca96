/*
 * Routes internal engine events for characters and star systems to the story events that mods
 * register to run after them. Reload rebuilds this routing: it clears every existing per-event
 * list, loads all after-internal story events of each kind from the mod setup sorted by story
 * name, skips those StoryEventsDom marks as ignored, and groups the rest into one list per
 * internal event. Do looks up the list for an internal event and runs it for the given entity,
 * while GetDebugActions collects priming actions from every list of the matching kind. The maps
 * start empty, so Do finds nothing until Reload has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.Simulation.StoryEvents;

namespace Telmetra.StarDynasties.Engine.Simulation.StoryEvents.Creator.CustomEvents
{
    internal class AfterInternalEvents : IStoryEventsList
    {
        public AfterInternalEvents(Game game)
        {
            Game = game;
            // The StoryEventsDom is fetched once here, so it must already be registered in the
            // game's domains when this object is created.
            StoryEventsDom = Game.Domains.Get<StoryEventsDom>();
        }

        private readonly Game Game;
        private readonly StoryEventsDom StoryEventsDom;

        #region Character

        /// <summary>
        /// A list that contains all other lists, to simplify calls to GetPrimingActions
        /// </summary>
        private readonly List<StoryEventsList<StoryEventAfterInternalCharacterEvent, Character>> MasterCharacterList =
            new List<StoryEventsList<StoryEventAfterInternalCharacterEvent, Character>>();

        /// <summary>
        /// Maps to a story event list with a given <see cref="AfterInternalCharacterEvent">
        /// May be null if the key wasn't found
        /// </summary>
        private readonly Dictionary<AfterInternalCharacterEvent, StoryEventsList<StoryEventAfterInternalCharacterEvent, Character>> CharacterMap =
            new Dictionary<AfterInternalCharacterEvent, StoryEventsList<StoryEventAfterInternalCharacterEvent, Character>>();
        /// <summary>
        /// A list of events for which a death event is allowed to occur, even if the character is already disabled when
        /// the internal event is triggered
        /// </summary>
        private static readonly HashSet<AfterInternalCharacterEvent> AllowForDisabledEntity =
            new HashSet<AfterInternalCharacterEvent>() { AfterInternalCharacterEvent.Death };
        #endregion
        #region Star System

        /// <summary>
        /// A list that contains all other lists, to simplify calls to GetPrimingActions
        /// </summary>
        private readonly List<StoryEventsList<StoryEventAfterInternalStarSystemEvent, StarSystem>> MasterStarSystemList =
            new List<StoryEventsList<StoryEventAfterInternalStarSystemEvent, StarSystem>>();

        /// <summary>
        /// Maps to a story event list with a given <see cref="AfterInternalStarSystemEvent">
        /// May be null if the key wasn't found
        /// </summary>
        private readonly Dictionary<AfterInternalStarSystemEvent, StoryEventsList<StoryEventAfterInternalStarSystemEvent, StarSystem>> StarSystemMap =
            new Dictionary<AfterInternalStarSystemEvent, StoryEventsList<StoryEventAfterInternalStarSystemEvent, StarSystem>>();

        #endregion

        /// <summary>
        /// Holds the sorted character story events from the last Reload, ignored ones included;
        /// each Reload replaces it.
        /// </summary>
        private List<StoryEventAfterInternalCharacterEvent> AllCharacterEventList = new List<StoryEventAfterInternalCharacterEvent>();
        private List<StoryEventAfterInternalStarSystemEvent> AllStarSystemEventList = new List<StoryEventAfterInternalStarSystemEvent>();

        public void Reload()
        {
            // Lists are only emptied, not removed from the maps, so after Reload an internal event
            // with no remaining story events still finds an empty list in Do.
            for (int i = 0; i < MasterCharacterList.Count; i++)
            {
                MasterCharacterList[i].Clear();
            }
            for (int i = 0; i < MasterStarSystemList.Count; i++)
            {
                MasterStarSystemList[i].Clear();
            }
            // Sorting by story name fixes the order in which events are added to each list,
            // independent of the order the mod setup returns them.
            AllCharacterEventList = Game.ModSetup.GetAll<StoryEventAfterInternalCharacterEvent>().OrderBy(s => s.StoryName).ToList();
            for (int i = 0; i < AllCharacterEventList.Count; i++)
            {
                if (!StoryEventsDom.IsIgnored(AllCharacterEventList[i].CreateableName))
                {
                    StoryEventsList<StoryEventAfterInternalCharacterEvent, Character> list;
                    // The first event seen for an internal event creates its list and later ones
                    // reuse it; for example, two Death events and one other event give two lists,
                    // the Death list holding both.
                    if (!CharacterMap.TryGetValue(AllCharacterEventList[i].InternalEvent, out list))
                    {
                        // The flag comes from AllowForDisabledEntity, so only Death lists are
                        // built with true, letting them run for a character who is already
                        // disabled.
                        list = new StoryEventsList<StoryEventAfterInternalCharacterEvent, Character>(Game, AllowForDisabledEntity.Contains(AllCharacterEventList[i].InternalEvent));
                        CharacterMap[AllCharacterEventList[i].InternalEvent] = list;
                        MasterCharacterList.Add(list);
                    }
                    list.Add(AllCharacterEventList[i]);
                }
            }
            AllStarSystemEventList = Game.ModSetup.GetAll<StoryEventAfterInternalStarSystemEvent>().OrderBy(s => s.StoryName).ToList();
            for (int i = 0; i < AllStarSystemEventList.Count; i++)
            {
                if (!StoryEventsDom.IsIgnored(AllStarSystemEventList[i].CreateableName))
                {
                    StoryEventsList<StoryEventAfterInternalStarSystemEvent, StarSystem> list;
                    if (!StarSystemMap.TryGetValue(AllStarSystemEventList[i].InternalEvent, out list))
                    {
                        // Star system lists always pass false; no internal event is exempted for
                        // disabled star systems.
                        list = new StoryEventsList<StoryEventAfterInternalStarSystemEvent, StarSystem>(Game, false);
                        StarSystemMap[AllStarSystemEventList[i].InternalEvent] = list;
                        MasterStarSystemList.Add(list);
                    }
                    list.Add(AllStarSystemEventList[i]);
                }
            }
        }
        #region Character

        public void Do(AfterInternalCharacterEvent internalEvent, Character character)
        {
            StoryEventsList<StoryEventAfterInternalCharacterEvent, Character> list;
            // An internal event with no registered story events has no map entry and is skipped
            // silently.
            if (CharacterMap.TryGetValue(internalEvent, out list))
            {
                list.Do(character);
            }
        }

        public IEnumerable<DebugAction> GetDebugActions(Character character)
        {
            // Lists are visited in the order Reload first created them, which follows the sorted
            // story names.
            for (int i = 0; i < MasterCharacterList.Count; i++)
            {
                foreach (var action in MasterCharacterList[i].GetPrimingActions(character))
                {
                    yield return action;
                }
            }
        }
        #endregion
        #region Star System

        public void Do(AfterInternalStarSystemEvent internalEvent, StarSystem starSystem)
        {
            StoryEventsList<StoryEventAfterInternalStarSystemEvent, StarSystem> list;
            if (StarSystemMap.TryGetValue(internalEvent, out list))
            {
                list.Do(starSystem);
            }
        }

        public IEnumerable<DebugAction> GetDebugActions(StarSystem starSystem)
        {
            for (int i = 0; i < MasterStarSystemList.Count; i++)
            {
                foreach (var action in MasterStarSystemList[i].GetPrimingActions(starSystem))
                {
                    yield return action;
                }
            }
        }
        #endregion
    }
}
