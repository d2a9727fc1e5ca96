/*
 * Maps each replaceable internal character event to a weighted list of mod story events that
 * replace it, and reports whether one of them ran. Reload must be called before the other methods
 * can find anything. It sorts all replacing events by story name, drops those that StoryEventsDom
 * ignores, and files the rest by their InternalEvent value. MasterList keeps every list so that
 * later reloads can empty them in place.
 */
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.Creator;
using Telmetra.StarDynasties.Engine.Diagnostics;

namespace Telmetra.StarDynasties.Engine.Simulation.StoryEvents.Creator.CustomEvents
{
    internal class ReplacementInternalEvents : IStoryEventsList
    {
        private readonly Game Game;
        private readonly StoryEventsDom StoryEventsDom;

        private readonly List<WeightedStoryEventsList<StoryEventReplacingInternalCharacterEvent, Character>> MasterList = 
            new List<WeightedStoryEventsList<StoryEventReplacingInternalCharacterEvent, Character>>();
        private readonly Dictionary<ReplacedInternalCharacterEvent, WeightedStoryEventsList<StoryEventReplacingInternalCharacterEvent, Character>> Map = 
            new Dictionary<ReplacedInternalCharacterEvent, WeightedStoryEventsList<StoryEventReplacingInternalCharacterEvent, Character>>();
        private List<StoryEventReplacingInternalCharacterEvent> AllEventList = new List<StoryEventReplacingInternalCharacterEvent>();

        public ReplacementInternalEvents(Game game)
        {
            Game = game;
            StoryEventsDom = Game.Domains.Get<StoryEventsDom>();
        }

        public void Reload()
        {
            // Lists are cleared in place rather than dropped, so an internal event whose
            // replacements are gone still has an empty list in Map.
            for (int i = 0; i < MasterList.Count; i++)
            {
                MasterList[i].Clear();
            }

            AllEventList = new List<StoryEventReplacingInternalCharacterEvent>(Game.ModSetup.GetAll<StoryEventReplacingInternalCharacterEvent>().OrderBy(s => s.StoryName));
            for (int i = 0; i < AllEventList.Count; i++)
            {
                if (!StoryEventsDom.IsIgnored(AllEventList[i].CreateableName))
                {
                    WeightedStoryEventsList<StoryEventReplacingInternalCharacterEvent, Character> list;
                    // Several story events may name the same internal event, so they share one
                    // list, which is created the first time that event is seen.
                    if (!Map.TryGetValue(AllEventList[i].InternalEvent, out list))
                    {
                        list = new WeightedStoryEventsList<StoryEventReplacingInternalCharacterEvent, Character>(Game);
                        Map[AllEventList[i].InternalEvent] = list;
                        MasterList.Add(list);
                    }
                    list.Add(AllEventList[i]);
                }
            }
        }

        public bool DoAndConfirm(ReplacedInternalCharacterEvent internalEvent, Character character)
        {
            WeightedStoryEventsList<StoryEventReplacingInternalCharacterEvent, Character> list;
            // Returns false without calling anything when no list exists for the event; otherwise
            // the result is whatever the list's DoAndConfirm reports for the character.
            return Map.TryGetValue(internalEvent, out list) && list.DoAndConfirm(character);
        }

        public IEnumerable<DebugAction> GetDebugActions(Character character)
        {
            for (int i = 0; i < AllEventList.Count; i++)
            {
                // The ignore check runs again here, when the sequence is enumerated, and not at
                // the time Reload ran.
                if (!StoryEventsDom.IsIgnored(AllEventList[i].CreateableName))
                {
                    var story = AllEventList[i];
                    yield return new DebugAction(story.StoryName, DebugVisibility.Public, () => story.DoDebug(character));
                }
            }
        }
    }
}
