/*
 * Detects and announces changes to a house's type. The instance attached to the galaxy subscribes
 * to five kinds of edge change: ruling house, system faction, faction capital, faction league and
 * master faction. Each handler works out which houses the change could affect and passes them to
 * TriggerEvent. The instances attached to houses only remember that house's last published type
 * and domain. TriggerEvent reads those remembered values from the house's own instance and
 * compares them with the live ones. On a type change it publishes one pooled argument object on
 * the house's instance, on the galaxy's instance and on the CoreDom edge-change channel.
 */
using System;
using System.Linq;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Diagnostics;
using log4net;

namespace Telmetra.StarDynasties.Engine.Simulation.Core.Events
{
   [AttachOnCreate(typeof(House), false)]
   [AttachOnCreate(typeof(Galaxy), false)]
   internal class HouseTypeChangedEvent : EntityEvent<HouseTypeChangedEventArgs>, 
                                          IIntegrityChecker,
                                          IEntityEventSubscriber<RulingHouseChangedEventArgs>,
                                          IEntityEventSubscriber<SystemFactionChangedEventArgs>,
                                          IEntityEventSubscriber<FactionCapitalChangedEventArgs>,
                                          IEntityEventSubscriber<FactionLeagueChangedEventArgs>,
                                          IEntityEventSubscriber<MasterFactionChangedEventArgs>
   {
      /// <summary>
      /// Set only on the galaxy instance; house instances leave it null. Only the galaxy instance
      /// subscribes to changes, so only it ever runs TriggerEvent and reads this field.
      /// </summary>
      private CoreDom CoreDom;

      /// <summary>
      /// Meaningful on house instances: the type and domain last published for that house. OnStart
      /// and the galaxy instance's TriggerEvent write them, and IntegrityCheck compares them with
      /// the live values.
      /// </summary>
      private Entity PrevDomain;
      private HouseType PrevHouseType;

      #region ILogging
      private static readonly ILog Log = LogManager.GetLogger(typeof(HouseTypeChangedEvent));
      #endregion

      public override void OnAttach()
      {
         // Only the galaxy instance listens for edge changes; a house instance stays passive and
         // just holds its baseline.
         if (Entity is Galaxy)
         {
            CoreDom = Game.Domains.Get<CoreDom>();
   
            CoreDom.EdgeChanges.RulingHouseChangedEvent.Subscribe(this);
            CoreDom.EdgeChanges.SystemFactionChangedEvent.Subscribe(this);
            CoreDom.EdgeChanges.FactionCapitalChangedEvent.Subscribe(this);
            CoreDom.EdgeChanges.FactionLeagueChangedEvent.Subscribe(this);
            CoreDom.EdgeChanges.MasterFactionChangedEvent.Subscribe(this);
         }
      }

      public override void OnStart()
      {
         // Seeds the baseline, so the first comparison in TriggerEvent is against the house's type
         // at start rather than a default.
         if (Entity is House)
         {
            var house = Entity as House;
            PrevHouseType = house.GetHouseType();
            PrevDomain = house.GetDomain();
         }
      }
   
      #region Event Subscription

      public void HandleEvent(Entity entity, RulingHouseChangedEventArgs eventArgs)
      {
         // A ruling-house swap can change the standing of both the old and the new ruler, so both
         // are rechecked when present.
         if (eventArgs.PrevRulingHouse != null)
            TriggerEvent(eventArgs.PrevRulingHouse);
         if (eventArgs.NewRulingHouse != null)
            TriggerEvent(eventArgs.NewRulingHouse);
      }

      public void HandleEvent(Entity entity, SystemFactionChangedEventArgs eventArgs)
      {
         if (eventArgs.StarSystem.RulingHouse != null)
            TriggerEvent(eventArgs.StarSystem.RulingHouse);
      }

      public void HandleEvent(Entity entity, FactionCapitalChangedEventArgs eventArgs)
      {
         // Rulers of both the old and the new capital are rechecked; either system may be null or
         // have no ruling house.
         if (eventArgs.PrevCapitalSystem != null && eventArgs.PrevCapitalSystem.RulingHouse != null)
            TriggerEvent(eventArgs.PrevCapitalSystem.RulingHouse);
         if (eventArgs.NewCapitalSystem != null && eventArgs.NewCapitalSystem.RulingHouse != null)
            TriggerEvent(eventArgs.NewCapitalSystem.RulingHouse);
      }

      public void HandleEvent(Entity entity, FactionLeagueChangedEventArgs eventArgs)
      {
         // Only the faction's leading house is rechecked when its league changes, and only if it
         // has one.
         var leadingHouse = eventArgs.Faction.GetLeadingHouse();
         if (leadingHouse != null) TriggerEvent(leadingHouse);
      }

      public void HandleEvent(Entity entity, MasterFactionChangedEventArgs eventArgs)
      {
         if (eventArgs.PrevMasterFaction != null)
         {
            var leadingHouse = eventArgs.PrevMasterFaction.GetLeadingHouse();
            if (leadingHouse != null) TriggerEvent(leadingHouse);
         }
         if (eventArgs.NewMasterFaction != null)
         {
            var leadingHouse = eventArgs.NewMasterFaction.GetLeadingHouse();
            if (leadingHouse != null) TriggerEvent(leadingHouse);
         }
      }

      #endregion

      #region Integrity
            
      /// <summary>
      /// Does real work only on house instances; on the galaxy instance the cast yields null. Once
      /// changes have been processed, the remembered values must match the live ones. A type
      /// mismatch means a change went unannounced, and a domain mismatch means the stored domain
      /// fell behind.
      /// </summary>
      public void IntegrityCheck(IntegrityReport report)
      {
         var house = Entity as House;
         if (house != null)
         {
            if (house.GetHouseType() != PrevHouseType)
            {
               report.AddFailure("HouseTypeChangedEvent has not triggered for a house type change from " +
                                 PrevHouseType + " to " + house.GetHouseType() + " for " + house);
            }
            if (house.GetDomain() != PrevDomain)
            {
               report.AddFailure("HouseTypeChangedEvent is tracking the wrong domain for a house (" +
                                 PrevDomain + " when it should be " + house.GetDomain() + " for " + house);
            }
         }
      }

      #endregion

      private void TriggerEvent(House targetHouse)
      {
         // The target house's own instance holds the state to compare against. If the house has
         // none, the previous type falls back to Noble and the previous domain to the house
         // itself. Nothing is stored afterwards, so such a house is compared against those same
         // defaults every time.
         var targetEvent = targetHouse.Get<HouseTypeChangedEvent>();

         var prevHouseType = targetEvent == null ? HouseType.Noble : targetEvent.PrevHouseType;
         var newHouseType = targetHouse.GetHouseType();

         var prevDomain = targetEvent == null ? (Entity) targetHouse : targetEvent.PrevDomain;
         var newDomain = targetHouse.GetDomain();

         // Nothing publishes unless the type changed; a domain-only change only updates the stored
         // domain.
         if (prevHouseType != newHouseType)
         {
            if (Log.IsDebugEnabled) Log.Debug("The house type of " + targetHouse + " is now " + newHouseType +
                                              " [d:" + (newDomain) + "] (previously " + prevHouseType +
                                              " [d:" + (prevDomain) + "])");

            // The args come from a pool and are released when the using block ends, so subscribers
            // must not keep the object after their handler returns. Example: a house changes from
            // Noble to another type and this publishes once; the stored type then becomes the new
            // type. A second trigger for the same house during the same change therefore finds no
            // difference and stays silent.
            using (var eventInstance = HouseTypeChangedEventArgs.Get(targetHouse, prevHouseType, newHouseType, prevDomain, newDomain))
            {
               // Publishing order: the house's own subscribers first, then this galaxy instance's
               // subscribers, then the CoreDom channel.
               if (targetEvent != null) targetEvent.Publish(eventInstance);
               Publish(eventInstance);
               CoreDom.EdgeChanges.HouseTypeChangedEvent.Publish(eventInstance);
            }

            if (targetEvent != null)
            {
               targetEvent.PrevHouseType = newHouseType;
               targetEvent.PrevDomain = newDomain;
            }
         }
         else if (targetEvent != null)
         {
            // The domain is kept current even when the type is unchanged, so a later type change
            // reports the correct previous domain.
            targetEvent.PrevDomain = newDomain;
         }
      }
   }
   
