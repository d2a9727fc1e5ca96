/*
 * Tracks a star system's acting ruler and publishes a change when it moves. It subscribes to the
 * system's RulingHouseChangedEvent and to the current ruling house's ActingHeadChangedEvent, and
 * it moves the latter when the house changes. A candidate is published only when it differs from
 * the persisted last value and matches StarSystem.GetActingRuler. Each change goes to local
 * subscribers and to CoreDom.EdgeChanges.
 */
using System;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using log4net;
using Telmetra.StarDynasties.Engine.Persistence;

namespace Telmetra.StarDynasties.Engine.Simulation.Core.Events
{
    [AttachOnCreate(typeof(StarSystem), true)]
    class ActingRulerChangedEvent : EntityEvent<ActingRulerChangedEventArgs>, IPersistable, IEntityEventSubscriber<RulingHouseChangedEventArgs>, IEntityEventSubscriber<ActingHeadChangedEventArgs>
    {
        private static ILog Log = LogManager.GetLogger(typeof(ActingRulerChangedEvent));
        private CoreDom CoreDom;
        StarSystem StarSystem
        {
            get
            {
                return Entity as StarSystem;
            }
        }

        /// <summary>
        /// This is the last ruler published, persisted so that TriggerEvent's comparison holds
        /// across save and load.
        /// </summary>
        [PersistableField]
        Character CurrentActingRuler = null;

        public override void OnAttach()
        {
            CoreDom = Game.Domains.Get<CoreDom>();
        }

        public override void OnStart()
        {
            StarSystem.Get<RulingHouseChangedEvent>().Subscribe(this);

            // The acting-head link is made only when a ruling house exists; otherwise it waits for
            // RulingHouseChangedEvent.
            if (StarSystem.RulingHouse != null)
            {
                StarSystem.RulingHouse.Get<ActingHeadChangedEvent>().Subscribe(this);
            }
        }

        public void HandleEvent(Entity entity, RulingHouseChangedEventArgs eventArgs)
        {
            Character newActingRuler = null;

            if (eventArgs.PrevRulingHouse != null)
            {
                // Releasing the previous house stops its head changes from affecting this system.
                eventArgs.PrevRulingHouse.Get<ActingHeadChangedEvent>().Unsubscribe(this);
            }

            if (eventArgs.NewRulingHouse != null)
            {
                eventArgs.NewRulingHouse.Get<ActingHeadChangedEvent>().Subscribe(this);
                // Uses the star system's acting ruler as the candidate, which TriggerEvent
                // compares with GetActingRuler.
                newActingRuler = StarSystem.GetActingRuler();
            }

            // When the new house is null, the candidate is null, which publishes a change to no
            // ruler only if one was recorded and GetActingRuler also returns null.
            TriggerEvent(newActingRuler);
        }

        public void HandleEvent(Entity entity, ActingHeadChangedEventArgs eventArgs)
        {
            // The head's new value reaches subscribers only if GetActingRuler agrees with it
            // inside TriggerEvent.
            TriggerEvent(eventArgs.NewActingHead);
        }

        private void TriggerEvent(Character newActingRuler)
        {
            if ((CurrentActingRuler != newActingRuler) && (StarSystem.GetActingRuler() == newActingRuler))
            {
                if (Log.IsDebugEnabled)
                {
                    Log.Debug("The acting ruler of " + StarSystem?.ToString() + " is now " + (newActingRuler == null ? "NULL" : newActingRuler.ToString()) + " (previously " + (CurrentActingRuler == null ? "NULL" : CurrentActingRuler.ToString()) + ")");
                }

                // The args capture the old ruler before the field is replaced.
                var eventArgs = new ActingRulerChangedEventArgs(StarSystem, CurrentActingRuler, newActingRuler);
                CurrentActingRuler = newActingRuler;
                Publish(eventArgs);
                CoreDom.EdgeChanges.ActingRulerChangedEvent.Publish(eventArgs);
            }
        }
    }

    class ActingRulerChangedEventArgs
    {
        public readonly StarSystem StarSystem;
        public readonly Character PrevActingRuler;
        public readonly Character NewActingRuler;

        public ActingRulerChangedEventArgs(StarSystem starSystem, Character prevActingRuler, Character newActingRuler)
        {
            StarSystem = starSystem;
            PrevActingRuler = prevActingRuler;
            NewActingRuler = newActingRuler;
        }
    }
}
