/*
 * Records the tick of a house's last call to arms and persists it. On start it subscribes to the
 * house's home-system changes and to faction changes of the current home system. Each home-system
 * change moves the faction subscription from the old system to the new one, so only the current
 * home system can reset the tick. TrackMostRecentCallToArms stamps the current tick, and the two
 * TimeSince methods measure from it, raw or divided by 4.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Simulation.Combat.Creator.Events;
using Telmetra.StarDynasties.Engine.Simulation.Combat.Logic.CombatResolution;
using Telmetra.StarDynasties.Engine.Simulation.Core.Events;
using Telmetra.StarDynasties.Engine.Simulation.StoryEvents;

namespace Telmetra.StarDynasties.Engine.Simulation.Combat.Components
{
    [AttachOnEnable(typeof(House), false)]
    [DetachOnDisable(true)]
    internal class HouseCombat : HouseComponent, IPersistable, IStoryEventFactory,
        IEntityEventSubscriber<HouseHomeSystemChangedEventArgs>, IEntityEventSubscriber<SystemFactionChangedEventArgs>
    {
        /// <summary>
        /// -10 is the reset value, written both by the constructor and by the faction-change
        /// handler.
        /// </summary>
        [PersistableProperty]
        public int LastCallToArmsTick { get; private set; }

        public HouseCombat()
        {
            LastCallToArmsTick = -10;       // ensure it won't count as a recent call to arms at game start
        }

        /// <summary>
        /// A house with no home system gets no faction subscription here; the home-system handler
        /// adds one once a system is set.
        /// </summary>
        public override void OnStart()
        {
            House.Get<HouseHomeSystemChangedEvent>().Subscribe(this);

            if (House.HomeSystem != null)
            {
                House.HomeSystem.Get<SystemFactionChangedEvent>().Subscribe(this);
            }
        }

        #region IEntityEventSubscriber implementation

        /// <summary>
        /// Either side may be null, for example when a house gains its first home system or loses
        /// it.
        /// </summary>
        public void HandleEvent(Entity entity, HouseHomeSystemChangedEventArgs eventArgs)
        {
            if (eventArgs.PrevHomeSystem != null)
            {
                eventArgs.PrevHomeSystem.Get<SystemFactionChangedEvent>().Unsubscribe(this);
            }
            if (eventArgs.NewHomeSystem != null)
            {
                eventArgs.NewHomeSystem.Get<SystemFactionChangedEvent>().Subscribe(this);
            }
        }

        public void HandleEvent(Entity entity, SystemFactionChangedEventArgs eventArgs)
        {
            // if my home system changes faction then a massive war has broken out - treat this as a call for peace on all my neighbour houses
            LastCallToArmsTick = -10;
        }

        #endregion

        public void TrackMostRecentCallToArms()
        {
            LastCallToArmsTick = Game.Galaxy.CurrentTime.Tick;
        }

        /// <summary>
        /// After a reset, this gives 10 at tick 0.
        /// </summary>
        public int TimeSinceLastCallToArmsInTicks()
        {
            return Game.Galaxy.CurrentTime.Tick - LastCallToArmsTick;
        }

        /// <summary>
        /// Same difference divided by 4: 6 ticks since the last call give 1.5, and after a reset at
        /// tick 0 the result is 2.5.
        /// </summary>
        public float TimeSinceLastCallToArmsNormalized()
        {
            return ((float)(Game.Galaxy.CurrentTime.Tick - LastCallToArmsTick)) / 4f;
        }

        #region IStoryEventFactory implementation

        IEnumerable<DebugAction> IStoryEventFactory.GetDebugActions()
        {
            var operationList = new List<DebugAction>();
            var combatDom = Game.Domains.Get<CombatDom>();
            return operationList;
        }

        /// <summary>
        /// Yields one action per story in the phase. If the story is the one primed for this house,
        /// the action is Unprime, which primes nothing; otherwise it is Prime, which primes that
        /// story for this house.
        /// </summary>
        private IEnumerable<DebugAction> GetDebugActions<T>(CombatPhaseBase<T> phase) where T : StoryEventInCombatBase
        {
            foreach (var story in phase.EventList)
            {
                if (story == phase.PrimedEvent && Entity == phase.PrimedHouse)
                {
                    yield return new DebugAction("Unprime - " + story.StoryName, DebugVisibility.Public, () => phase.Prime(null, null));
                }
                else
                {
                    yield return new DebugAction("Prime - " + story.StoryName, DebugVisibility.Public, () => phase.Prime(story, House));
                }
            }
        }

        #endregion
    }
}
