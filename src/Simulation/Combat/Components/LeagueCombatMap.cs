/*
 * Keeps a cache of possible engagements for one league. Own records pair the league's fleet in
 * each of its systems with opposing faction or league fleets nearby. Nearby records pair the
 * league's fleet with the sovereign fleet of each nearby system that has a faction.
 * RegenerateCache rebuilds both lists. The event handlers subscribed in OnStart only mark the
 * cache dirty, and several of them also mark the maps of member factions, nearby factions or
 * nearby leagues dirty, because those maps take part in the same engagements.
 */
namespace Telmetra.StarDynasties.Engine.Simulation.Combat.Components
{
    using System;
    using System.Linq;
    using log4net;
    using Telmetra.StarDynasties.Engine.Data.Entities;
    using Telmetra.StarDynasties.Engine.Diagnostics;
    using Telmetra.StarDynasties.Engine.DomainComponentModel;
    using Telmetra.StarDynasties.Engine.ProximitySys;
    using Telmetra.StarDynasties.Engine.Simulation.Core.Events;
    using Telmetra.StarDynasties.Engine.Simulation.Military;
    using Telmetra.StarDynasties.Engine.Simulation.Combat.AI;
    using Telmetra.StarDynasties.Engine.Simulation.ProximitySys.Components;
    using Telmetra.StarDynasties.Engine.Simulation.ProximitySys.Events;

