/*
 * Keeps an ambassador's own house and the house hosting it aware of each other's characters;
 * DiplomacyDom.SendAmbassador adds this component and AmbassadorReturned removes it. On start it
 * subscribes to its house's legal and acting head changes and to the ambassador's visibility
 * event, then makes the house heads and the host's living members mutually aware. Before each turn
 * it may spread awareness at random, and head changes or newly seen host-house characters extend
 * mutual awareness again.
 */
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Simulation.Core.Events;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.DiplomacySys
{
    [DetachOnDisable(true)]
    internal class AmbassadorVisibility : CharacterComponent, IPersistable, IPreTurnEventHandler, ISimulationTriggerHandler, IIdentifiesIfEnabled, IEntityEventSubscriber<CharacterVisibilityEventArgs>, IEntityEventSubscriber<LegalHeadChangedEventArgs>, IEntityEventSubscriber<ActingHeadChangedEventArgs>
    {
        /// <summary>
        /// Read once when the type initializes; PreTurnEvent spreads awareness only when a
        /// Game.Random.NextFloat draw falls below it.
        /// </summary>
        private static readonly float ProbAmbassadorDrivenVisibilityBleed = Parameters.GetFloat("DiplomacySys.ProbAmbassadorDrivenVisibilityBleed");

        private DiplomacyDom Diplomacy;
        private VisibilityDom Visibility;

        /// <summary>
        /// Caches both domains so that OnStart, PreTurnEvent and the handlers can use them.
        /// </summary>
        public override void OnAttach()
        {
            Diplomacy = Game.Domains.Get<DiplomacyDom>();
            Visibility = Game.Domains.Get<VisibilityDom>();
        }

        public override void OnStart()
        {
            Character.House.Get<LegalHeadChangedEvent>().Subscribe(this);
            Character.House.Get<ActingHeadChangedEvent>().Subscribe(this);
            Character.Get<CharacterVisibilityEvent>().Subscribe(this);
            Visibility.EnsureMutualAwareness(Character.House.HeadList, Diplomacy.GetSentToHouse(Character).LivingMemberList);
        }

        public void PreTurnEvent()
        {
            if (Game.Random.NextFloat() < ProbAmbassadorDrivenVisibilityBleed)
            {
                House hostHouse = Diplomacy.GetSentToHouse(Character);
                // Each list is copied so that a random index can pick one entry; the sending list
                // is drawn from twice, independently.
                List<Character> sendingList = Character.House.LivingMemberList.ToList();
                List<Character> hostingList = hostHouse.LivingMemberList.ToList();
                List<Character> systemList = hostHouse.HomeSystem.LocatedCharacterList.ToList();
                // Each call makes awareness go one way: first a sending member learns of someone
                // located in the host's home system, then a host member learns of a sending
                // member.
                Visibility.EnsureAwarenessOf(sendingList[Game.Random.Next(sendingList.Count)], systemList[Game.Random.Next(systemList.Count)]);
                Visibility.EnsureAwarenessOf(hostingList[Game.Random.Next(hostingList.Count)], sendingList[Game.Random.Next(sendingList.Count)]);
            }
        }

        public void HandleEvent(Entity entity, LegalHeadChangedEventArgs eventArgs)
        {
            // A null new head is skipped; otherwise the new head and the host's living members
            // become mutually aware.
            if (eventArgs.NewLegalHead != null)
            {
                Visibility.EnsureMutualAwareness(eventArgs.NewLegalHead, Diplomacy.GetSentToHouse(Character).LivingMemberList);
            }
        }

        public void HandleEvent(Entity entity, ActingHeadChangedEventArgs eventArgs)
        {
            if (eventArgs.NewActingHead != null)
            {
                Visibility.EnsureMutualAwareness(eventArgs.NewActingHead, Diplomacy.GetSentToHouse(Character).LivingMemberList);
            }
        }

        public void HandleEvent(Entity entity, CharacterVisibilityEventArgs eventArgs)
        {
            House hostHouse = Diplomacy.GetSentToHouse(Character);
            House targetHouse = eventArgs.TargetCharacter.House;
            // Only characters of the host house count; for those, the sending house's heads and
            // the character become mutually aware.
            if (hostHouse == targetHouse)
                Visibility.EnsureMutualAwareness(Character.House.HeadList, eventArgs.TargetCharacter);
        }
    }
}
