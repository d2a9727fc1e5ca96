/*
 * Tracks each character's master and publishes a change event whenever it differs from the last
 * one seen. The instance on the Galaxy subscribes to four global edge-change events: house
 * changed, house master changed, legal head changed and acting head changed. Each handler picks
 * the characters whose master may have moved and calls TriggerEvent on that character's own
 * instance. That instance compares CoreDom.Traversal.GetMaster with its cached PrevMaster, then
 * publishes on itself and globally, then updates the cache. OnStart reads CoreDom, which only
 * OnAttach assigns. IntegrityCheck reports any character whose cache has drifted from GetMaster.
 */
using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using System;

namespace Telmetra.StarDynasties.Engine.Simulation.Core.Events
{
    /// <summary>
    /// Immutable payload naming a character and the star systems it left and entered; the
    /// constructor fixes all three fields.
    /// </summary>
    class CharacterLocationChangedEventArgs
    {
        public readonly Character Character;
        public readonly StarSystem PrevLocation;
        public readonly StarSystem NewLocation;
        public CharacterLocationChangedEventArgs(Character character, StarSystem prevLocation, StarSystem newLocation)
        {
            Character = character;
            PrevLocation = prevLocation;
            NewLocation = newLocation;
        }
    }
    [AttachOnCreate(typeof(Galaxy), false)]
    [AttachOnCreate(typeof(Character), false)]
    class CharacterMasterChangedEvent : EntityEvent<Events.CharacterMasterChangedEventArgs>, IEntityEventSubscriber<CharacterHouseChangedEventArgs>,
        IEntityEventSubscriber<HouseMasterChangedEventArgs>, IEntityEventSubscriber<LegalHeadChangedEventArgs>, IEntityEventSubscriber<ActingHeadChangedEventArgs>,
        IIntegrityChecker
    {
        private static log4net.ILog Log = log4net.LogManager.GetLogger(typeof(CharacterMasterChangedEvent));
        private CoreDom CoreDom;
        /// <summary>
        /// Master last published for this character, or the one read at OnStart. TriggerEvent
        /// compares against it and IntegrityCheck flags drift. A null value takes part in the
        /// comparison like any other.
        /// </summary>
        private Character PrevMaster;

        public override void OnAttach()
        {
            CoreDom = Game.Domains.Get<CoreDom>();

            // Only the Galaxy instance subscribes, so each global event reaches this class once
            // and not once per character.
            if (Entity is Galaxy)
            {
                CoreDom.EdgeChanges.CharacterHouseChangedEvent.Subscribe(this);
                CoreDom.EdgeChanges.HouseMasterChangedEvent.Subscribe(this);
                CoreDom.EdgeChanges.LegalHeadChangedEvent.Subscribe(this);
                CoreDom.EdgeChanges.ActingHeadChangedEvent.Subscribe(this);
            }
        }

        public override void OnStart()
        {
            Character character = Entity as Character;
            if (character != null)
            {
                PrevMaster = CoreDom.Traversal.GetMaster(character);
            }
        }

        #region IEntityEventSubscriber members
        /// <summary>
        /// Only the character whose house changed is recomputed.
        /// </summary>
        public void HandleEvent(Entity entity, Events.CharacterHouseChangedEventArgs eventArgs)
        {
            eventArgs.Character.Get<CharacterMasterChangedEvent>().TriggerEvent();
        }

        /// <summary>
        /// Only the house's current head is recomputed, and only when that head exists and is
        /// enabled; other members are not visited here.
        /// </summary>
        public void HandleEvent(Entity entity, Events.HouseMasterChangedEventArgs eventArgs)
        {
            Character headCharacter = HouseExtensions.GetCurrentHead(eventArgs.House);
            if (headCharacter != null && headCharacter.IsEnabled)
                headCharacter.Get<CharacterMasterChangedEvent>().TriggerEvent();
        }

        public void HandleEvent(Entity entity, Events.LegalHeadChangedEventArgs eventArgs)
        {
            // Living members are recomputed only when the new legal head exists and IsCurrent()
            // holds. Heads of subject houses are recomputed in every case.
            if (eventArgs.NewLegalHead != null && eventArgs.NewLegalHead.IsCurrent())
            {
                foreach (Character character in eventArgs.House.LivingMemberList)
                    character.Get<CharacterMasterChangedEvent>().TriggerEvent();
            }

            TriggerForSubjectHousesOf(eventArgs.House);
        }

        public void HandleEvent(Entity entity, Events.ActingHeadChangedEventArgs eventArgs)
        {
            // Unlike the legal-head handler, an acting-head change recomputes every living member
            // unconditionally.
            foreach (Character character in eventArgs.House.LivingMemberList)
                character.Get<CharacterMasterChangedEvent>().TriggerEvent();

            TriggerForSubjectHousesOf(eventArgs.House);
        }
        #endregion
        #region IIntegrityChecker members
        /// <summary>
        /// Only character instances are checked; the Galaxy instance reports nothing. A mismatch
        /// means GetMaster changed without TriggerEvent running for this character.
        /// </summary>
        public void IntegrityCheck(IntegrityReport report)
        {
            Character character = Entity as Character;
            if (character != null)
            {
                Character master = CoreDom.Traversal.GetMaster(character);
                if (PrevMaster != master)
                    report.AddFailure("CharacterMasterChangedEvent has not fired correctly and is still tracking " + character?.ToString() + "'s master as " + PrevMaster?.ToString() + " (should be " + CoreDom.Traversal.GetMaster(character)?.ToString() + ")");
            }
        }
        #endregion

        /// <summary>
        /// Called on a character's instance. Example: PrevMaster is A and GetMaster now returns B,
        /// so (character, A, B) is published and the cache becomes B. A second call that still
        /// returns B publishes nothing.
        /// </summary>
        private void TriggerEvent()
        {
            Character character = Entity as Character;
            Character newMaster = CoreDom.Traversal.GetMaster(character);

            if (PrevMaster != newMaster)
            {
                if (Log.IsDebugEnabled)
                    Log.Debug("The master of " + character.ToString() + " is now " + (newMaster == null ? "NULL" : newMaster.ToString()) + " (previously " + (PrevMaster == null ? "NULL" : PrevMaster.ToString()) + ")");
                using (CharacterMasterChangedEventArgs eventArgs = CharacterMasterChangedEventArgs.Get(character, PrevMaster, newMaster))
                {
                    // Subscribers on the character hear first, then global subscribers. The args
                    // are disposed when the using block ends, so handlers should not keep them.
                    Publish(eventArgs);
                    CoreDom.EdgeChanges.CharacterMasterChangedEvent.Publish(eventArgs);
                }

                // The cache is updated only after both publishes, so during them this instance
                // still holds the old master.
                PrevMaster = newMaster;
            }
        }

        /// <summary>
        /// Recomputes the current head of each house that GetSubjects returns, skipping missing or
        /// disabled heads. Other members of subject houses are not visited.
        /// </summary>
        private void TriggerForSubjectHousesOf(House house)
        {
            foreach (House subjectHouse in CoreDom.Traversal.GetSubjects(house))
            {
                Character headCharacter = HouseExtensions.GetCurrentHead(subjectHouse);
                if (headCharacter != null && headCharacter.IsEnabled)
                {
                    headCharacter.Get<CharacterMasterChangedEvent>().TriggerEvent();
                }
            }
        }
    }
}