   /// <summary>
   /// Pooled argument object: Get fills a recycled instance instead of allocating a new one, and
   /// OnRelease runs when the instance is returned.
   /// </summary>
   internal class HouseTypeChangedEventArgs : Engine.Memory.DisposablePooledObject
   {
      public House House { get; private set; }
      public HouseType PrevHouseType { get; private set; }
      public HouseType NewHouseType { get; private set; }
      public Entity PrevDomain { get; private set; }
      public Entity NewDomain { get; private set; }

      #region constructor

      /// <summary>
      /// Private, so instances come only from the pool through Get.
      /// </summary>
      private HouseTypeChangedEventArgs() { }

      public static HouseTypeChangedEventArgs Get(House house, HouseType prevHouseType, HouseType newHouseType, Entity prevDomain, Entity newDomain)
      {
         var eventArgs = Get<HouseTypeChangedEventArgs>(() => new HouseTypeChangedEventArgs(), 128);
         eventArgs.House = house;
         eventArgs.PrevHouseType = prevHouseType;
         eventArgs.NewHouseType = newHouseType;
         eventArgs.PrevDomain = prevDomain;
         eventArgs.NewDomain = newDomain;

         return eventArgs;
      }

      #endregion

      /// <summary>
      /// Clears the house reference before the object goes back to the pool. The remaining
      /// properties are overwritten by the next Get.
      /// </summary>
      protected override void OnRelease()
      {
         House = null;
      }
   }
}
