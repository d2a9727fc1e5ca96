/*
 * Holds the sorted, read-only storylet lists that the simulation fires and that debug actions
 * offer. The base list loads every storylet of one type from the creator pack library and binds
 * each to the game. The primable layer lets a debug action force one storylet for one subject. The
 * subclasses fire storylets for a parameter, either all of them in order or one picked by weight.
 * A primed storylet runs once, only for its subject, and then clears, while any other subject goes
 * through the normal path.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.Creator.Story;
using Telmetra.StarDynasties.Engine.Creator.Story.Events;
using Telmetra.StarDynasties.Engine.Diagnostics;

namespace Telmetra.StarDynasties.Engine.Simulation.StoryEvents
{
    class StoryEventsList<TStorylet> : IStoryEventsList where TStorylet : StoryletBase
    {
        protected readonly Game Game;

        private List<TStorylet> _EventList = new List<TStorylet>();
        
        public IList<TStorylet> EventList { get; private set; }

        public StoryEventsList(Game game)
        {
            Game = game;
            EventList = _EventList.AsReadOnly();
        }

        public void Reload()
        {
            // Builds a new list rather than refilling the old one, sorted by StoryName (OrderBy is
            // stable, so equal names keep library order), then binds each storylet to itself and
            // the game. Storylets added through Add are dropped here.
            _EventList = new List<TStorylet>(Main.CreatorPackLibrary.GetAll<TStorylet>().OrderBy(s => s.StoryName));
            for (int i = 0; i < _EventList.Count; i++)
            {
                _EventList[i].SetRefs(_EventList[i], Game);
            }
            // A new wrapper is needed because the old one still wraps the replaced list; code
            // holding the old EventList keeps seeing the old storylets.
            EventList = _EventList.AsReadOnly();
        }

        public void Clear()
        {
            // Empties the current list in place, so the change shows through any EventList wrapper
            // handed out before.
            _EventList.Clear();
        }

        public void Add(TStorylet storylet)
        {
            // Appended without sorting, so it stays at the end, out of StoryName order, until the
            // next Reload.
            _EventList.Add(storylet);
            storylet.SetRefs(storylet, Game);
        }
    }

    abstract class PrimableStoryEventsList<TStorylet, TPrimer> : StoryEventsList<TStorylet> where TStorylet : Storylet
    {
        /// <summary>
        /// The storylet forced for Primer; both stay set until UnPrime, which the subclasses call
        /// after the forced run.
        /// </summary>
        protected TStorylet PrimedEvent { get; private set; }

        protected TPrimer Primer { get; private set; }

        public PrimableStoryEventsList(Game game) : base(game)
        {
        }

        public void Prime(TStorylet primedEvent, TPrimer primer)
        {
            // Priming needs both a storylet and a non-default primer (for a reference type,
            // non-null); otherwise any earlier priming is left as it was.
            if (primedEvent != null)
            {
                if (!EqualityComparer<TPrimer>.Default.Equals(primer, default(TPrimer)))
                {
                    PrimedEvent = primedEvent;
                    Primer = primer;
                }
            }
        }

        protected void UnPrime()
        {
            PrimedEvent = default(TStorylet);
            Primer = default(TPrimer);
        }

        public IEnumerable<DebugAction> GetPrimingActions(TPrimer primer)
        {
            for (int i = 0; i < EventList.Count; i++)
            {
                var story = EventList[i];
                // The label reads (UNPRIME) when this storylet is already primed for this primer,
                // otherwise (PRIME); labels are computed as the sequence is enumerated. story is
                // declared inside the loop, so each lambda captures its own storylet.
                yield return new DebugAction(story.StoryName + (EqualityComparer<TPrimer>.Default.Equals(primer, Primer) && PrimedEvent == EventList[i] ? " (UNPRIME)" : " (PRIME)"),
                                          DebugVisibility.Public,
                                          () => Prime(story, primer));
            }
        }
    }

    class StoryEventsList<TEvent, TEventParam> : PrimableStoryEventsList<TEvent, TEventParam> where TEvent : Storylet, IParamedStoryEvent<TEventParam>
    {
        /// <summary>
        /// True by default, so the single-argument constructor fires storylets even for disabled
        /// entities.
        /// </summary>
        private readonly bool AllowForDisabledEntity = true;

        public StoryEventsList(Game game) : base(game)
        {
        }

        /// <param name="allowForDisabledEntity">If false, Do does nothing for an entity that is no longer enabled</param>
        public StoryEventsList(Game game, bool allowForDisabledEntity) : base(game)
        {
            AllowForDisabledEntity = allowForDisabledEntity;
        }

        public void Do(TEventParam param)
        {
            // Only applies when the parameter is an Entity; parameters of other types always pass.
            if (!AllowForDisabledEntity && param is DomainComponentModel.Entity entity && !entity.IsEnabled)
            {
                return;
            }

            // The primed storylet runs through DoDebug in place of the whole list, and only for
            // the primed subject; UnPrime then makes the next call take the normal path.
            if (PrimedEvent != null && EqualityComparer<TEventParam>.Default.Equals(Primer, param))
            {
                PrimedEvent.DoDebug(param);
                UnPrime();
            }
            else
            {
                // Taking the wrapper once means a Reload during the loop does not swap the list
                // under it.
                var events = EventList;
                for (int i = 0; i < events.Count; i++)
                {
                    // Every storylet is offered the parameter, in StoryName order.
                    events[i].Do(param);
                }
            }
        }

        public IEnumerable<DebugAction> GetDebugActions(TEventParam param)
        {
            for (int i = 0; i < EventList.Count; i++)
            {
                // These actions call DoDebug directly, bypassing priming and the disabled-entity
                // check.
                var story = EventList[i];
                yield return new DebugAction(story.StoryName,
                                          DebugVisibility.Public,
                                          () => story.DoDebug(param));
            }
        }
    }

    class WeightedStoryEventsList<TEvent, TEventParam> : PrimableStoryEventsList<TEvent, TEventParam> where TEvent : Storylet, IWeightedStoryEvent<TEventParam>
    {
        public WeightedStoryEventsList(Game game) : base(game)
        {
        }

        public void Do(TEventParam param)
        {
            DoAndConfirm(param);
        }

        /// <summary>
        /// Returns false when no event ran, that is when every weight is zero.
        /// </summary>
        public bool DoAndConfirm(TEventParam param)
        {
            if (PrimedEvent != null && EqualityComparer<TEventParam>.Default.Equals(Primer, param))
            {
                PrimedEvent.DoDebug(param);
                UnPrime();
                return true;
            }
            else
            {
                var events = EventList;
                using (var weights = Memory.Collections.PooledList<float>.Get(events.Count))
                {
                    for (int i = 0; i < events.Count; i++)
                    {
                        // Negative weights are clamped to zero, so a weight of -3 counts as 0 and
                        // can never be run.
                        weights.Add(System.Math.Max(0f, events[i].GetSelectionWeight(param)));
                    }

                    int index = Game.Probability.WeightedOutcome(weights);

                    // Whatever index WeightedOutcome returns, a storylet with zero weight is never
                    // run; with weights [0, 0] nothing runs and false is returned.
                    if (weights[index] > 0)
                    {
                        events[index].Do(param);
                        return true;
                    }
                }
            }
            return false;
        }

        public IEnumerable<DebugAction> GetDebugActions(TEventParam param)
        {
            for (int i = 0; i < EventList.Count; i++)
            {
                var story = EventList[i];
                yield return new DebugAction(story.StoryName,
                                          DebugVisibility.Public,
                                          () => story.DoDebug(param));
            }
        }
    }

    class StoryEventsList<TEvent, TEventParam0, TEventParam1> : PrimableStoryEventsList<TEvent, TEventParam0> where TEvent : Storylet, IParamedStoryEvent<TEventParam0, TEventParam1>
    {
        public StoryEventsList(Game game) : base(game)
        {
        }

        public void Do(TEventParam0 param0, TEventParam1 param1)
        {
            // Priming is keyed on the first parameter only; param1 is passed to the primed
            // storylet as given.
            if (PrimedEvent != null && EqualityComparer<TEventParam0>.Default.Equals(Primer, param0))
            {
                PrimedEvent.DoDebug(param0, param1);
                UnPrime();
            }
            else
            {
                var events = EventList;
                for (int i = 0; i < events.Count; i++)
                {
                    events[i].Do(param0, param1);
                }
            }
        }

        public IEnumerable<DebugAction> GetDebugActions(TEventParam0 param0, TEventParam1 param1)
        {
            for (int i = 0; i < EventList.Count; i++)
            {
                var story = EventList[i];
                yield return new DebugAction(story.StoryName,
                                          DebugVisibility.Public,
                                          () => story.DoDebug(param0, param1));
            }
        }
    }
}
