/*
 * Tracks the legal archon of a league, meaning the legal leader of its current master faction, and
 * announces each change. The instance subscribes to the league's master-faction event and to the
 * current master faction's legal-leader event. When the master faction changes, it moves the
 * second subscription to the new faction and rechecks. TriggerEvent compares the result with the
 * persisted CurrentLegalArchon and publishes on the league and on the CoreDom edge-change channel.
 */
using System;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Persistence;
using log4net;

namespace Telmetra.StarDynasties.Engine.Simulation.Core.Events
{
   [AttachOnCreate(typeof (League), false)]
   [DetachOnDisable(false)]
   internal class LegalArchonChangedEvent : EntityEvent<LegalArchonChangedEventArgs>, 
                                            IPersistable, 
                                            IEntityEventSubscriber<MasterFactionChangedEventArgs>,
                                            IEntityEventSubscriber<LegalLeaderChangedEventArgs>
   { 
      private static ILog Log = LogManager.GetLogger(typeof (LegalArchonChangedEvent));

      private League League { get { return Entity as League; } }

      /// <summary>
      /// Persisted, so after loading, comparisons start from the archon last announced rather than
      /// from null.
      /// </summary>
      [PersistableField]
      private Character CurrentLegalArchon;
      private CoreDom CoreDom;

      public override void OnAttach()
      {
         CoreDom = Game.Domains.Get<CoreDom>();
      }

      public override void OnStart()
      {
         // Only CurrentLegalArchon is persistable, so OnStart rebuilds both subscriptions from the
         // current state.
         League.Get<MasterFactionChangedEvent>().Subscribe(this);
         if (League.MasterFaction != null) League.MasterFaction.Get<LegalLeaderChangedEvent>().Subscribe(this);
      }

      #region Event Subscription

      public void HandleEvent(Entity entity, MasterFactionChangedEventArgs eventArgs)
      {
         Character newArchon = null;

         // The old subscription is dropped first, so leadership changes in a faction that no
         // longer leads the league stop reaching this handler.
         if (eventArgs.PrevMasterFaction != null) eventArgs.PrevMasterFaction.Get<LegalLeaderChangedEvent>().Unsubscribe(this);

         if (eventArgs.NewMasterFaction != null)
         {
            eventArgs.NewMasterFaction.Get<LegalLeaderChangedEvent>().Subscribe(this);
            newArchon = eventArgs.NewMasterFaction.GetLegalLeader();
         }

         // Runs even without a new master faction, in which case the archon becomes null.
         TriggerEvent(newArchon);
      }

      public void HandleEvent(Entity entity, LegalLeaderChangedEventArgs eventArgs)
      {
         TriggerEvent(eventArgs.NewLegalLeader);
      }

      #endregion 
      
      private void TriggerEvent(Character newArchon)
      {
         if (CurrentLegalArchon != newArchon)
         {
            if (Log.IsDebugEnabled) Log.Debug("The legal archon of " + League + " is now " + (newArchon == null ? "NULL" : newArchon.ToString()) +
                                        " (previously " + (CurrentLegalArchon == null ? "NULL" : CurrentLegalArchon.ToString()) + ")");

            // Built before the field is overwritten, so it carries the old archon as the previous
            // one.
            var eventArgs = new LegalArchonChangedEventArgs(League, CurrentLegalArchon, newArchon);
            CurrentLegalArchon = newArchon;

            Publish(eventArgs);
            CoreDom.EdgeChanges.LegalArchonChangedEvent.Publish(eventArgs);
         }
      }
   }
   
   internal class LegalArchonChangedEventArgs
   {
      public readonly League League;
      public readonly Character PrevLegalArchon;
      public readonly Character NewLegalArchon;

      public LegalArchonChangedEventArgs(League league, Character prevLegalArchon, Character newLegalArchon)
      {
         League = league;
         PrevLegalArchon = prevLegalArchon;
         NewLegalArchon = newLegalArchon;
      }
   }
}
