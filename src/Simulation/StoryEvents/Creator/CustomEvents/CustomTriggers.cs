/*
 * Groups the custom character events from the loaded mods by their custom event identifier and
 * fires the matching group for a character. Reload must run before Do or GetDebugActions can find
 * anything. It sorts all events by story name, skips those that StoryEventsDom marks as ignored,
 * and adds the rest to one weighted list per identifier. Map finds a list by its identifier, and
 * MasterList holds every list so that Reload can empty them.
 */
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.Diagnostics;

namespace Telmetra.StarDynasties.Engine.Simulation.StoryEvents.Creator.CustomEvents
{
    internal class CustomTriggers : IStoryEventsList
    {
        private readonly Game Game;
        private readonly StoryEventsDom StoryEventsDom;

        private readonly List<WeightedStoryEventsList<StoryEventOnCustomCharacterEvent, Character>> MasterList = 
            new List<WeightedStoryEventsList<StoryEventOnCustomCharacterEvent, Character>>();
        private readonly Dictionary<string, WeightedStoryEventsList<StoryEventOnCustomCharacterEvent, Character>> Map =
                new Dictionary<string, WeightedStoryEventsList<StoryEventOnCustomCharacterEvent, Character>>();
        private List<StoryEventOnCustomCharacterEvent> AllEventList = new List<StoryEventOnCustomCharacterEvent>();

        public CustomTriggers(Game game)
        {
            Game = game;
            StoryEventsDom = Game.Domains.Get<StoryEventsDom>();
        }

        public void Reload()
        {
            // Existing lists are emptied but stay in Map and MasterList, so an identifier with no
            // events left after a reload still maps to an empty list.
            for (int i = 0; i < MasterList.Count; i++)
            {
                MasterList[i].Clear();
            }

            // Sorting by StoryName fixes the order in which events are added to each list and the
            // order of the debug actions.
            AllEventList = new List<StoryEventOnCustomCharacterEvent>(Game.ModSetup.GetAll<StoryEventOnCustomCharacterEvent>().OrderBy(s => s.StoryName));
            for (int i = 0; i < AllEventList.Count; i++)
            {
                if (!StoryEventsDom.IsIgnored(AllEventList[i].CreateableName))
                {
                    WeightedStoryEventsList<StoryEventOnCustomCharacterEvent, Character> list;
                    if (!Map.TryGetValue(AllEventList[i].CustomEventIdentifier, out list))
                    {
                        list = new WeightedStoryEventsList<StoryEventOnCustomCharacterEvent, Character>(Game);
                        Map[AllEventList[i].CustomEventIdentifier] = list;
                        MasterList.Add(list);
                    }
                    list.Add(AllEventList[i]);
                }
            }
        }

        public void Do(string customTriggerIdentifier, Character character) 
        {
            WeightedStoryEventsList<StoryEventOnCustomCharacterEvent, Character> list;
            // An identifier with no list is silently ignored.
            if (Map.TryGetValue(customTriggerIdentifier, out list))
            {
                list.Do(character);
            }
        }

        public IEnumerable<DebugAction> GetDebugActions(Character character)
        {
            for (int i = 0; i < AllEventList.Count; i++)
            {
                if (!StoryEventsDom.IsIgnored(AllEventList[i].CreateableName))
                {
                    // Copying the event into a local gives each lambda its own story; capturing i
                    // instead would make every action use the loop's final index.
                    var story = AllEventList[i];
                    yield return new DebugAction(story.StoryName, DebugVisibility.Public, () => story.DoDebug(character));
                }
            }
        }
    }
}
