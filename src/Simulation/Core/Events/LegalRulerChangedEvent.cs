/*
 * Tracks the legal ruler of a star system, meaning the legal head of its ruling house, and
 * publishes when it changes. It subscribes to the system's ruling-house event and to the current
 * ruling house's legal-head event. It moves the second subscription whenever the ruling house
 * changes. TriggerEvent compares the result with the persisted CurrentLegalRuler and publishes on
 * the system and on the CoreDom edge-change channel.
 */
using System;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Persistence;
using log4net;

namespace Telmetra.StarDynasties.Engine.Simulation.Core.Events
{
   [AttachOnCreate(typeof (StarSystem), false)]
   internal class LegalRulerChangedEvent : EntityEvent<LegalRulerChangedEventArgs>, 
                                           IPersistable, 
                                           IEntityEventSubscriber<RulingHouseChangedEventArgs>, 
                                           IEntityEventSubscriber<LegalHeadChangedEventArgs>
   { 
      private static ILog Log = LogManager.GetLogger(typeof (LegalRulerChangedEvent));

      private StarSystem StarSystem { get { return Entity as StarSystem; } }

      private CoreDom CoreDom;
      /// <summary>
      /// Persisted, so after loading, the first comparison is against the ruler last announced.
      /// </summary>
      [PersistableField]
      private Character CurrentLegalRuler;

      public override void OnAttach()
      {
         CoreDom = Game.Domains.Get<CoreDom>();
      }
 
      public override void OnStart()
      {
         StarSystem.Get<RulingHouseChangedEvent>().Subscribe(this);
         // Only the current ruling house is subscribed; the ruling-house handler keeps it that
         // way.
         if (StarSystem.RulingHouse != null) StarSystem.RulingHouse.Get<LegalHeadChangedEvent>().Subscribe(this);
      }

      #region Event Subscription

      public void HandleEvent(Entity entity, RulingHouseChangedEventArgs eventArgs)
      {
         Character newRuler = null;

         // Unsubscribing first keeps a former ruling house's legal-head changes from altering this
         // system's ruler.
         if (eventArgs.PrevRulingHouse != null) eventArgs.PrevRulingHouse.Get<LegalHeadChangedEvent>().Unsubscribe(this);
 
         if (eventArgs.NewRulingHouse != null)
         {
            eventArgs.NewRulingHouse.Get<LegalHeadChangedEvent>().Subscribe(this);
            newRuler = eventArgs.NewRulingHouse.LegalHead;
         }
 
         // A null new ruling house leaves newRuler null, which clears the ruler.
         TriggerEvent(newRuler);
      }

      public void HandleEvent(Entity entity, LegalHeadChangedEventArgs eventArgs)
      {
         TriggerEvent(eventArgs.NewLegalHead);
      }

      #endregion 

      private void TriggerEvent(Character newRuler)
      {
         if (CurrentLegalRuler != newRuler)
         {
            if (Log.IsDebugEnabled)
               Log.Debug("The legal ruler of " + StarSystem + " is now " + (newRuler == null ? "NULL" : newRuler.ToString()) +
                               " (previously " + (CurrentLegalRuler == null ? "NULL" : CurrentLegalRuler.ToString()) + ")");

            // The args capture the old ruler before the field is replaced.
            var eventArgs = new LegalRulerChangedEventArgs(StarSystem, CurrentLegalRuler, newRuler);
            CurrentLegalRuler = newRuler;

            Publish(eventArgs);
            CoreDom.EdgeChanges.LegalRulerChangedEvent.Publish(eventArgs);
         }
      }
   }
   
   internal class LegalRulerChangedEventArgs
   {
      public readonly StarSystem StarSystem;
      public readonly Character PrevLegalRuler;
      public readonly Character NewLegalRuler;

      public LegalRulerChangedEventArgs(StarSystem starSystem, Character prevLegalRuler, Character newLegalRuler)
      {
         StarSystem = starSystem;
         PrevLegalRuler = prevLegalRuler;
         NewLegalRuler = newLegalRuler;
      }
   }
}
