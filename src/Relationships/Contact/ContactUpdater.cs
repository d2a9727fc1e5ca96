/*
 * Keeps relationship contact values current as houses, systems, factions and leagues change. In
 * Start it subscribes to thirteen edge-change and proximity events, then recalculates contact and
 * approval for every relationship of every living character. Each handler maps the changed entity
 * down to characters: league to factions, faction to systems, system to resident houses, house to
 * living members. The full path recalculates each reached character's own relationships and those
 * pointing at it. The reverse-only path touches just the incoming ones and skips any whose source
 * character is not enabled.
 */
using System.Linq;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.ProximitySys;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Core.Events;
using Telmetra.StarDynasties.Engine.Simulation.ProximitySys.Components;
using Telmetra.StarDynasties.Engine.Simulation.ProximitySys.Events;

namespace Telmetra.StarDynasties.Engine.Relationships.Contact
{
    class ContactUpdater : 
        Domain,
        IEntityEventSubscriber<HouseHomeSystemChangedEventArgs>,
        IEntityEventSubscriber<RulingHouseChangedEventArgs>,
        IEntityEventSubscriber<FactionCapitalChangedEventArgs>,
        IEntityEventSubscriber<MasterFactionChangedEventArgs>,
        IEntityEventSubscriber<SystemFactionChangedEventArgs>,
        IEntityEventSubscriber<NearbySystemsOfFactionChangedEventArgs>,
        IEntityEventSubscriber<NearbySystemsOfLeagueChangedEventArgs>,
        IEntityEventSubscriber<NearbyFactionsOfFactionChangedEventArgs>,
        IEntityEventSubscriber<NearbyFactionsOfLeagueChangedEventArgs>,
        IEntityEventSubscriber<NearbyLeaguesOfLeagueChangedEventArgs>,
        IEntityEventSubscriber<FactionLeagueChangedEventArgs>,
        IEntityEventSubscriber<LegalHeadChangedEventArgs>,
        IEntityEventSubscriber<ActingHeadChangedEventArgs>
    {
        private VisibilityDom Visibility;
        private RelationshipsDom Relationships;
        private ProximityDom ProximityDom;
        private RolesDom Roles;
        private KinshipDom Kinship;
        private ContactDom ContactDom;
        private CoreDom CoreDom;

        /// <summary>
        /// Only resolves domain references here; Start later uses ProximityDom and CoreDom to
        /// subscribe.
        /// </summary>
        public override void Awake()
        {
            Visibility = Game.Domains.Get<VisibilityDom>();
            Relationships = Game.Domains.Get<RelationshipsDom>();
            ProximityDom = Game.Domains.Get<ProximityDom>();
            Roles = Game.Domains.Get<RolesDom>();
            Kinship = Game.Domains.Get<KinshipDom>();
            ContactDom = Game.Domains.Get<ContactDom>();
            CoreDom = Game.Domains.Get<CoreDom>();
        }
            
        public override void Start()
        {
            // Each Subscribe call passes this object, so every event arrives at the HandleEvent
            // overload for its argument type.
            CoreDom.EdgeChanges.HouseHomeSystemChangedEvent.Subscribe(this);
            CoreDom.EdgeChanges.RulingHouseChangedEvent.Subscribe(this);
            CoreDom.EdgeChanges.FactionCapitalChangedEvent.Subscribe(this);
            CoreDom.EdgeChanges.MasterFactionChangedEvent.Subscribe(this);
            CoreDom.EdgeChanges.SystemFactionChangedEvent.Subscribe(this);
            ProximityDom.NearbySystemsOfFactionChangedEvent.Subscribe(this);
            ProximityDom.NearbySystemsOfLeagueChangedEvent.Subscribe(this);
            ProximityDom.NearbyFactionsOfFactionChangedEvent.Subscribe(this);
            ProximityDom.NearbyFactionsOfLeagueChangedEvent.Subscribe(this);
            ProximityDom.NearbyLeaguesOfLeagueChangedEvent.Subscribe(this);
            CoreDom.EdgeChanges.FactionLeagueChangedEvent.Subscribe(this);
            CoreDom.EdgeChanges.LegalHeadChangedEvent.Subscribe(this);
            CoreDom.EdgeChanges.ActingHeadChangedEvent.Subscribe(this);

            // Initial pass. Dead characters are skipped, and RecalculateContactAndApproval also
            // refreshes approval, whereas the event handlers call only RecalculateContact.
            foreach (Character character in Game.Galaxy.CharacterList.Where(c => c.IsAlive()))
            {
                foreach (CharacterRelationship relationship in character.RelationshipList)
                {
                    relationship.RecalculateContactAndApproval();
                }
            }
        }

        public void HandleEvent(Entity entity, HouseHomeSystemChangedEventArgs eventArgs)
        {
            InvalidateContacts(eventArgs.House);
        }

        public void HandleEvent(Entity entity, RulingHouseChangedEventArgs eventArgs)
        {
            // The previous and new ruling houses are both refreshed, and a null side is skipped.
            if (eventArgs.PrevRulingHouse != null)
            {
                InvalidateContacts(eventArgs.PrevRulingHouse);
            }

            if (eventArgs.NewRulingHouse != null)
            {
                InvalidateContacts(eventArgs.NewRulingHouse);
            }
        }

        public void HandleEvent(Entity entity, FactionCapitalChangedEventArgs eventArgs)
        {
            // The previous capital and its ruling house are each checked for null before use; the
            // new capital's ruling house is passed on directly.
            if (eventArgs.PrevCapitalSystem != null && eventArgs.PrevCapitalSystem.RulingHouse != null)
            {
                InvalidateContacts(eventArgs.PrevCapitalSystem.RulingHouse);
            }
            InvalidateContacts(eventArgs.NewCapitalSystem.RulingHouse);
        }

        public void HandleEvent(Entity entity, MasterFactionChangedEventArgs eventArgs)
        {
            if (eventArgs.PrevMasterFaction != null)
            {
                // GetLeadingHouse can return null for either faction, and in that case there is no
                // house to refresh.
                House prevMasterHouse = eventArgs.PrevMasterFaction.GetLeadingHouse();
                if (prevMasterHouse != null)
                {
                    InvalidateContacts(prevMasterHouse);
                }
            }

            if (eventArgs.NewMasterFaction != null)
            {
                House newMasterHouse = eventArgs.NewMasterFaction.GetLeadingHouse();
                if (newMasterHouse != null)
                {
                    InvalidateContacts(newMasterHouse);
                }
            }
        }

        public void HandleEvent(Entity entity, SystemFactionChangedEventArgs eventArgs)
        {
            // Only the system whose faction changed is refreshed, through its resident houses.
            InvalidateContacts(eventArgs.StarSystem);
        }

        public void HandleEvent(Entity entity, NearbySystemsOfFactionChangedEventArgs eventArgs)
        {
            InvalidateContacts(eventArgs.Faction);
        }

        public void HandleEvent(Entity entity, NearbySystemsOfLeagueChangedEventArgs eventArgs)
        {
            InvalidateContacts(eventArgs.League);
        }

        public void HandleEvent(Entity entity, NearbyFactionsOfFactionChangedEventArgs eventArgs)
        {
            // A change in a faction's nearby factions refreshes only incoming relationships of its
            // characters; their outgoing ones are left as they are. The nearby-leagues handler
            // below does the same.
            InvalidateReverseContactsOnly(eventArgs.Faction);
        }

        public void HandleEvent(Entity entity, NearbyFactionsOfLeagueChangedEventArgs eventArgs)
        {
            InvalidateContacts(eventArgs.League);
        }

        public void HandleEvent(Entity entity, NearbyLeaguesOfLeagueChangedEventArgs eventArgs)
        {
            InvalidateReverseContactsOnly(eventArgs.League);
        }

        public void HandleEvent(Entity entity, FactionLeagueChangedEventArgs eventArgs)
        {
            InvalidateContacts(eventArgs.Faction);
        }

        public void HandleEvent(Entity entity, LegalHeadChangedEventArgs eventArgs)
        {
            InvalidateContacts(eventArgs.House);
        }

        public void HandleEvent(Entity entity, ActingHeadChangedEventArgs eventArgs)
        {
            InvalidateContacts(eventArgs.House);
        }

        /// <summary>
        /// Recalculates the character's outgoing relationships first, then the incoming ones.
        /// Example: if A has relationships to B and C and D has one to A, all three are
        /// recalculated, but D's only when D is enabled.
        /// </summary>
        public void InvalidateContacts(Character character)
        {
            foreach (CharacterRelationship relationship in character.RelationshipList)
            {
                relationship.RecalculateContact();
            }
            InvalidateReverseContactsOnly(character);
        }

        /// <summary>
        /// Walks relationships other characters hold toward this one. Those whose SourceCharacter
        /// is not enabled are left with their current contact.
        /// </summary>
        private void InvalidateReverseContactsOnly(Character character)
        {
            foreach (CharacterRelationship relationship in character.ReverseRelationshipList)
            {
                if (relationship.SourceCharacter.IsEnabled)
                {
                    relationship.RecalculateContact();
                }
            }
        }

        /// <summary>
        /// Only living members are visited, so relationships of dead members are not recalculated.
        /// </summary>
        private void InvalidateContacts(House house)
        {
            foreach (Character member in house.LivingMemberList)
            {
                InvalidateContacts(member);
            }
        }

        private void InvalidateReverseContactsOnly(House house)
        {
            foreach (Character member in house.LivingMemberList)
            {
                InvalidateReverseContactsOnly(member);
            }
        }

        /// <summary>
        /// Fans out to every resident house of the system.
        /// </summary>
        private void InvalidateContacts(StarSystem starSystem)
        {
            foreach (House resident in starSystem.ResidentHouseList)
            {
                InvalidateContacts(resident);
            }
        }

        private void InvalidateReverseContactsOnly(StarSystem starSystem)
        {
            foreach (House resident in starSystem.ResidentHouseList)
            {
                InvalidateReverseContactsOnly(resident);
            }
        }

        private void InvalidateContacts(Faction faction)
        {
            foreach (StarSystem system in faction.SystemList)
            {
                InvalidateContacts(system);
            }
        }

        private void InvalidateReverseContactsOnly(Faction faction)
        {
            foreach (StarSystem system in faction.SystemList)
            {
                InvalidateReverseContactsOnly(system);
            }
        }

        /// <summary>
        /// The overloads chain league to faction to system to house to character. A league change
        /// therefore reaches every living member of every house resident in any system of any
        /// faction in the league.
        /// </summary>
        private void InvalidateContacts(Data.Entities.League league)
        {
            foreach (Faction faction in league.FactionList)
            {
                InvalidateContacts(faction);
            }
        }

        private void InvalidateReverseContactsOnly(Data.Entities.League league)
        {
            foreach (Faction faction in league.FactionList)
            {
                InvalidateReverseContactsOnly(faction);
            }
        }
    }
}
