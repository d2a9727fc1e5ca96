/*
 * Tracks a faction's acting leader through a chain of subscriptions: the faction's capital, that
 * capital system's ruling house, and that house's acting head. Each handler moves its
 * subscriptions off the previous capital or house and onto the new one, then passes a candidate
 * leader to TriggerEvent. TriggerEvent publishes only when the candidate differs from the recorded
 * leader and also equals Faction.GetActingLeader. It sends the args to local subscribers and to
 * CoreDom.EdgeChanges. IntegrityCheck reports any missing links in the chain on an enabled
 * faction.
 */
using System;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using log4net;
using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.Persistence;

namespace Telmetra.StarDynasties.Engine.Simulation.Core.Events
{
    [AttachOnCreate(typeof(Faction), false)]
    [DetachOnDisable(false)]
    class ActingLeaderChangedEvent : EntityEvent<ActingLeaderChangedEventArgs>, IPersistable, IIntegrityChecker, IEntityEventSubscriber<FactionCapitalChangedEventArgs>, IEntityEventSubscriber<RulingHouseChangedEventArgs>, IEntityEventSubscriber<ActingHeadChangedEventArgs>
    {
        private static ILog Log = LogManager.GetLogger(typeof(ActingLeaderChangedEvent));

        Faction Faction
        {
            get
            {
                return Entity as Faction;
            }
        }

        /// <summary>
        /// This is the last leader published, persisted so that TriggerEvent's comparison holds
        /// across save and load.
        /// </summary>
        [PersistableField]
        Character CurrentActingLeader = null;

        private CoreDom CoreDom;

        public override void OnAttach()
        {
            CoreDom = Game.Domains.Get<CoreDom>();
        }

        public override void OnStart()
        {
            Faction.Get<FactionCapitalChangedEvent>().Subscribe(this);

            // Subscriptions are made as far down the chain as it exists at start. A null capital
            // or a null ruling house leaves the lower links to be added later by the handlers.
            if (Faction.CapitalSystem != null)
            {
                Faction.CapitalSystem.Get<RulingHouseChangedEvent>().Subscribe(this);

                if (Faction.CapitalSystem.RulingHouse != null)
                {
                    Faction.CapitalSystem.RulingHouse.Get<ActingHeadChangedEvent>().Subscribe(this);
                }
            }
        }

        public void HandleEvent(Entity entity, FactionCapitalChangedEventArgs eventArgs)
        {
            Character newActingLeader = null;

            // The old capital's ruling-house event and its house's acting-head event are both
            // released, so that only the current chain feeds this faction.
            if (eventArgs.PrevCapitalSystem != null)
            {
                eventArgs.PrevCapitalSystem.Get<RulingHouseChangedEvent>().Unsubscribe(this);

                if (eventArgs.PrevCapitalSystem.RulingHouse != null)
                {
                    eventArgs.PrevCapitalSystem.RulingHouse.Get<ActingHeadChangedEvent>().Unsubscribe(this);
                }
            }

            if (eventArgs.NewCapitalSystem != null)
            {
                eventArgs.NewCapitalSystem.Get<RulingHouseChangedEvent>().Subscribe(this);

                if (eventArgs.NewCapitalSystem.RulingHouse != null)
                {
                    eventArgs.NewCapitalSystem.RulingHouse.Get<ActingHeadChangedEvent>().Subscribe(this);
                    // If there is no new capital or no ruling house, the candidate stays null,
                    // which can publish a change to no leader.
                    newActingLeader = eventArgs.NewCapitalSystem.RulingHouse.GetActingHead();
                }
            }

            TriggerEvent(newActingLeader);
        }

        public void HandleEvent(Entity entity, RulingHouseChangedEventArgs eventArgs)
        {
            Character newActingLeader = null;

            // This fires when the current capital's ruling house changes, and it swaps the
            // acting-head subscription from the old house to the new one.
            if (eventArgs.PrevRulingHouse != null)
            {
                eventArgs.PrevRulingHouse.Get<ActingHeadChangedEvent>().Unsubscribe(this);
            }

            if (eventArgs.NewRulingHouse != null)
            {
                eventArgs.NewRulingHouse.Get<ActingHeadChangedEvent>().Subscribe(this);
                newActingLeader = eventArgs.NewRulingHouse.GetActingHead();
            }

            TriggerEvent(newActingLeader);
        }

        public void HandleEvent(Entity entity, ActingHeadChangedEventArgs eventArgs)
        {
            TriggerEvent(eventArgs.NewActingHead);
        }

        public void IntegrityCheck(IntegrityReport report)
        {
            // Only enabled entities are checked. The acting-head check also skips a ruling house
            // that is not enabled.
            if (Entity != null && Entity.IsEnabled)
            {
                if (Faction.CapitalSystem != null && !Faction.CapitalSystem.Get<RulingHouseChangedEvent>().IsSubscribed(this))
                {
                    report.AddFailure("ActingLeaderChangedEvent on " + Faction.ToString() + " not subscribed to RulingHouseChangedEvent on " + Faction.CapitalSystem.ToString());
                }

                if (Faction.CapitalSystem != null && Faction.CapitalSystem.RulingHouse != null && Faction.CapitalSystem.RulingHouse.IsEnabled && !Faction.CapitalSystem.RulingHouse.Get<ActingHeadChangedEvent>().IsSubscribed(this))
                {
                    report.AddFailure("ActingLeaderChangedEvent on " + Faction.ToString() + " not subscribed to ActingHeadChangedEvent on " + Faction.CapitalSystem.RulingHouse.ToString());
                }
            }
        }

        private void TriggerEvent(Character newActingLeader)
        {
            // The second condition drops any candidate the faction's own query disagrees with.
            // Example: with A recorded and candidate B, if GetActingLeader returns B, the event is
            // published and the field becomes B; if it returns C, nothing happens and A stays
            // recorded.
            if ((CurrentActingLeader != newActingLeader) && (Faction.GetActingLeader() == newActingLeader))
            {
                if (Log.IsDebugEnabled)
                {
                    Log.Debug("The acting leader of " + Faction?.ToString() + " is now " + (newActingLeader == null ? "NULL" : newActingLeader.ToString()) + " (previously " + (CurrentActingLeader == null ? "NULL" : CurrentActingLeader.ToString()) + ")");
                }

                // The args are built before the field is overwritten, so they carry the prior
                // leader.
                var eventArgs = new ActingLeaderChangedEventArgs(Faction, CurrentActingLeader, newActingLeader);
                CurrentActingLeader = newActingLeader;
                Publish(eventArgs);
                CoreDom.EdgeChanges.ActingLeaderChangedEvent.Publish(eventArgs);
            }
        }
    }

    class ActingLeaderChangedEventArgs
    {
        public readonly Faction Faction;
        public readonly Character PrevActingLeader;
        public readonly Character NewActingLeader;

        public ActingLeaderChangedEventArgs(Faction faction, Character prevActingLeader, Character newActingLeader)
        {
            Faction = faction;
            PrevActingLeader = prevActingLeader;
            NewActingLeader = newActingLeader;
        }
    }
}
