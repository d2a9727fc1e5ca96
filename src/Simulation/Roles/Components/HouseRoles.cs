/*
 * Keeps a house's council seats and its members' upward approvals in step with changes to the
 * house. Once started, it subscribes to the house's merge, member-move, legal-head, acting-head
 * and council-change events, and to the death event of each living member, adding and dropping
 * those death subscriptions as members arrive and leave. A council seat is vacated when its holder
 * dies, leaves the house, or becomes legal head, or when this house is absorbed in a merge.
 * Approvals are recomputed for all living members on head changes and arrivals, and for the
 * holders of the changed role on council changes.
 */
using System;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Roles;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Core.Events;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Events;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Simulation.Roles.Components
{
    [AttachOnEnable(typeof(House))]
    [DetachOnDisable]
    class HouseRoles :
        HouseComponent,
        IEntityEventSubscriber<CharacterDiedEventArgs>,
        IEntityEventSubscriber<CharacterHouseChangedPreEventArgs>,
        IEntityEventSubscriber<LegalHeadChangedEventArgs>,
        IEntityEventSubscriber<ActingHeadChangedEventArgs>,
        IEntityEventSubscriber<HouseMergePreEventArgs>,
        IEntityEventSubscriber<CouncilMemberChangedEventArgs>
    {
        /// <summary>
        /// Cached in OnAttach so that the handlers, which can only fire after OnStart subscribes
        /// them, can use it.
        /// </summary>
        private RolesDom RolesDom;
        /// <summary>
        /// Set when this house is the one being absorbed in a merge and never cleared here; while
        /// it is set, departing members are not removed from the council again, since the merge
        /// handler already vacated every seat.
        /// </summary>
        private bool IsOtherHouseInMergeOperation;

        public override void OnAttach()
        {
            RolesDom = Game.Domains.Get<RolesDom>();
        }

        public override void OnStart()
        {
            House.Get<HouseMergePreEvent>().Subscribe(this);
            House.Get<CharacterHouseChangedPreEvent>().Subscribe(this);
            House.Get<LegalHeadChangedEvent>().Subscribe(this);
            House.Get<ActingHeadChangedEvent>().Subscribe(this);
            House.Get<CouncilMemberChangedEvent>().Subscribe(this);
            // Only members alive at start are subscribed here; later arrivals are subscribed in
            // the member-move handler.
            foreach (Character character in House.LivingMemberList)
            {
                SubscribeToCharacterEvents(character);
            }
        }

        public void HandleEvent(Entity entity, CharacterHouseChangedPreEventArgs eventArgs)
        {
            if (eventArgs.PrevHouse == House)
            {
                UnsubscribeToCharacterEvents(eventArgs.Character);
                // The final true argument is passed only for departures and merges, while deaths
                // and head changes pass false.
                if (!IsOtherHouseInMergeOperation && RolesDom.IsCouncilMember(eventArgs.Character))
                {
                    RolesDom.CouncilMemberManagement.RemovedFromCouncil(eventArgs.Character, eventArgs.BlamedCharacter, true);
                }
            }
            else if (eventArgs.NewHouse == House)
            {
                SubscribeToCharacterEvents(eventArgs.Character);
                UpdateMemberUpwardApprovals();
            }
        }

        public void HandleEvent(Entity entity, CharacterDiedEventArgs eventArgs)
        {
            // The event comes from the member's own death event, so the sending entity is the
            // deceased character.
            Character deceasedCharacter = entity as Character;
            if (RolesDom.IsCouncilMember(deceasedCharacter))
            {
                RolesDom.CouncilMemberManagement.RemovedFromCouncil(deceasedCharacter, null, false);
            }
        }

        public void HandleEvent(Entity entity, LegalHeadChangedEventArgs eventArgs)
        {
            // A new legal head gives up any council seat, and the removal runs before the approval
            // refresh.
            if (eventArgs.NewLegalHead != null && RolesDom.IsCouncilMember(eventArgs.NewLegalHead))
            {
                RolesDom.CouncilMemberManagement.RemovedFromCouncil(eventArgs.NewLegalHead, null, false);
            }
            UpdateMemberUpwardApprovals();
        }

        public void HandleEvent(Entity entity, ActingHeadChangedEventArgs eventArgs)
        {
            UpdateMemberUpwardApprovals();
        }

        public void HandleEvent(Entity entity, HouseMergePreEventArgs eventArgs)
        {
            // Only reacts when this house is the one being merged into another.
            if (House == eventArgs.OtherHouse)
            {
                IsOtherHouseInMergeOperation = true;
                foreach (Character character in RolesDom.GetCouncilMembers(House))
                {
                    RolesDom.CouncilMemberManagement.RemovedFromCouncil(character, null, true);
                }
            }
        }

        private void SubscribeToCharacterEvents(Character character)
        {
            character.Get<CharacterDiedEvent>().Subscribe(this);
        }

        private void UnsubscribeToCharacterEvents(Character character)
        {
            // The unsubscribe is attempted only on a character that is still enabled.
            if (character.IsEnabled)
            {
                character.Get<CharacterDiedEvent>().Unsubscribe(this);
            }
        }

        private void UpdateMemberUpwardApprovals()
        {
            foreach (Character member in House.LivingMemberList)
            {
                member.Get<CharacterRoles>().UpdateUpwardApprovals();
            }
        }

        public void HandleEvent(Entity entity, CouncilMemberChangedEventArgs eventArgs)
        {
            // Only members holding the changed role are refreshed, and the using block returns the
            // pooled list.
            using (PooledList<Character> roleMembers = RolesDom.GetHouseMembersInRole(House, eventArgs.Role))
            {
                for(int i=0;i<roleMembers.Count;i++)
                {
                    roleMembers[i].Get<CharacterRoles>().UpdateUpwardApprovals();
                }
            }
        }
    }
}
