/*
 * Story event lists that take more than one parameter; both can be primed on their first
 * parameter. When an event is primed and the first argument of the call equals the primer, only
 * that event runs, through DoDebug, and the priming is cleared. Otherwise the weighted list picks
 * at most one event by weight, while the plain list calls every event in turn.
 */
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Creator.Story.Events;
using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.Simulation.StoryEvents.Creator.CustomEvents;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Telmetra.StarDynasties.Engine.Simulation.StoryEvents
{
    internal class WeightedStoryEventsList<TEvent, TEventParam0, TEventParam1> : PrimableStoryEventsList<TEvent, TEventParam0>
        where TEvent : Storylet, IWeightedStoryEvent<TEventParam0, TEventParam1>
    {
        public WeightedStoryEventsList(Game game) : base(game) { }

        public void Do(TEventParam0 param0, TEventParam1 param1)
        {
            // The primer is compared with param0 using default equality; an event primed for a
            // different first parameter stays primed and the normal path runs instead.
            if (PrimedEvent != null && EqualityComparer<TEventParam0>.Default.Equals(Primer, param0))
            {
                PrimedEvent.DoDebug(param0, param1);
                UnPrime();
            }
            else
            {
                IList<TEvent> events = EventList;
                using (var weights = Memory.Collections.PooledList<float>.Get(events.Count))
                {
                    for (int i = 0; i < events.Count; i++)
                    {
                        // Weights below zero are clamped to 0, so a negative weight counts as zero
                        // in the draw.
                        weights.Add(Math.Max(0, events[i].GetSelectionWeight(param0, param1)));
                    }

                    var chosen = Game.Probability.WeightedOutcome(weights);

                    // The draw can land on an entry of weight 0, for example when every event
                    // returns 0 or less; in that case no event runs this call.
                    if (weights[chosen] > 0)
                    {
                        events[chosen].Do(param0, param1);
                    }
                }
            }
        }
    }

    internal class StoryEventsList<TEvent, TEventParam0, TEventParam1, TEventParam2> : PrimableStoryEventsList<TEvent, TEventParam0>
        where TEvent : Storylet, IParamedStoryEvent< TEventParam0, TEventParam1, TEventParam2>
    {
        public StoryEventsList(Game game) : base(game) { }

        public void Do(TEventParam0 param0, TEventParam1 param1, TEventParam2 param2)
        {
            if(PrimedEvent != null && EqualityComparer<TEventParam0>.Default.Equals(Primer, param0))
            {
                PrimedEvent.DoDebug(param0, param1, param2);
                UnPrime();
            }
            else
            {
                IList<TEvent> events = EventList;
                // Every event in EventList is called in list order with all three parameters.
                for (int i = 0; i < events.Count; i++)
                {
                    events[i].Do(param0, param1, param2);
                }
            }
        }

        public IEnumerable<DebugAction> GetDebugActions(TEventParam0 param0, TEventParam1 param1, TEventParam2 param2)
        {
            foreach (var story in EventList)
            {
                // Each debug action captures the parameters passed in when the list was built and
                // runs its story through DoDebug.
                yield return new DebugAction(story.StoryName, DebugVisibility.Public, (() =>
                {
                    story.DoDebug(param0, param1, param2);
                }));
            }
        }
    }
}
