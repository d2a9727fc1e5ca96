/*
 * Holds the gathering story events split by story stage, with one list per stage, each also
 * registered with the story events domain. A gathering calls Trigger for each stage it reaches;
 * that runs the stage's events in list order, sending a primed event down the forced debug path.
 * Prime sets or clears that single primed event together with its house, and AppendEvents gathers
 * every stage's events for listing.
 */
using System;
using System.Collections.Generic;
using log4net;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Simulation.StoryEvents;

namespace Telmetra.StarDynasties.Engine.Simulation.Gatherings.StoryEvents
{
    class GatheringsStoryEvents
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(GatheringsStoryEvents));

        private readonly Game Game;
        public StoryEventInGathering PrimedEvent { get; private set; }
        public House PrimedHouse { get; private set; }

        private readonly List<StoryEventInGatheringList> StoryEventsListList = new List<StoryEventInGatheringList>();

        public GatheringsStoryEvents(Game game)
        {
            Game = game;

            // Trigger looks lists up by casting the stage to int. So this relies on the stage
            // values running 0, 1, 2… in the order Enum.GetValues gives them.
            foreach (GatheringsStoryStages stage in Enum.GetValues(typeof(GatheringsStoryStages)))
            {
                var list = new StoryEventInGatheringList(Game, stage);
                StoryEventsListList.Add(list);
                Game.Domains.Get<StoryEventsDom>().Add(list);
            }
        }

        /// <summary>
        /// Copies every stage's events into eventList in stage order and returns it.
        /// </summary>
        public IList<StoryEventInGathering> AppendEvents(IList<StoryEventInGathering> eventList = null)
        {
            if (eventList == null)
            {
                var numEvents = 0;
                for (int i = 0; i < StoryEventsListList.Count; i++)
                {
                    numEvents += StoryEventsListList[i].EventList.Count;
                }

                // When no list is passed, a pooled list sized to the exact total is created, and
                // the caller owns it and must dispose it.
                eventList = PooledList<StoryEventInGathering>.Get(numEvents);
            }

            for (int i = 0; i < StoryEventsListList.Count; i++)
            {
                eventList.AddFromList(StoryEventsListList[i].EventList);
            }

            return eventList;
        }

        /// <summary>
        /// Passing null for both clears priming, as the UNPRIME debug action does.
        /// </summary>
        public void Prime(StoryEventInGathering storyEvent, House house)
        {
            PrimedEvent = storyEvent;
            PrimedHouse = house;
        }

        public void Trigger(Gathering gathering, GatheringsStoryStages stage)
        {
            var eventList = StoryEventsListList[(int)stage].EventList;

            for (int i = 0; i < eventList.Count; i++)
            {
                var e = eventList[i];
                // A minor gathering skips events marked major-only; a major gathering runs every
                // event.
                if (gathering.IsMajor || !e.IsMajorOnly)
                {
                    // Only the event matters here; PrimedHouse is not compared, so a primed event
                    // is forced in whichever gathering reaches it.
                    if (e == PrimedEvent)
                    {
                        e.DoDebug(gathering);
                    }
                    else
                    {
                        e.Do(gathering);
                    }
                }

                // Checked after every event, even a skipped one, so once an event ruins the
                // gathering no later event in this stage runs.
                if (gathering.IsRuined)
                {
                    break;
                }
            }
        }
    }
}
