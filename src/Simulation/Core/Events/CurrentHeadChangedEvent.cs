/*
 * Merges a house's legal-head and acting-head changes into one current-head change, published on
 * the house. An acting head, when present, outranks the legal head. The component attaches when a
 * House is enabled. OnStart subscribes it to that house's own LegalHeadChangedEvent and
 * ActingHeadChangedEvent.
 */
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using System;

namespace Telmetra.StarDynasties.Engine.Simulation.Core.Events
{
    [AttachOnEnable(typeof(House), false)]
    class CurrentHeadChangedEvent : EntityEvent<Events.CurrentHeadChangedEventArgs>,
        IEntityEventSubscriber<LegalHeadChangedEventArgs>, IEntityEventSubscriber<ActingHeadChangedEventArgs>
    {
        /// <summary>
        /// Null when the entity is not a House. OnStart and both handlers use it without a null
        /// check.
        /// </summary>
        private House House { get { return Entity as House; } }

        public override void OnStart()
        {
            base.OnStart();

            House.Get<LegalHeadChangedEvent>().Subscribe(this);
            House.Get<ActingHeadChangedEvent>().Subscribe(this);
        }

        void IEntityEventSubscriber<LegalHeadChangedEventArgs>.HandleEvent(Entity entity, LegalHeadChangedEventArgs eventArgs)
        {
            // If there's an acting head then our prev/new head hasn't changed because of the change in legal head
            if (HouseExtensions.GetActingHead(House) == null)
            {
                // The legal head's previous and new values are passed through unchanged as the
                // current heads.
                using (CurrentHeadChangedEventArgs newEventArgs = CurrentHeadChangedEventArgs.Get(House, eventArgs.PrevLegalHead, eventArgs.NewLegalHead))
                {
                    Publish(newEventArgs);
                }
            }
        }

        void IEntityEventSubscriber<ActingHeadChangedEventArgs>.HandleEvent(Entity entity, ActingHeadChangedEventArgs eventArgs)
        {
            // A null acting head means the legal head is in charge, and House.LegalHead is read
            // when the event is handled. Example: the acting head X is cleared, so the event
            // publishes prev X and new as the house's legal head.
            Character prevHead = eventArgs.PrevActingHead == null ? House.LegalHead : eventArgs.PrevActingHead;
            Character newHead = eventArgs.NewActingHead == null ? House.LegalHead : eventArgs.NewActingHead;

            using (CurrentHeadChangedEventArgs newEventArgs = CurrentHeadChangedEventArgs.Get(House, prevHead, newHead))
            {
                Publish(newEventArgs);
            }
        }
    }
}
