/*
 * Groups every creator-pack StoryEventOnCustomCharacterEvent by its custom event identifier into
 * weighted lists, so that a named trigger picks one event by weight for a character. Reload has to
 * run before Do can find any group; it refills the groups from the library. Do looks up the group
 * for an identifier and leaves the weighted choice to WeightedStoryEventsList.
 */
using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.Simulation.StoryEvents.Creator.CustomEvents;
using System.Collections.Generic;
using System.Linq;

namespace Telmetra.StarDynasties.Engine.Simulation.StoryEvents.Creator.CustomEvents
{
    internal class CustomEvents : IStoryEventsList
    {
        private readonly Game Game;
        /// <summary>
        /// MasterList holds each group once so Reload can clear them all; Map reaches the same
        /// groups by identifier. Groups are never removed, so an identifier that disappears from
        /// the packs keeps an empty group.
        /// </summary>
        private readonly List<WeightedStoryEventsList<StoryEventOnCustomCharacterEvent, Character>> MasterList = new List<WeightedStoryEventsList<StoryEventOnCustomCharacterEvent, Character>>();
        private readonly Dictionary<string, WeightedStoryEventsList<StoryEventOnCustomCharacterEvent, Character>> Map = new Dictionary<string, WeightedStoryEventsList<StoryEventOnCustomCharacterEvent, Character>>();
        private List<StoryEventOnCustomCharacterEvent> AllEventList = new List<StoryEventOnCustomCharacterEvent>();

        public CustomEvents(Game game) { Game = game; }

        public void Reload()
        {
            for(int i = 0; i < MasterList.Count; i++)
            {
                MasterList[i].Clear();
            }
            // Sorting by StoryName fixes the order in which events are added: events named B and A
            // under the same identifier are added as A, then B, on every reload.
            AllEventList = new List<StoryEventOnCustomCharacterEvent>(Main.CreatorPackLibrary.GetAll<StoryEventOnCustomCharacterEvent>().OrderBy(s => s.StoryName));

            for(int i = 0; i < AllEventList.Count; i++)
            {
                WeightedStoryEventsList<StoryEventOnCustomCharacterEvent, Character> custom;
                // The first event with a new identifier creates its group and registers it in both
                // collections; later events with that identifier join the existing group.
                if (!Map.TryGetValue(AllEventList[i].CustomEventIdentifier, out custom))
                {
                    custom = new WeightedStoryEventsList<StoryEventOnCustomCharacterEvent, Character>(Game);
                    Map[AllEventList[i].CustomEventIdentifier] = custom;
                    MasterList.Add(custom);
                }
                custom.Add(AllEventList[i]);
            }
        }

        public void Do(string customEventIdentifier, Character character)
        {
            // An identifier with no group does nothing.
            if(Map.TryGetValue(customEventIdentifier, out var custom))
            {
                custom.Do(character);
            }
        }

        public IEnumerable<DebugAction> GetDebugActions(Character character)
        {
            // Every custom event is listed for the character whatever its identifier, and runs
            // through DoDebug instead of the weighted pick.
            foreach(var story in AllEventList)
            {
                yield return new DebugAction(story.StoryName, DebugVisibility.Public, () => {
                    story.DoDebug(character);
                });
            }
        }
    }
}
