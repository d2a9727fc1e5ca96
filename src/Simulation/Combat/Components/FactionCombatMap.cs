/*
 * Per-faction combat cache that records fleet matchups around a faction's territory, rebuilt
 * lazily whenever it is marked dirty. RegenerateCache fills OwnRecList with threats to each owned
 * system from nearby factions and leagues. It fills NearbyRecList with this faction's fleet
 * against the defender at each owned nearby system, then clears the dirty flag. OnStart caches the
 * faction's proximity and subscribes to faction-level events and to ruling-house changes on each
 * owned system. Ownership changes move those per-system subscriptions. Capital, ownership and
 * ruling-house changes run FactionModified, which also dirties related maps. Proximity and leader
 * changes dirty only this map.
 */
using System;
using System.Linq;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.ProximitySys;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Core.Events;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Simulation.Military;
using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.Simulation.ProximitySys.Components;

namespace Telmetra.StarDynasties.Engine.Simulation.Combat.Components
{
    [AttachOnEnable(typeof(Faction))]
    [DetachOnDisable(true)]
    internal class FactionCombatMap : CombatMap,
        IEntityEventSubscriber<FactionCapitalChangedEventArgs>,
        IEntityEventSubscriber<SystemFactionChangedEventArgs>,
        IEntityEventSubscriber<NearbySystemsOfFactionChangedEventArgs>,
        IEntityEventSubscriber<NearbyFactionsOfFactionChangedEventArgs>,
        IEntityEventSubscriber<RulingHouseChangedEventArgs>,
        IEntityEventSubscriber<FactionLeagueChangedEventArgs>,
        IEntityEventSubscriber<LegalLeaderChangedEventArgs>
    {
        static log4net.ILog Log = log4net.LogManager.GetLogger(typeof(FactionCombatMap));

        /// <summary>
        /// The attached entity seen as a Faction; the attribute above attaches this component to
        /// factions.
        /// </summary>
        Faction Faction { get { return this.Entity as Faction; } }

        /// <summary>
        /// Cached in OnStart; FactionModified uses it to reach neighbouring factions.
        /// </summary>
        FactionProximity Proximity;

        public override void OnStart() {
            base.OnStart();

            Proximity = Faction.Get<FactionProximity>();

            Faction.Get<FactionCapitalChangedEvent>().Subscribe(this);
            Faction.Get<SystemFactionChangedEvent>().Subscribe(this);
            Faction.Get<FactionLeagueChangedEvent>().Subscribe(this);
            Faction.Get<NearbySystemsOfFactionChangedEvent>().Subscribe(this);
            Faction.Get<NearbyFactionsOfFactionChangedEvent>().Subscribe(this);
            Faction.Get<Core.Events.LegalLeaderChangedEvent>().Subscribe(this);

            // Covers the systems owned at start; later gains and losses are tracked by the
            // SystemFactionChanged handler.
            foreach (var ss in Faction.SystemList) {
                ss.Get<Core.Events.RulingHouseChangedEvent>().Subscribe(this);
            }
        }

        public override void IntegrityCheck(IntegrityReport report) {
            base.IntegrityCheck(report);

            // Only a clean map is checked; a dirty one is waiting to be regenerated.
            if (!this.IsDirty) {
                // A clean cache holds at most one nearby record per owned nearby system; records
                // with a missing fleet, and all records of a master or leaderless faction, are left out.
                if (NearbyRecList.Count > Faction.Get<FactionProximity>().NearbySystemList.Count(s => s.Faction != null)) {
                    report.AddFailure("Combat Map for " + Faction + " has become invalid because the NearbyRecList count mismatches the number of nearby systems of the faction");
                }
            }
        }

        protected override void RegenerateCache() {
            // Both lists are emptied first, so a leaderless or master faction ends with empty
            // lists that still count as clean.
            OwnRecList.Clear();
            NearbyRecList.Clear();

            if (Faction.GetCurrentLeader() != null && !Faction.IsMasterFaction()) {
                foreach (var systemOfMine in Faction.SystemList) {
                    var systemOfMineProx = systemOfMine.Get<StarProximity>();
                    Fleet myFleetAtLocation = null;
                    // Built at most once per owned system and shared by every record for that
                    // system, to avoid repeated FleetHelper calls.
                    Fleet myLeagueFleetAtLocation = null;

                    // For each other faction that has a system in my factions close proximity
                    foreach (var otherFaction in systemOfMineProx.NearbyFactionList.Where(f => f != Faction && (f.League == null || !f.IsMasterFaction()))) {
                        var rec = new OwnInfRec();

                        rec.StarSystem = systemOfMine;

                        // A faction with no league, or one facing a member of its own league,
                        // defends with its own fleet; otherwise its whole league's fleet defends.
                        // For example, a member of league A facing a faction from league B uses
                        // league A's fleet.
                        if (Faction.League == null || otherFaction.League == Faction.League) {
                            // Use my fleet stats
                            if (myFleetAtLocation == null) {
                                myFleetAtLocation = Military.FleetHelper.FromFaction(this.Game, Faction, systemOfMine);
                            }

                            rec.Fleet = myFleetAtLocation;
                        } else {
                            if (myLeagueFleetAtLocation == null) {
                                myLeagueFleetAtLocation = Military.FleetHelper.FromLeague(this.Game, Faction.League, systemOfMine, null);
                            }

                            rec.Fleet = myLeagueFleetAtLocation;
                        }

                        rec.OpponentFleet = Military.FleetHelper.FromFaction(this.Game, otherFaction, systemOfMine);

                        // A matchup is kept only when both fleets could be built.
                        if (rec.Fleet != null && rec.OpponentFleet != null) {
                            this.OwnRecList.Add(rec);
                        }
                    }

                    // The same again for any leagues in close proximity
                    foreach (var league in systemOfMineProx.NearbySystemList.Where(s => s.Faction != null && s.Faction != Faction && s.Faction.League != null).Select(s => s.Faction.League).Distinct()) {
                        var rec = new OwnInfRec();

                        rec.StarSystem = systemOfMine;

                        // When the nearby league is this faction's own, this faction's fleet is
                        // set against a fleet built from that same league.
                        if (Faction.League == league) {
                            if (myFleetAtLocation == null) {
                                myFleetAtLocation = Military.FleetHelper.FromFaction(this.Game, Faction, systemOfMine);
                            }

                            rec.Fleet = myFleetAtLocation;
                            rec.OpponentFleet = Military.FleetHelper.FromLeague(this.Game, Faction.League, systemOfMine, Faction, true);
                        } else {
                            // Against a foreign league, an unaligned faction defends alone while a
                            // league member defends with its league; the opponent is the foreign
                            // league's fleet.
                            if (Faction.League == null) {
                                if (myFleetAtLocation == null) {
                                    myFleetAtLocation = Military.FleetHelper.FromFaction(this.Game, Faction, systemOfMine);
                                }

                                rec.Fleet = myFleetAtLocation;
                            } else {
                                if (myLeagueFleetAtLocation == null) {
                                    myLeagueFleetAtLocation = Military.FleetHelper.FromLeague(this.Game, Faction.League, systemOfMine, null);
                                }

                                rec.Fleet = myLeagueFleetAtLocation;
                            }

                            rec.OpponentFleet = Military.FleetHelper.FromLeague(this.Game, league, systemOfMine, null);
                        }

                        if (rec.Fleet != null && rec.OpponentFleet != null) {
                            this.OwnRecList.Add(rec);
                        }
                    }
                }

                foreach (var nearby in Faction.Get<FactionProximity>().NearbySystemList.Where(s => s.Faction != null)) {
                    var rec = new NearbyInfRec();

                    rec.StarSystem = nearby;

                    // The attacking side is always this faction's own fleet at the nearby system.
                    rec.Fleet = Military.FleetHelper.FromFaction(this.Game, Faction, nearby);

                    // The defender is the owner's sovereign fleet when it is outside this league.
                    // A master of this league defends with a league fleet built with this faction
                    // passed in. Any other fellow member defends with its own faction fleet.
                    if (nearby.Faction.League == null || nearby.Faction.League != Faction.League) {
                        rec.OpponentFleet = Military.FleetHelper.FromSovereign(this.Game, nearby.Faction, nearby);
                    } else if (nearby.Faction.IsMasterFaction()) {
                        rec.OpponentFleet = Military.FleetHelper.FromLeague(this.Game, Faction.League, nearby, Faction);
                    } else {
                        rec.OpponentFleet = Military.FleetHelper.FromFaction(this.Game, nearby.Faction, nearby);
                    }

                    if (rec.Fleet != null && rec.OpponentFleet != null) {
                        this.NearbyRecList.Add(rec);
                    }
                }
            }

            // Cleared on every path, including when the lists were left empty.
            IsDirty = false;
        }


        public void HandleEvent(Entity entity, FactionCapitalChangedEventArgs eventArgs) {
            FactionModified();
        }

        public void HandleEvent(Entity entity, SystemFactionChangedEventArgs eventArgs) {
            // Keeps the ruling-house subscription in step with ownership: dropped for a system
            // this faction lost, added for one it gained.
            if (eventArgs.PrevFaction == Faction) {
                eventArgs.StarSystem.Get<RulingHouseChangedEvent>().Unsubscribe(this);
            }
            if (eventArgs.NewFaction == Faction) {
                eventArgs.StarSystem.Get<RulingHouseChangedEvent>().Subscribe(this);
            }

            FactionModified();
        }

        public void HandleEvent(Entity entity, RulingHouseChangedEventArgs eventArgs) {
            FactionModified();
        }

        public void HandleEvent(Entity entity, NearbySystemsOfFactionChangedEventArgs eventArgs) {
            this.IsDirty = true;
        }

        public void HandleEvent(Entity entity, NearbyFactionsOfFactionChangedEventArgs eventArgs) {
            this.IsDirty = true;
        }
        public void HandleEvent(Entity entity, FactionLeagueChangedEventArgs eventArgs) {
            // Only leaving a league dirties the map; joining one does not.
            if (eventArgs.NewLeague == null) {
                this.IsDirty = true;
            }
        }
        public void HandleEvent(Entity entity, LegalLeaderChangedEventArgs eventArgs) {
            this.IsDirty = true;
        }

        /// <summary>
        /// The map is marked dirty locally first. A league member then informs its league's map. An
        /// unaligned faction instead dirties each nearby faction's map and that faction's league
        /// map, since their records hold fleets involving this faction.
        /// </summary>
        void FactionModified() {
            this.MarkDirtyLocal();

            if (Faction.League != null) {
                Faction.League.Get<LeagueCombatMap>().MemberFactionModified();
            } else {
                foreach (var proxFaction in Proximity.NearbyFactionList) {
                    proxFaction.Get<FactionCombatMap>().MarkDirtyLocal();
                    if (proxFaction.League != null) {
                        proxFaction.League.Get<LeagueCombatMap>().MarkDirtyLocal();
                    }
                }
            }
        }

        public override void MarkDirtyLocal() {
            base.MarkDirtyLocal();
        }
    }
}
