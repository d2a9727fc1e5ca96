/*
 * Tracks each house's master house and publishes changes to it. The Galaxy instance subscribes to
 * six global edge-change events and to the politics house-merge event. Each handler chooses the
 * houses whose master may have moved, such as residents, ruling houses and leading houses, and
 * calls TriggerEvent on each house's own instance. TriggerEvent compares
 * CoreDom.Traversal.GetMaster with the cached PrevMasterHouse and publishes the change globally
 * and then on the house. It then sends subject notices to the old and new masters.
 * CharacterMasterChangedEvent listens to the global publish and recomputes the house head's
 * master, so a house change flows on to characters.
 */
using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Simulation.Politics;
using System;

namespace Telmetra.StarDynasties.Engine.Simulation.Core.Events
{
    [AttachOnCreate(typeof(Galaxy), false)]
    [AttachOnEnable(typeof(House), false)]
    class HouseMasterChangedEvent : EntityEvent<Events.HouseMasterChangedEventArgs>,
        IEntityEventSubscriber<HouseHomeSystemChangedEventArgs>,
        IEntityEventSubscriber<RulingHouseChangedEventArgs>, IEntityEventSubscriber<SystemFactionChangedEventArgs>,
        IEntityEventSubscriber<FactionCapitalChangedEventArgs>, IEntityEventSubscriber<FactionLeagueChangedEventArgs>,
        IEntityEventSubscriber<MasterFactionChangedEventArgs>, IEntityEventSubscriber<Politics.Events.HouseMergePostEventArgs>,
        IIntegrityChecker
    {
        private static log4net.ILog Log = log4net.LogManager.GetLogger(typeof(HouseMasterChangedEvent));
        private CoreDom CoreDom;
        private PoliticsDom PoliticsDom;
        /// <summary>
        /// Master house last published for this house, or the one read at OnStart. It is null when
        /// the house had no master.
        /// </summary>
        private House PrevMasterHouse;

        public override void OnAttach()
        {
            CoreDom = Game.Domains.Get<CoreDom>();
            // PoliticsDom is used only to subscribe to the house-merge event.
            PoliticsDom = Game.Domains.Get<PoliticsDom>();

            // Only the Galaxy instance subscribes, so each global event is handled once.
            if (Entity is Galaxy)
            {
                CoreDom.EdgeChanges.HouseHomeSystemChangedEvent.Subscribe(this);
                CoreDom.EdgeChanges.RulingHouseChangedEvent.Subscribe(this);
                CoreDom.EdgeChanges.SystemFactionChangedEvent.Subscribe(this);
                CoreDom.EdgeChanges.FactionCapitalChangedEvent.Subscribe(this);
                CoreDom.EdgeChanges.FactionLeagueChangedEvent.Subscribe(this);
                CoreDom.EdgeChanges.MasterFactionChangedEvent.Subscribe(this);
                PoliticsDom.House.HouseMergePostEvent.Subscribe(this);
            }
        }

        public override void OnStart()
        {
            House house = Entity as House;
            if (house != null)
            {
                PrevMasterHouse = CoreDom.Traversal.GetMaster(house);
            }
        }

        #region IEntityEventSubscriber members
        /// <summary>
        /// A house moved to no home system is recomputed too, since it is still enabled when this is
        /// published and its master is then lost.
        /// </summary>
        public void HandleEvent(Entity entity, Events.HouseHomeSystemChangedEventArgs eventArgs)
        {
            // Only the moved house is recomputed; its subjects are not visited by this handler.
            eventArgs.House.Get<HouseMasterChangedEvent>().TriggerEvent();
        }

        public void HandleEvent(Entity entity, Events.RulingHouseChangedEventArgs eventArgs)
        {
            // Trigger for all houses resident in the system
            foreach (House showOffHouse in eventArgs.StarSystem.ResidentHouseList)
                showOffHouse.Get<HouseMasterChangedEvent>().TriggerEvent();

            // The faction may be null, and the capital checks are then skipped.
            Faction faction = eventArgs.StarSystem.Faction;

            // If this is the faction's capital (i.e. faction master house) then trigger for all other systems' ruling houses
            if (faction != null && faction.CapitalSystem == eventArgs.StarSystem)
            {
                foreach (StarSystem system in eventArgs.StarSystem.Faction.SystemList)
                {
                    // The capital itself is skipped, and so are systems with no ruling house.
                    if (system != eventArgs.StarSystem && system.RulingHouse != null)
                        system.RulingHouse.Get<HouseMasterChangedEvent>().TriggerEvent();
                }

                // And, if faction is master faction, then all of the other factions
                if (faction.League != null && faction.League.MasterFaction == faction)
                {
                    foreach (Faction leagueFaction in faction.League.FactionList)
                    {
                        // The master faction's own leading house is skipped; only the other
                        // factions' leading houses are recomputed, and factions with none are
                        // passed over.
                        if (leagueFaction != faction)
                        {
                            House leadingHouse = leagueFaction.GetLeadingHouse();
                            if (leadingHouse != null)
                                leadingHouse.Get<HouseMasterChangedEvent>().TriggerEvent();
                        }
                    }
                }
            }
        }

        public void HandleEvent(Entity entity, Events.SystemFactionChangedEventArgs eventArgs)
        {
            // With no ruling house in the system, nothing at all is recomputed, not even the
            // capital-related houses below.
            if (eventArgs.StarSystem.RulingHouse != null)
            {
                // New or old faction could be null so just trigger for the ruling house
                eventArgs.StarSystem.RulingHouse.Get<HouseMasterChangedEvent>().TriggerEvent();

                // This is the system's current faction, so the capital checks concern the faction
                // it now belongs to.
                Faction faction = eventArgs.StarSystem.Faction;

                // If this is the faction's capital (i.e. faction master house) then trigger for all other systems' ruling houses
                if (faction != null && faction.CapitalSystem == eventArgs.StarSystem)
                {
                    foreach (StarSystem system in eventArgs.StarSystem.Faction.SystemList)
                    {
                        if (system != eventArgs.StarSystem && system.RulingHouse != null)
                            system.RulingHouse.Get<HouseMasterChangedEvent>().TriggerEvent();
                    }

                    // And, if faction is master faction, then all of the other factions
                    if (faction.League != null && faction.League.MasterFaction == faction)
                    {
                        foreach (Faction leagueFaction in faction.League.FactionList)
                        {
                            if (leagueFaction != faction)
                            {
                                House leadingHouse = leagueFaction.GetLeadingHouse();
                                if (leadingHouse != null)
                                    leadingHouse.Get<HouseMasterChangedEvent>().TriggerEvent();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Every ruling house in the faction is recomputed, including the one in the new capital.
        /// </summary>
        public void HandleEvent(Entity entity, Events.FactionCapitalChangedEventArgs eventArgs)
        {
            // Trigger for all of the faction's systems' ruling houses
            foreach (StarSystem system in eventArgs.Faction.SystemList)
            {
                if (system.RulingHouse != null)
                    system.RulingHouse.Get<HouseMasterChangedEvent>().TriggerEvent();
            }

            // If this is the master faction, then trigger for all of the other factions
            if (eventArgs.Faction.IsMasterFaction())
            {
                foreach (Faction faction in eventArgs.Faction.GetLeague().FactionList)
                {
                    if (faction != eventArgs.Faction)
                    {
                        House leadingHouse = faction.GetLeadingHouse();
                        if (leadingHouse != null)
                            leadingHouse.Get<HouseMasterChangedEvent>().TriggerEvent();
                    }
                }
            }
        }

        /// <summary>
        /// Only the faction's leading house is recomputed, and only if it has one.
        /// </summary>
        public void HandleEvent(Entity entity, Events.FactionLeagueChangedEventArgs eventArgs)
        {
            House leadingHouse = eventArgs.Faction.GetLeadingHouse();
            if (leadingHouse != null)
                leadingHouse.Get<HouseMasterChangedEvent>().TriggerEvent();
        }

        /// <summary>
        /// The loop includes the new master faction's own leading house.
        /// </summary>
        public void HandleEvent(Entity entity, Events.MasterFactionChangedEventArgs eventArgs)
        {
            // Trigger for all faction's leading houses as they might now have a new master
            foreach (Faction faction in eventArgs.League.FactionList)
            {
                House leadingHouse = faction.GetLeadingHouse();
                if (leadingHouse != null)
                    leadingHouse.Get<HouseMasterChangedEvent>().TriggerEvent();
            }
        }

        public void HandleEvent(Entity entity, Politics.Events.HouseMergePostEventArgs eventArgs)
        {
            // Recalculate for the master house and all of its subjects
            eventArgs.MasterHouse.Get<HouseMasterChangedEvent>().TriggerEvent();
            // Subjects are those that GetSubjects returns when this handler runs, after the merge.
            foreach (House subjectHouse in CoreDom.Traversal.GetSubjects(eventArgs.MasterHouse))
                subjectHouse.Get<HouseMasterChangedEvent>().TriggerEvent();
        }
        #endregion
        #region IIntegrityChecker
        /// <summary>
        /// Only house instances are checked; the Galaxy instance reports nothing.
        /// </summary>
        public void IntegrityCheck(IntegrityReport report)
        {
            House house = Entity as House;
            if (house != null)
            {
                House master = CoreDom.Traversal.GetMaster(house);
                if (PrevMasterHouse != master)
                    report.AddFailure("HouseMasterChangedEvent has not fired correctly and is still tracking " + house?.ToString() + "'s master house as " + PrevMasterHouse?.ToString() + " (should be " + CoreDom.Traversal.GetMaster(house)?.ToString() + ")");
            }
        }
        #endregion

        /// <summary>
        /// Example: PrevMasterHouse is A and GetMaster returns B. The event publishes (house, A,
        /// B), A receives NoLongerSubject(A, house), B receives BecomeSubject(B, house), and the
        /// cache becomes B. Going from null to B sends only BecomeSubject; going from A to null
        /// sends only NoLongerSubject.
        /// </summary>
        private void TriggerEvent()
        {
            House house = Entity as House;
            House newMasterHouse = CoreDom.Traversal.GetMaster(house);

            if (newMasterHouse != PrevMasterHouse)
            {
                if (Log.IsDebugEnabled)
                    Log.Debug("The master of " + house.ToString() + " is now " + (newMasterHouse == null ? "NULL" : newMasterHouse.ToString()) + " (previously " + (PrevMasterHouse == null ? "NULL" : PrevMasterHouse.ToString()) + ")");

                using (HouseMasterChangedEventArgs eventArgs = HouseMasterChangedEventArgs.Get(house, PrevMasterHouse, newMasterHouse))
                {
                    // The global publish comes first, then the house's own subscribers. This order
                    // is the reverse of CharacterMasterChangedEvent.
                    CoreDom.EdgeChanges.HouseMasterChangedEvent.Publish(eventArgs);
                    Publish(eventArgs);
                }

                // This null check is needed because HouseSubjectChangedEventArgs.Get throws on a
                // null house.
                if (PrevMasterHouse != null)
                {
                    using (HouseSubjectChangedEventArgs subjectEventArgs = HouseSubjectChangedEventArgs.
                        Get(PrevMasterHouse, house, HouseSubjectChangedEventArgs.ChangeType.NoLongerSubject))
                    {
                        HouseSubjectChangedEvent subjectEvent = PrevMasterHouse.Get<HouseSubjectChangedEvent>();
                        // The old master may have no HouseSubjectChangedEvent component, which
                        // attaches only on enable. The notice is then dropped, but the args are
                        // still taken and disposed.
                        if (subjectEvent != null)
                            subjectEvent.Publish(subjectEventArgs);
                    }
                }
                if (newMasterHouse != null)
                {
                    using (HouseSubjectChangedEventArgs subjectEventArgs = HouseSubjectChangedEventArgs.
                        Get(newMasterHouse, house, HouseSubjectChangedEventArgs.ChangeType.BecomeSubject))
                    {
                        HouseSubjectChangedEvent subjectEvent = newMasterHouse.Get<HouseSubjectChangedEvent>();
                        // The new master is guarded in the same way: if it lacks the component, no
                        // BecomeSubject notice is sent.
                        if (subjectEvent != null)
                            subjectEvent.Publish(subjectEventArgs);
                    }
                }

                // The cache is updated only after every publish, so handlers still see the old
                // value here.
                PrevMasterHouse = newMasterHouse;
            }
        }
    }
}