    [AttachOnEnable(typeof (League), false)]
    [DetachOnDisable(true)]
    class LeagueCombatMap :
        CombatMap,
        IEntityEventSubscriber<NearbySystemsOfLeagueChangedEventArgs>,
        IEntityEventSubscriber<NearbyFactionsOfLeagueChangedEventArgs>,
        IEntityEventSubscriber<NearbyLeaguesOfLeagueChangedEventArgs>,
        IEntityEventSubscriber<FactionLeagueChangedEventArgs>,
        IEntityEventSubscriber<LegalArchonChangedEventArgs>
    {
        private static ILog Log = LogManager.GetLogger(typeof (LeagueCombatMap));

        /// <summary>
        /// Set in OnStart; MemberFactionModified reads it, so it must not be called before OnStart.
        /// </summary>
        private LeagueProximity Proximity;

        private League League
        {
            get { return this.Entity as League; }
        }

        public override void OnStart()
        {
            base.OnStart();
            this.Proximity = this.League.Get<LeagueProximity>();
            this.League.Get<NearbySystemsOfLeagueChangedEvent>()
                            .Subscribe(this);
            this.League.Get<NearbyFactionsOfLeagueChangedEvent>()
                            .Subscribe(this);
            this.League.Get<NearbyLeaguesOfLeagueChangedEvent>()
                            .Subscribe(this);
            this.League.Get<FactionLeagueChangedEvent>()
                            .Subscribe(this);
            this.League.Get<LegalArchonChangedEvent>()
                            .Subscribe(this);
        }

        public override void IntegrityCheck(IntegrityReport report)
        {
            base.IntegrityCheck(report);

            // The check runs only on a clean cache, since a dirty one is expected to lag the
            // proximity data. RegenerateCache adds at most one nearby record per nearby system
            // that has a faction, so a larger count means the cache is out of date.
            if (!this.IsDirty)
            {
                if (this.NearbyRecList.Count >
                    this.League.Get<LeagueProximity>()
                        .NearbySystemList.Count(s => s.Faction != null))
                {
                    report.AddFailure("Combat Map for " + this.League +
                                      " has become invalid because the NearbyRecList count mismatches the number of nearby systems of the league");
                }
            }

        }

        protected override void RegenerateCache()
        {
            this.OwnRecList.Clear();
            this.NearbyRecList.Clear();

            // Without a current archon both lists stay empty, but the cache is still marked clean
            // at the end.
            if (this.League.GetCurrentArchon() != null)
            {
                foreach (var system in this.League.GetSystems())
                {
                    var proximity = system.Get<StarProximity>();
                    // Created lazily and at most once per system. The same fleet is then shared by
                    // every record of that system that is not tied to a specific same-league
                    // faction.
                    Fleet fleetLeagueAny = null;

                    // In systems held by the master faction, every nearby non-master faction
                    // counts as an opponent, including factions of this league. Such a same-league
                    // faction gets a fleet built for it specifically. In other systems only
                    // factions outside the league are opponents.
                    if (system.Faction == this.League.MasterFaction)
                    {
                        foreach (var opponentFaction in proximity.NearbyFactionList.Where(f => !f.IsMasterFaction()))
                        {
                            var ownCombatMapData = new OwnInfRec();
                            ownCombatMapData.StarSystem = system;

                            if (opponentFaction.League == this.League)
                            {
                                ownCombatMapData.Fleet = FleetHelper.FromLeague(this.Game, this.League, system, opponentFaction);
                            }
                            else
                            {
                                if (fleetLeagueAny == null)
                                {
                                    fleetLeagueAny = FleetHelper.FromLeague(this.Game, this.League, system, null);
                                }
                                ownCombatMapData.Fleet = fleetLeagueAny;
                            }

                            ownCombatMapData.OpponentFleet =
                                FleetHelper.FromFaction(this.Game, opponentFaction, system);


                            // A record is kept only when both sides actually have a fleet in the
                            // system.
                            if (ownCombatMapData.Fleet != null &&
                                ownCombatMapData.OpponentFleet != null)
                            {
                                this.OwnRecList.Add(ownCombatMapData);
                            }
                        }
                    }
                    else
                    {
                        foreach (var opponentFaction in proximity.NearbyFactionList.Where(f => f.League != this.League && !f.IsMasterFaction()))
                        {
                            var ownCombatMapData = new OwnInfRec();
                            ownCombatMapData.StarSystem = system;

                            if (fleetLeagueAny == null)
                            {
                                fleetLeagueAny = FleetHelper.FromLeague(this.Game, this.League, system, null);
                            }
                            ownCombatMapData.Fleet = fleetLeagueAny;
                            ownCombatMapData.OpponentFleet =
                                FleetHelper.FromFaction(this.Game, opponentFaction, system);

                            if (ownCombatMapData.Fleet != null &&
                                ownCombatMapData.OpponentFleet != null)
                            {
                                this.OwnRecList.Add(ownCombatMapData);
                            }
                        }
                    }

                    // Each nearby league other than this one becomes an opponent in every system
                    // of the league, alongside the faction opponents.
                    foreach (var league in proximity.NearbyLeagueList.Where(l => l != this.League))
                    {
                        var ownCombatMapData = new OwnInfRec();
                        ownCombatMapData.StarSystem = system;

                        if (fleetLeagueAny == null)
                        {
                            fleetLeagueAny = FleetHelper.FromLeague(this.Game, this.League, system, null);
                        }
                        ownCombatMapData.Fleet = fleetLeagueAny;
                        ownCombatMapData.OpponentFleet = FleetHelper.FromLeague(this.Game, league, system, null);

                        if (ownCombatMapData.Fleet != null &&
                            ownCombatMapData.OpponentFleet != null)
                        {
                            this.OwnRecList.Add(ownCombatMapData);
                        }
                    }
                }

                // Uses the proximity component fetched afresh rather than the cached Proximity
                // field. Systems without a faction are skipped because they have no sovereign
                // fleet.
                foreach (var system in
                    this.League.Get<LeagueProximity>()
                        .NearbySystemList.Where(s => s.Faction != null))
                {
                    var nearbyCombatMapData = new NearbyInfRec
                    {
                        StarSystem = system,
                        Fleet = FleetHelper.FromLeague(this.Game, this.League, system, null),
                        OpponentFleet = FleetHelper.FromSovereign(this.Game, system.Faction, system)
                    };

                    if (nearbyCombatMapData.Fleet != null &&
                        nearbyCombatMapData.OpponentFleet != null)
                    {
                        this.NearbyRecList.Add(nearbyCombatMapData);
                    }
                }
            }

            this.IsDirty = false;
        }

        public void HandleEvent(Entity entity, LegalArchonChangedEventArgs eventArgs)
        {
            this.IsDirty = true;
        }

        public void HandleEvent(Entity entity, NearbySystemsOfLeagueChangedEventArgs eventArgs)
        {
            this.IsDirty = true;
        }

        /// <summary>
        /// Factions nearby that belong to no league also have their own maps marked dirty, in
        /// addition to this one.
        /// </summary>
        public void HandleEvent(Entity entity, NearbyFactionsOfLeagueChangedEventArgs eventArgs)
        {
            this.IsDirty = true;
            foreach (var faction in this.League.Get<LeagueProximity>().NearbyFactionList)
            {
                if (faction.League == null)
                {
                    faction.Get<FactionCombatMap>().MarkDirtyLocal();
                }
            }
        }

        /// <summary>
        /// A change in the set of nearby leagues also makes every member faction's map stale.
        /// </summary>
        public void HandleEvent(Entity entity, NearbyLeaguesOfLeagueChangedEventArgs eventArgs)
        {
            this.IsDirty = true;
            foreach (var faction in this.League.FactionList)
            {
                faction.Get<FactionCombatMap>().MarkDirtyLocal();
            }
        }

        public void HandleEvent(Entity entity, FactionLeagueChangedEventArgs eventArgs)
        {
            this.MemberFactionModified();
        }

        /// <summary>
        /// Marks this map and the maps of all member factions, nearby factions and nearby leagues
        /// dirty. The nearby lists come from the Proximity cached in OnStart.
        /// </summary>
        internal void MemberFactionModified()
        {
            this.MarkDirtyLocal();

            foreach (var faction in this.League.FactionList)
            {
                faction.Get<FactionCombatMap>().MarkDirtyLocal();
            }

            foreach (var faction in this.Proximity.NearbyFactionList)
            {
                faction.Get<FactionCombatMap>().MarkDirtyLocal();
            }

            foreach (var league in this.Proximity.NearbyLeagueList)
            {
                league.Get<LeagueCombatMap>().MarkDirtyLocal();
            }
        }

        /// <summary>
        /// Adds nothing to the base behaviour.
        /// </summary>
        public override void MarkDirtyLocal()
        {
            base.MarkDirtyLocal();
        }
    }
}
