/*
 * Tracks a faction's legal leader, meaning the legal head of the house that rules the faction's
 * capital system, and publishes when it changes. Subscriptions follow a three-level chain: the
 * faction's capital, that capital's ruling house, and that house's legal head. When an upper link
 * changes, the handler unsubscribes from the old lower links, subscribes to the new ones and reads
 * the new leader directly. TriggerEvent publishes only when the result differs from the persisted
 * CurrentLegalLeader, on the faction and on the CoreDom channel.
 */
using System;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Persistence;
using log4net;

namespace Telmetra.StarDynasties.Engine.Simulation.Core.Events
{
   [AttachOnCreate(typeof (Faction), false)]
   [DetachOnDisable(false)]
   internal class LegalLeaderChangedEvent : EntityEvent<LegalLeaderChangedEventArgs>, 
                                            IPersistable, 
                                            IEntityEventSubscriber<FactionCapitalChangedEventArgs>,
                                            IEntityEventSubscriber<RulingHouseChangedEventArgs>, 
                                            IEntityEventSubscriber<LegalHeadChangedEventArgs>
   { 
      private static ILog Log = LogManager.GetLogger(typeof (LegalLeaderChangedEvent));

      private Faction Faction { get { return Entity as Faction; } }

      [PersistableField]
      private Character CurrentLegalLeader;
      private CoreDom CoreDom;

      public override void OnAttach()
      {
         CoreDom = Game.Domains.Get<CoreDom>();
      }

      public override void OnStart()
      {
         // Only CurrentLegalLeader is persistable, so OnStart rebuilds the whole subscription
         // chain from the current capital and ruler.
         Faction.Get<FactionCapitalChangedEvent>().Subscribe(this);
         if (Faction.CapitalSystem != null) Faction.CapitalSystem.Get<RulingHouseChangedEvent>().Subscribe(this);
         if (Faction.CapitalSystem != null && Faction.CapitalSystem.RulingHouse != null) Faction.CapitalSystem.RulingHouse.Get<LegalHeadChangedEvent>().Subscribe(this);
      }

      #region Event Subscription

      public void HandleEvent(Entity entity, FactionCapitalChangedEventArgs eventArgs)
      {
         Character newLeader = null;

         if (eventArgs.PrevCapitalSystem != null)
         {
            // Both the old capital's ruling-house subscription and its ruler's legal-head
            // subscription are dropped. Otherwise changes there would still reach this faction.
            eventArgs.PrevCapitalSystem.Get<RulingHouseChangedEvent>().Unsubscribe(this);
            if (eventArgs.PrevCapitalSystem.RulingHouse != null)
               eventArgs.PrevCapitalSystem.RulingHouse.Get<LegalHeadChangedEvent>().Unsubscribe(this);
         }

         if (eventArgs.NewCapitalSystem != null)
         {
            eventArgs.NewCapitalSystem.Get<RulingHouseChangedEvent>().Subscribe(this);
            if (eventArgs.NewCapitalSystem.RulingHouse != null)
            {
               eventArgs.NewCapitalSystem.RulingHouse.Get<LegalHeadChangedEvent>().Subscribe(this);
               newLeader = eventArgs.NewCapitalSystem.RulingHouse.LegalHead;
            }
         }

         // newLeader is null when the new capital is missing or unruled, which clears the leader.
         TriggerEvent(newLeader);
      }

      public void HandleEvent(Entity entity, RulingHouseChangedEventArgs eventArgs)
      {
         Character newLeader = null;

         // Only the house that now rules the capital stays subscribed for legal-head changes.
         if (eventArgs.PrevRulingHouse != null) eventArgs.PrevRulingHouse.Get<LegalHeadChangedEvent>().Unsubscribe(this);
 
         if (eventArgs.NewRulingHouse != null)
         {
            eventArgs.NewRulingHouse.Get<LegalHeadChangedEvent>().Subscribe(this);
            newLeader = eventArgs.NewRulingHouse.LegalHead;
         }
 
         TriggerEvent(newLeader);
      }

      public void HandleEvent(Entity entity, LegalHeadChangedEventArgs eventArgs)
      {
         // Takes the new head straight from the args without walking the chain again.
         TriggerEvent(eventArgs.NewLegalHead);
      }

      #endregion 
      
      private void TriggerEvent(Character newLeader)
      {
         if (CurrentLegalLeader != newLeader)
         {
            if (Log.IsDebugEnabled)
               Log.Debug("The legal leader of " + Faction + " is now " + (newLeader == null ? "NULL" : newLeader.ToString()) +
                               " (previously " + (CurrentLegalLeader == null ? "NULL" : CurrentLegalLeader.ToString()) + ")");

            // Example: leader A replaced by B gives args (faction, A, B) and sets the field to B.
            // A later trigger with B again fails the check above and publishes nothing.
            var eventArgs = new LegalLeaderChangedEventArgs(Faction, CurrentLegalLeader, newLeader);
            CurrentLegalLeader = newLeader;

            Publish(eventArgs);
            CoreDom.EdgeChanges.LegalLeaderChangedEvent.Publish(eventArgs);
         }
      }
   }
   
   internal class LegalLeaderChangedEventArgs
   {
      public readonly Faction Faction;
      public readonly Character PrevLegalLeader;
      public readonly Character NewLegalLeader;

      public LegalLeaderChangedEventArgs(Faction faction, Character prevLegalLeader, Character newLegalLeader)
      {
         Faction = faction;
         PrevLegalLeader = prevLegalLeader;
         NewLegalLeader = newLegalLeader;
      }
   }
}
