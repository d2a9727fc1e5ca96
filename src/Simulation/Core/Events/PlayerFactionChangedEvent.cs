/*
 * Tracks which faction owns the player's home system and announces each change. The galaxy
 * instance subscribes to the player home-system event and to the current home system's faction
 * event. When the home system changes, it moves the second subscription. CurrentFaction has no
 * persisted field; OnStart seeds it from the player house. PublishEvent records the new faction
 * and publishes on the player-management channel, then on the galaxy.
 */
using System;
using System.Linq;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Utility;
using Telmetra.StarDynasties.Engine.Diagnostics;
using log4net;

namespace Telmetra.StarDynasties.Engine.Simulation.Core.Events
{
   [AttachOnEnable(typeof(Galaxy), false)]
   internal class PlayerFactionChangedEvent : EntityEvent<PlayerFactionChangedEventArgs>,
                                              IIntegrityChecker,
                                              IEntityEventSubscriber<PlayerHomeSystemChangedEventArgs>,
                                              IEntityEventSubscriber<SystemFactionChangedEventArgs>
   {
      private CoreDom CoreDom;
      /// <summary>
      /// Seeded in OnStart and updated only by PublishEvent; IntegrityCheck compares it with the
      /// player house's faction.
      /// </summary>
      private Faction CurrentFaction;

      public override void OnAttach()
      {
         CoreDom = Game.Domains.Get<CoreDom>();
      }

      public override void OnStart()
      {
         Game.Galaxy.Get<PlayerHomeSystemChangedEvent>().Subscribe(this);
 
         // With no player house there is nothing to seed or subscribe to. CurrentFaction stays
         // null until a home-system change arrives.
         if (Game.PlayerHouse != null)
         {
            CurrentFaction = Game.PlayerHouse.GetFaction();
            Game.PlayerHouse.HomeSystem.Get<SystemFactionChangedEvent>().Subscribe(this);
         }
      }

      #region Event Subscription

      public void HandleEvent(Entity entity, PlayerHomeSystemChangedEventArgs eventArgs)
      {
         if (eventArgs.PrevPlayerHomeSystem != null)
            eventArgs.PrevPlayerHomeSystem.Get<SystemFactionChangedEvent>().Unsubscribe(this);

         // Losing the home system leaves the player without a faction; the old subscription has
         // already been removed above.
         if (eventArgs.NewPlayerHomeSystem == null)
         {
            PublishEvent(null);
            return;
         }

         eventArgs.NewPlayerHomeSystem.Get<SystemFactionChangedEvent>().Subscribe(this);

         // Publishes only on a real change. For example, moving the home to another system of the
         // same faction stays silent.
         if (eventArgs.NewPlayerHomeSystem.Faction != CurrentFaction)
            PublishEvent(eventArgs.NewPlayerHomeSystem.Faction);
      }

      public void HandleEvent(Entity entity, SystemFactionChangedEventArgs eventArgs)
      {
         // Published without comparing to CurrentFaction.
         PublishEvent(eventArgs.NewFaction);
      }

      #endregion

      private void PublishEvent(Faction newFaction)
      {
         if (Log.IsDebugEnabled)
            Log.Debug("Player faction changed from {" + CurrentFaction.ToStringSafe() + "} to {" + newFaction.ToStringSafe() + "}, firing event");

         // The previous faction is captured before it is overwritten, so the args report the
         // transition.
         var previousFaction = CurrentFaction;
         CurrentFaction = newFaction;
         var eventArgs = new PlayerFactionChangedEventArgs(previousFaction, newFaction);

         // Unlike the legal-role events, the CoreDom channel is notified before this event's own
         // subscribers.
         CoreDom.PlayerManagement.PlayerFactionChangedEvent.Publish(eventArgs);
         Publish(eventArgs);
      }

      #region IIntegrityChecker

      public void IntegrityCheck(IntegrityReport report)
      {
         // The expected faction is derived again from the player house, so any change the
         // subscriptions missed shows up as a failure.
         var faction = Game.PlayerHouse == null ? null : Game.PlayerHouse.GetFaction();

         if (CurrentFaction != faction)
         {
            report.AddFailure("PlayerFactionChangedEvent is still tracking the player faction as (" +
                              CurrentFaction.GetRelatedEntitiesIncl().ToSeriesSentencePart() +
                              ") when it should be (" + faction.GetRelatedEntitiesIncl().ToSeriesSentencePart() + ")");
         }
      }

      #endregion

      #region Logging

      private static readonly ILog Log = LogManager.GetLogger(typeof(PlayerFactionChangedEvent));

      #endregion
   }

   internal class PlayerFactionChangedEventArgs
   {
      public readonly Faction PrevPlayerFaction;
      public readonly Faction NewPlayerFaction;

      public PlayerFactionChangedEventArgs(Faction prevPlayerFaction, Faction newPlayerFaction)
      {
         PrevPlayerFaction = prevPlayerFaction;
         NewPlayerFaction = newPlayerFaction;
      }

      public override string ToString()
      {
         return "PlayerFactionChangedEvent - {" + PrevPlayerFaction + "} -> {" + NewPlayerFaction + "}";
      }
   }
}
