/*
 * Announces the character the player controls, drawing on three sources. Legal-leader and
 * acting-leader changes come from the CoreDom edge-change channel, and player-house changes come
 * from player management. Each handler decides whether the change concerns the player. If so, it
 * calls the private Publish(Character), which records the character and publishes on the galaxy
 * and on the player-management channel.
 */
using System;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Persistence;
using log4net;

namespace Telmetra.StarDynasties.Engine.Simulation.Core.Events
{
   /// <summary>
   /// This event is fired whenever the leader of the player faction changes.
   /// It subscribes to changes in the legal leader of all factions and the
   /// acting leader of the player faction
   /// </summary>
   [AttachOnCreate(typeof (Galaxy), false)]
   internal class PlayerCharacterChangedEvent : EntityEvent<PlayerCharacterChangedEventArgs>,
                                                IPersistable,
                                                IEntityEventSubscriber<LegalLeaderChangedEventArgs>, 
                                                IEntityEventSubscriber<ActingLeaderChangedEventArgs>,
                                                IEntityEventSubscriber<PlayerHouseChangedEventArgs>
   {
      [PersistableField]
      private Character CurrentPlayerCharacter;

      private CoreDom CoreDom;

      #region ILogging

      private static ILog Log = LogManager.GetLogger(typeof (PlayerCharacterChangedEvent));

      #endregion

      public override void OnAttach()
      {
         CoreDom = Game.Domains.Get<CoreDom>();
      }

      public override void OnStart()
      {
         // Subscribed on the edge-change channel, so legal-leader changes of every faction arrive
         // here, not only the player's.
         CoreDom.EdgeChanges.LegalLeaderChangedEvent.Subscribe(this);
         CoreDom.EdgeChanges.ActingLeaderChangedEvent.Subscribe(this);
         CoreDom.PlayerManagement.PlayerHouseChangedEvent.Subscribe(this);
      }

      #region Event Subscription

      public void HandleEvent(Entity entity, LegalLeaderChangedEventArgs eventArgs)
      {
         // Compared with Game.PlayerCharacter, so only a change whose new leader is the current
         // player character is announced.
         if (eventArgs.NewLegalLeader == Game.PlayerCharacter)
         {
            Publish(eventArgs.NewLegalLeader);
         }
      }

      public void HandleEvent(Entity entity, ActingLeaderChangedEventArgs eventArgs)
      {
         if (eventArgs.NewActingLeader == Game.PlayerCharacter)
         {
            Publish(eventArgs.NewActingLeader);
         }
         else
         {
            // Clearing the acting leader of the player faction hands control back to that
            // faction's legal leader, which is announced instead.
            if (eventArgs.NewActingLeader == null && eventArgs.Faction.IsPlayerFaction())
            {
               Publish(eventArgs.Faction.GetLegalLeader());
            }
         }
      }

      public void HandleEvent(Entity entity, PlayerHouseChangedEventArgs eventArgs)
      {
         // Announced unconditionally with the current player character.
         Publish(Game.PlayerCharacter);
      }

      #endregion

      /// <summary>
      /// This overload takes a Character. The Publish(eventArgs) call inside resolves to the base
      /// method because its argument is the event args type. No comparison with
      /// CurrentPlayerCharacter is made, so the previous and new characters can be the same.
      /// </summary>
      private void Publish(Character newPC)
      {
         if (Log.IsDebugEnabled) Log.Debug("The player character is now " + newPC);

         // Built before the field update, so it carries the previous character.
         var eventArgs = new PlayerCharacterChangedEventArgs(CurrentPlayerCharacter, newPC);
         CurrentPlayerCharacter = newPC;

         Publish(eventArgs);

         CoreDom.PlayerManagement.PlayerCharacterChangedEvent.Publish(eventArgs);
      }
   }

   internal class PlayerCharacterChangedEventArgs
   {
      public readonly Character PrevPlayerCharacter;
      public readonly Character NewPlayerCharacter;

      public PlayerCharacterChangedEventArgs(Character prevPlayerCharacter, Character newPlayerCharacter)
      {
         PrevPlayerCharacter = prevPlayerCharacter;
         NewPlayerCharacter = newPlayerCharacter;
      }
   }
}
