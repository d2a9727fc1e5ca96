/*
 * Keeps a character's contacts and relationships in step with events about that character.
 * OnAttach looks up the contact and contact-updater domains, and OnStart subscribes this component
 * to seven event sources on the character, so the handlers depend on both domains being set first.
 * Most handlers simply mark the affected character's contacts as stale through the updater.
 * Visibility and kinship changes instead recalculate one specific relationship directly. Kinship
 * changes also invalidate contacts, but only within the character's house. A debug entry can dump
 * the character's sorted contacts on demand.
 */
using System;
using System.Collections.Generic;

using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Relationships.Contact;
using Telmetra.StarDynasties.Engine.Simulation.Core.Events;
using Telmetra.StarDynasties.Engine.Simulation.Roles;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.Relationships
{
    [AttachOnEnable(typeof(Character), false)]
    [DetachOnDisable(true)]
    internal class CharacterRelationshipsComp :
        CharacterComponent,
        IDebugGetDataFactory,
        IEntityEventSubscriber<CharacterVisibilityEventArgs>,
        IEntityEventSubscriber<CharacterHouseChangedEventArgs>,
        IEntityEventSubscriber<HostingHouseChangedEventArgs>,
        IEntityEventSubscriber<CharacterLocationChangedEventArgs>,
        IEntityEventSubscriber<KinDistanceChangedEventArgs>,
        IEntityEventSubscriber<CharacterRoleChangedEventArgs>,
        IEntityEventSubscriber<CouncilMemberChangedEventArgs>
    {
        #region Fields
        /// <summary>
        /// Both domains are looked up once in OnAttach and shared by every handler and the debug
        /// entry.
        /// </summary>
        private ContactDom ContactDom;
        private ContactUpdater ContactUpdaterDom;
        #endregion

        #region Initialization
        public override void OnAttach()
        {
            ContactDom = Game.Domains.Get<ContactDom>();
            ContactUpdaterDom = Game.Domains.Get<ContactUpdater>();
        }

        public override void OnStart()
        {
            // Each Subscribe routes that source's events to the matching HandleEvent overload
            // below.
            Character.Get<CharacterVisibilityEvent>().Subscribe(this);
            Character.Get<CharacterHouseChangedEvent>().Subscribe(this);
            Character.Get<HostingHouseChangedEvent>().Subscribe(this);
            Character.Get<CharacterLocationChangedEvent>().Subscribe(this);
            // Kinship events are subscribed on the kinship component itself, and arrive as
            // KinDistanceChangedEventArgs.
            Character.Get<CharacterKinship>().Subscribe(this);
            Character.Get<CharacterRoleChangedEvent>().Subscribe(this);
            Character.Get<CouncilMemberChangedEvent>().Subscribe(this);
        }
        #endregion

        #region IDebugGetDataFactory
        IEnumerable<DebugGetData> IDebugGetDataFactory.GetDebugGetDatas()
        {
            // The lambda defers building the contact dump until the debug text is actually read.
            yield return new DebugGetData(
                "Core: Show contacts",
                DebugVisibility.Internal,
                () => LazyText.Get(ContactDom.DumpSortedContacts(Character)));
        }
        #endregion

        #region Event Handlers
        public void HandleEvent(Entity entity, CharacterVisibilityEventArgs eventArgs)
        {
            // The lookup runs from the target toward the event's character, so it is the target's
            // view that gets recalculated.
            var relationship = eventArgs.TargetCharacter
                                   .GetRelationship(eventArgs.Character);

            // If the target has no relationship with the character, there is nothing to refresh.
            if (relationship == null)
                return;

            relationship.RecalculateContact();
        }

        public void HandleEvent(Entity entity, CharacterHouseChangedEventArgs eventArgs)
        {
            ContactUpdaterDom.InvalidateContacts(eventArgs.Character);
        }

        void IEntityEventSubscriber<HostingHouseChangedEventArgs>.HandleEvent(Entity entity, HostingHouseChangedEventArgs eventArgs)
        {
            ContactUpdaterDom.InvalidateContacts(eventArgs.Character);
        }

        public void HandleEvent(Entity entity, CharacterLocationChangedEventArgs eventArgs)
        {
            ContactUpdaterDom.InvalidateContacts(eventArgs.Character);
        }

        public void HandleEvent(Entity entity, KinDistanceChangedEventArgs eventArgs)
        {
            // Unlike the visibility handler, this one looks up the relationship from the event's
            // character toward the target, and refreshes approval as well as contact.
            eventArgs.Character
                     .GetRelationship(eventArgs.TargetCharacter)
                     .RecalculateContactAndApproval();

            // Only update connections within the same house,
            // Connections etc. outside of the characters house will be
            // updated if the house changes
            if (eventArgs.TargetCharacter.IsLegal() &&
                eventArgs.TargetCharacter.House == eventArgs.Character.House)
            {
                ContactUpdaterDom.InvalidateContacts(eventArgs.Character);
            }
        }

        public void HandleEvent(Entity entity, CharacterRoleChangedEventArgs eventArgs)
        {
            ContactUpdaterDom.InvalidateContacts(eventArgs.Character);
        }

        public void HandleEvent(Entity entity, CouncilMemberChangedEventArgs eventArgs)
        {
            // This handler invalidates the component's own character, not a character taken from
            // the event arguments.
            ContactUpdaterDom.InvalidateContacts(Character);
        }
        #endregion
    }
}
