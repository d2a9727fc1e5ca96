/*
 * Tracks a league's acting archon and publishes a change event whenever it differs from the last
 * value recorded. It listens to the league's MasterFactionChangedEvent and to the
 * ActingLeaderChangedEvent of whichever faction is currently master, and it moves that second
 * subscription when the master faction changes. Each change goes to this event's own subscribers
 * and to CoreDom.EdgeChanges. The last archon is kept in a persisted field, so the comparison
 * still works after a save and load.
 */
using System;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using log4net;
using Telmetra.StarDynasties.Engine.Persistence;

namespace Telmetra.StarDynasties.Engine.Simulation.Core.Events
{
    [AttachOnCreate(typeof(Data.Entities.League), false)]
    [DetachOnDisable(false)]
    class ActingArchonChangedEvent : EntityEvent<ActingArchonChangedEventArgs>, IPersistable, IEntityEventSubscriber<MasterFactionChangedEventArgs>, IEntityEventSubscriber<ActingLeaderChangedEventArgs>
    {
        private static ILog Log = LogManager.GetLogger(typeof(ActingArchonChangedEvent));

        /// <summary>
        /// The `as` cast gives null when the attached entity is not a League.
        /// </summary>
        Data.Entities.League League
        {
            get
            {
                return Entity as Data.Entities.League;
            }
        }

        /// <summary>
        /// This holds the last archon that was published, and TriggerEvent compares against it so
        /// that only real changes are announced. Because it starts null, the first non-null archon
        /// seen produces an event.
        /// </summary>
        [PersistableField]
        Character CurrentActingArchon = null;

        private CoreDom CoreDom;

        public override void OnAttach()
        {
            CoreDom = Game.Domains.Get<CoreDom>();
        }

        public override void OnStart()
        {
            League.Get<MasterFactionChangedEvent>().Subscribe(this);

            // The faction-level subscription is made only when a master faction exists; if there
            // is none, it is added later by the MasterFactionChangedEvent handler.
            if (League.MasterFaction != null)
            {
                League.MasterFaction.Get<ActingLeaderChangedEvent>().Subscribe(this);
            }
        }

        public void HandleEvent(Entity entity, MasterFactionChangedEventArgs eventArgs)
        {
            Character newActingArchon = null;

            if (eventArgs.PrevMasterFaction != null)
            {
                // Dropping the old master's subscription stops its leader changes from reaching
                // this league.
                eventArgs.PrevMasterFaction.Get<ActingLeaderChangedEvent>().Unsubscribe(this);
            }

            if (eventArgs.NewMasterFaction != null)
            {
                eventArgs.NewMasterFaction.Get<ActingLeaderChangedEvent>().Subscribe(this);
                newActingArchon = eventArgs.NewMasterFaction.GetActingLeader();
            }

            // This also runs when the new master is null, which publishes a change to null if an
            // archon was recorded.
            TriggerEvent(newActingArchon);
        }

        public void HandleEvent(Entity entity, ActingLeaderChangedEventArgs eventArgs)
        {
            TriggerEvent(eventArgs.NewActingLeader);
        }

        private void TriggerEvent(Character newArchon)
        {
            if (CurrentActingArchon != newArchon)
            {
                if (Log.IsDebugEnabled)
                {
                    Log.Debug("The acting archon of " + League.ToString() + " is now " + (newArchon == null ? "NULL" : newArchon.ToString()) + " (previously " + (CurrentActingArchon == null ? "NULL" : CurrentActingArchon.ToString()) + ")");
                }

                // The args are built before the field is overwritten, so they carry the previous
                // archon.
                var eventArgs = new ActingArchonChangedEventArgs(League, CurrentActingArchon, newArchon);
                CurrentActingArchon = newArchon;
                Publish(eventArgs);
                CoreDom.EdgeChanges.ActingArchonChangedEvent.Publish(eventArgs);
            }
        }
    }

    class ActingArchonChangedEventArgs
    {
        public readonly Data.Entities.League League;
        public readonly Character PrevActingArchon;
        public readonly Character NewActingArchon;

        public ActingArchonChangedEventArgs(Data.Entities.League league, Character prevActingArchon, Character newActingArchon)
        {
            League = league;
            PrevActingArchon = prevActingArchon;
            NewActingArchon = newActingArchon;
        }
    }
}
