/*
 * Holds a character's arrest state and carries out the arrest, release and transfer transitions.
 * ArrestingHouse is the single source of truth: non-null means arrested. Every transition keeps it
 * in step with the character's hosting house and with the holding house's HouseArrest list. Arrest
 * and release also drive an event update, emotions, and events published on both character and
 * house. Other domains are resolved once in OnAttach, where the house-change event is also
 * subscribed, so every method assumes OnAttach has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.Creator.Story.Context.Elements;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Core.Events;
using Telmetra.StarDynasties.Engine.Simulation.Morality;
using Telmetra.StarDynasties.Engine.Simulation.Negotiation.Utility;
using Telmetra.StarDynasties.Engine.Simulation.Politics;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Wars;
using Telmetra.StarDynasties.Engine.Simulation.StoryEvents;
using log4net;
using Telmetra.StarDynasties.Engine.Diagnostics;

namespace Telmetra.StarDynasties.Engine.Simulation.ArrestDom.Components {
    [AttachOnEnable(typeof(Character))]
    internal class CharacterArrest : CharacterComponent, IPersistable, IIntegrityChecker, IDebugActionWithTargetFactory, IStoryEventFactory, 
                                                            IEntityEventSubscriber<CharacterHouseChangedEventArgs> {

        private static readonly ILog Log = LogManager.GetLogger(typeof(CharacterArrest));

        private CoreDom CoreDom;
        private MoralityDom MoralityDom;
        private ArrestDom ArrestDom;
        private EmotionDom EmotionDom;
        /// <summary>
        /// Persisted holder of the arrest and null when free; set in Arrest, replaced in Transfer,
        /// cleared in Free.
        /// </summary>
        [PersistableProperty]
        public House ArrestingHouse { get; private set; }
        /// <summary>
        /// The tick of the last Arrest; a transfer keeps it.
        /// </summary>
        [PersistableProperty]
        public int ArrestedTick { get; private set; }
        /// <summary>
        /// Created in OnAttach; its GetRealValue reads IsUnderArrest below.
        /// </summary>
        public MaskedIsUnderArrest IsUnderArrestMasked { get; private set; }

        public bool IsUnderArrest {
            get { return ArrestingHouse != null; }
        }

        /// <summary>
        /// Heads and non-adults are never arrestable, nor is a character already held; Arrest
        /// checks this before doing anything.
        /// </summary>
        public bool CanBeArrested {
            get { return Character.IsAdult() && !Character.IsHead() && ArrestingHouse == null; }
        }

        public override void OnAttach() {
            base.OnAttach();

            CoreDom = Game.Domains.Get<CoreDom>();
            MoralityDom = Game.Domains.Get<MoralityDom>();
            ArrestDom = Game.Domains.Get<ArrestDom>();
            EmotionDom = Game.Domains.Get<EmotionDom>();

            IsUnderArrestMasked = new MaskedIsUnderArrest(this);
            // Lets HandleEvent end the arrest when the character joins the house that holds it.
            Character.Get<CharacterHouseChangedEvent>().Subscribe(this);
        }

        public override void OnDisable() {
            base.OnDisable();
            // Drops the character from the holding house's list before detaching; ArrestingHouse
            // itself is not cleared and no release events or story events fire.
            if (ArrestingHouse != null) {
                ArrestingHouse.Get<HouseArrest>().RemoveArrested(Character);
            }
            Detach();
        }

        public void IntegrityCheck(IntegrityReport report) {
            // Checks the invariant that Arrest, Transfer and Free keep: an arrested character is
            // hosted by its arresting house.
            if (ArrestingHouse != null && Character.Get<CharacterCore>().HostingHouse != ArrestingHouse) {
                report.AddFailure(Character + " is arrested by " + ArrestingHouse + " but hosted by "
                                  + Character.Get<CharacterCore>().HostingHouse);
            }
        }

        public IEnumerable<DebugAction> GetDebugActions(Entity targetEntity) {
            House targetHouse = targetEntity as House;
            // The action is offered only while the character is arrested and the target house is
            // ruling, as CanBeTransferredTo requires.
            if (targetHouse != null && CanBeTransferredTo(targetHouse)) {
                yield return new DebugAction("Arrests: Transfer to " + targetHouse.GetName(), () => Transfer(targetHouse));
            }
        }

        IEnumerable<DebugAction> IStoryEventFactory.GetDebugActions() {
            // Priming actions of both story event sets, arrest ones first, then release ones.
            return ArrestDom.StoryEventsOnArrested.GetPrimingActions(Character).Concat(ArrestDom.StoryEventsOnReleased.GetPrimingActions(Character));
        }

        void IEntityEventSubscriber<CharacterHouseChangedEventArgs>.HandleEvent(Entity entity, CharacterHouseChangedEventArgs eventArgs) {
            // Joining the arresting house ends the arrest with no blamed character; a null
            // NewHouse while free also matches, but Free then does nothing.
            if (eventArgs.NewHouse == ArrestingHouse) {
                Free(null);
            }
        }

        /// <summary>
        /// Only the ruler of the character's current location qualifies, and only if enabled and of
        /// a different house; e.g. a character in a system ruled by its own house's head fails the
        /// house check.
        /// </summary>
        public bool CanBeArrestedBy(Character arrestingRuler) {
            return CanBeArrested
                   && arrestingRuler != null && arrestingRuler.IsEnabled
                   && Character.House != arrestingRuler.House
                   && arrestingRuler == Character.Location.GetCurrentRuler();
        }

        public bool CanBeFreedBy(Character arrestingRuler) {
            // Only the current head of the holding house may free; false when not arrested.
            return ArrestingHouse != null && arrestingRuler == ArrestingHouse.GetCurrentHead();
        }

        public bool CanBeTransferredTo(House targetArrestingHouse) {
            return targetArrestingHouse != null
                   && ArrestingHouse != null //Must already be under arrest.
                   && targetArrestingHouse.IsRuling();
        }

        /// <summary>
        /// The arrest always goes to the ruling house of the character's location, whoever
        /// triggered it; callers such as FactionArrest transfer afterwards when another holder is
        /// wanted. caughtRedHanded reaches only the crime's moral acts.
        /// </summary>
        public void Arrest(bool caughtRedHanded = false) {
            if (CanBeArrested) {
                House arrestingHouse = Character.Location.RulingHouse;
                Character arrestingRuler = arrestingHouse.GetCurrentHead();
                Character victimHead = Character.GetCurrentHead();

                // Moral acts and the emotion are attached before the state changes. The update
                // closes only after both ArrestedEvent publishes, so subscribers run inside it.
                EventUpdate update = Game.Events.OpenUpdate("Arrest.ArrestUpdate");
                update.SetLocation(Character.Location);
                update.AddRelatedCharacter(Character, minImportance: MinimumImportance.High, useParameterName: "Victim");
                update.AddRelatedCharacter(arrestingRuler, minImportance: MinimumImportance.Highest, useParameterName: "CurrentRuler");
                update.AddRelatedCharacter(victimHead, minImportance: MinimumImportance.PlayerOnly);
                update.SetParameter("Location", arrestingHouse.HomeSystem);

                // The pooled list of moral acts is disposed as soon as they have been triggered.
                using (PooledList<MoralAct> moralActs = ArrestDom.ArrestCrime.GetMoralActs(arrestingRuler, Character, caughtRedHanded)) {
                    MoralityDom.TriggerMoralActs(update, moralActs);
                }

                EmotionDom.AddEventEmotion(update, "Arrest.ArrestedEmotion", Character, ResponsibleParty.Solely(arrestingRuler));

                // Holder and tick are set, hosting is moved, then the house list is updated, so
                // the integrity invariant already holds when the events publish.
                ArrestingHouse = arrestingHouse;
                ArrestedTick = Game.Galaxy.CurrentTime.Tick;
                CoreDom.EdgeChanges.ChangeHostingHouse(Character, ArrestingHouse);
                ArrestingHouse.Get<HouseArrest>().AddArrested(Character);
                // One args instance goes first to the character, then to the house, and is
                // disposed after both.
                using (ArrestedEventArgs arrestedEventArgs = ArrestedEventArgs.Get(Character, ArrestingHouse)) {
                    Character.Get<ArrestedEvent>().Publish(arrestedEventArgs);
                    ArrestingHouse.Get<ArrestedEvent>().Publish(arrestedEventArgs);
                }
                Game.Events.CloseUpdate(update);

                // Story events run only after the update has closed.
                ArrestDom.StoryEventsOnArrested.Do(Character);
            }
        }

        /// <summary>
        /// blamedCharacter may be null, giving the freed emotion no responsible party; it is also
        /// passed on to the release story events. Does nothing when not arrested.
        /// </summary>
        public void Free(Character blamedCharacter) {
            if (ArrestingHouse != null) {
                Character arrestingRuler = ArrestingHouse.GetCurrentHead();
                Character victimHead = Character.GetCurrentHead();

                EventUpdate update = Game.Events.OpenUpdate("Arrest.FreeUpdate");
                update.SetLocation(Character.Location);
                update.AddRelatedCharacter(Character, minImportance: MinimumImportance.High, useParameterName: "Victim");
                update.AddRelatedCharacter(arrestingRuler, minImportance: MinimumImportance.Highest, useParameterName: "CurrentRuler");
                update.AddRelatedCharacter(victimHead, minImportance: MinimumImportance.PlayerOnly);

                EmotionDom.AddEventEmotion(update, "Arrest.FreedEmotion", Character, blamedCharacter == null ? null : ResponsibleParty.Solely(blamedCharacter));

                // Kept in a local because ArrestingHouse is cleared before the events and story
                // events that still need the former holder.
                House formerlyArrestingHouse = ArrestingHouse;
                ArrestingHouse.Get<HouseArrest>().RemoveArrested(Character);
                // Hosting returns to the character's own house.
                CoreDom.EdgeChanges.ChangeHostingHouse(Character, Character.House);
                ArrestingHouse = null;
                using (ReleasedEventArgs releasedEventArgs = ReleasedEventArgs.Get(Character, formerlyArrestingHouse)) {
                    Character.Get<ReleasedEvent>().Publish(releasedEventArgs);
                    formerlyArrestingHouse.Get<ReleasedEvent>().Publish(releasedEventArgs);
                }
                Game.Events.CloseUpdate(update);

                ArrestDom.StoryEventsOnReleased.Do(Character, formerlyArrestingHouse, blamedCharacter);
            }
        }

        /// <summary>
        /// Moves an existing arrest without an event update, emotions or Arrested/Released events;
        /// ArrestedTick keeps the time of the original arrest.
        /// </summary>
        public void Transfer(House targetArrestingHouse) {
            if (CanBeTransferredTo(targetArrestingHouse)) {
                if (Log.IsDebugEnabled) {
                    Log.Debug("Transferring arrested character from " + ArrestingHouse + " to " + targetArrestingHouse);
                }
                // Same order as Arrest: leave the old house's list, switch holder and hosting,
                // then join the new list.
                ArrestingHouse.Get<HouseArrest>().RemoveArrested(Character);
                ArrestingHouse = targetArrestingHouse;
                CoreDom.EdgeChanges.ChangeHostingHouse(Character, ArrestingHouse);
                ArrestingHouse.Get<HouseArrest>().AddArrested(Character);

                Game.Events.AddChangeRecord("Arrest.TransferRecord", Character, ArrestingHouse, targetArrestingHouse);
            }
        }


        public class MaskedIsUnderArrest : MaskedComponentValue<CharacterArrest, bool> {

            public MaskedIsUnderArrest(CharacterArrest arrest)
                : base(arrest) {

            }

            /// <summary>
            /// Reads the component's IsUnderArrest directly.
            /// </summary>
            protected override bool GetRealValue() {
                return Source.IsUnderArrest;
            }

        }


    }
}
