/*
 * Keeps cached proximity lists for every star system, faction and league. A system's nearby
 * systems come from the map traverser, and every other list is derived from those: factions and
 * leagues hold the nearby systems outside themselves, plus the factions and leagues that own them.
 * Each entity's lists are built in a fixed order (systems, then factions, then leagues) because
 * each list is read from the one before it, and factions and leagues read their member systems'
 * lists. Awake resolves the domains and creates the traverser and events, NewGameGenerated and
 * GameLoaded rebuild everything, and Start subscribes to the change events. Each handler then
 * rebuilds only the entities whose lists can change, in that same dependency order.
 */
using System.Collections.Generic;
using System.Linq;
using log4net;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Core.Events;
using Telmetra.StarDynasties.Engine.Simulation.Initialisation;
using Telmetra.StarDynasties.Engine.Simulation.Map;
using Telmetra.StarDynasties.Engine.Simulation.ProximitySys;
using Telmetra.StarDynasties.Engine.Simulation.ProximitySys.Components;
using Telmetra.StarDynasties.Engine.Simulation.ProximitySys.Events;
using Telmetra.StarDynasties.Engine.Utility;
using League = Telmetra.StarDynasties.Engine.Data.Entities.League;

namespace Telmetra.StarDynasties.Engine.ProximitySys
{
    /// <summary>
    /// The four subscriber interfaces match the HandleEvent overloads below, and nothing reaches
    /// those overloads until Start subscribes.
    /// </summary>
    [After(typeof (InitialisationDom))]
    internal class ProximityDom : Domain
        , IEntityEventSubscriber<StarSystemDepopulatedArgs>
        , IEntityEventSubscriber<StarSystemRepopulatedArgs>
        , IEntityEventSubscriber<SystemFactionChangedEventArgs>
        , IEntityEventSubscriber<FactionLeagueChangedEventArgs>
    {
        internal static readonly int MaxNearbyDistance = Parameters.GetInt("ProximitySys.MaxNearbyDistance");
        private static readonly ILog Log = LogManager.GetLogger(typeof (ProximityDom));

        /// <summary>
        /// Shared by every rebuild and filled into a list supplied by the caller. Its two flags are
        /// passed as (true, false) before population and as (false, true) on every later path.
        /// </summary>
        private GetNearbySystemsMapTraverser GetNearbySystemsTraverser;

        public NearbySystemsOfSystemChangedEvent NearbySystemsOfSystemChangedEvent { get; private set; }
        public NearbySystemsOfFactionChangedEvent NearbySystemsOfFactionChangedEvent { get; private set; }
        public NearbyFactionsOfFactionChangedEvent NearbyFactionsOfFactionChangedEvent { get; private set; }
        public NearbyLeaguesOfFactionChangedEvent NearbyLeaguesOfFactionChangedEvent { get; private set; }
        public NearbyFactionsOfLeagueChangedEvent NearbyFactionsOfLeagueChangedEvent { get; private set; }
        public NearbyLeaguesOfLeagueChangedEvent NearbyLeaguesOfLeagueChangedEvent { get; private set; }
        public NearbySystemsOfLeagueChangedEvent NearbySystemsOfLeagueChangedEvent { get; private set; }
        public FactionPoliticalProximity PoliticallyNearbyFactionsPossibleChangeEvent { get; private set; }

        private MapDom Map;
        private CoreDom CoreDom;

        // Helper Domain Implementation

        public override void Awake()
        {
            // Resolved here because Start subscribes through both references.
            Map = Game.Domains.Get<MapDom>();
            CoreDom = Game.Domains.Get<CoreDom>();

            // These are created here because, if any cache-regeneration code runs during this method, some domains
            // by default might not be Awoken, yet. And as some (eg: DiplomacyDom) tend to subscribe to this
            // and to cache-regeneration, we risk a domain being initialised without an Awoken subscriber domain.
            //
            // This is the (optimised, yet fragile) alternative to processing all Awakes, then updating the cache,
            // which therefore sends events to subscribers during its cache rebuild.

            NearbySystemsOfSystemChangedEvent = new NearbySystemsOfSystemChangedEvent();
            NearbySystemsOfFactionChangedEvent = new NearbySystemsOfFactionChangedEvent();
            NearbyFactionsOfFactionChangedEvent = new NearbyFactionsOfFactionChangedEvent();
            NearbyLeaguesOfFactionChangedEvent = new NearbyLeaguesOfFactionChangedEvent();
            NearbyFactionsOfLeagueChangedEvent = new NearbyFactionsOfLeagueChangedEvent();
            NearbyLeaguesOfLeagueChangedEvent = new NearbyLeaguesOfLeagueChangedEvent();
            NearbySystemsOfLeagueChangedEvent = new NearbySystemsOfLeagueChangedEvent();
            PoliticallyNearbyFactionsPossibleChangeEvent = new FactionPoliticalProximity();
            // The traverser is created only here, so the pre-population pass and every rebuild
            // path depend on Awake having run.
            GetNearbySystemsTraverser = new GetNearbySystemsMapTraverser();
        }

        public override void NewGameGenerated()
        {
            // A generated game and a loaded game go through the same full rebuild.
            RegenerateAllCaches();
        }

        public override void GameLoaded()
        {
            RegenerateAllCaches();
        }

        /// <summary>
        /// Three passes: all systems first, because faction and league lists read their member
        /// systems' NearbySystemList; then enabled factions; then enabled leagues. For each entity,
        /// the systems, factions and leagues lists are built in that order because each is read
        /// from the previous one. Disabled factions and leagues are skipped and keep whatever lists
        /// they already had.
        /// </summary>
        public void RegenerateAllCaches()
        {
            foreach (StarSystem starSystem in Game.Galaxy.AllStarSystemList)
            {
                RegenerateNearbySystemsCache(starSystem);
                RegenerateNearbyFactionsCache(starSystem);
                RegenerateNearbyLeaguesCache(starSystem);
            }

            foreach (Faction faction in Game.Galaxy.FactionList)
            {
                if (faction.IsEnabled)
                {
                    RegenerateNearbySystemsCache(faction);
                    RegenerateNearbyFactionsCache(faction);
                    RegenerateNearbyLeaguesCache(faction);
                }
            }

            foreach (League league in Game.Galaxy.LeagueList)
            {
                if (league.IsEnabled)
                {
                    RegenerateNearbySystemsCache(league);
                    RegenerateNearbyFactionsCache(league);
                    RegenerateNearbyLeaguesCache(league);
                }
            }
        }

        public override void Start()
        {
            // Subscribing here, after Awake has resolved Map and CoreDom and created the
            // traverser, means no handler runs before those exist.
            Map.StarSystemDepopulatedEvent.Subscribe(this);
            Map.StarSystemRepopulatedEvent.Subscribe(this);
            CoreDom.EdgeChanges.SystemFactionChangedEvent.Subscribe(this);
            CoreDom.EdgeChanges.FactionLeagueChangedEvent.Subscribe(this);
        }

        /// <summary>
        /// Returns true as soon as one system in house's domain has a system from otherHouse's
        /// domain in its cached NearbySystemList. For example, if the first domain holds S1 and
        /// S1's list contains S7 from the second domain, the result is true. It reads only the
        /// StarProximity caches, so it is as current as the last rebuild. Both using blocks return
        /// their pooled lists, including on the early return.
        /// </summary>
        internal bool AreDomainsBordering(House house, House otherHouse)
        {
            // Two domains border when a system of one is nearby to a system of the other.
            var coreDom = Game.Domains.Get<CoreDom>();
            using (var systemList = coreDom.Traversal.GetSystems(house.GetDomain()))
            using (var otherSystemList = coreDom.Traversal.GetSystems(otherHouse.GetDomain()))
            {
                for (int i = 0; i < systemList.Count; i++)
                {
                    if (systemList[i].Get<StarProximity>().NearbySystemList.Any(s => otherSystemList.Contains(s)))
                        return true;
                }
            }
            return false;
        }

        internal void CalculateProximityForAllSystemsBeforePopulation()
        {
            // One pooled list is shared by all systems and cleared after each one, so every
            // traverser call starts from an empty list and no system receives an earlier system's
            // neighbours.
            using (var systemList = PooledList<StarSystem>.Get(64))
            {
                // This has to happen before systems/factions are populated.
                // Each system should be completely alone at present anyway.

                IList<StarSystem> starSystemList = Game.Galaxy.AllStarSystemList;
                for (int i = 0; i < starSystemList.Count; i++)
                {
                    StarSystem starSystem = starSystemList[i];
                    GetNearbySystemsTraverser.GetNearbySystemList(starSystem, true, false, systemList);
                    starSystem.Get<StarProximity>().ClearAndCopyNearbySystems(systemList);
                    systemList.Clear();
                }
            }
        }

        // IEntityEventListener Implementation

        public void HandleEvent(Entity entity, StarSystemDepopulatedArgs eventArgs)
        {
            // A former owner that is no longer enabled is passed as null. Only the factions found
            // in range are then rebuilt, and the steps for the extra owner are skipped.
            RebuildEntireCacheAround(eventArgs.StarSystem, eventArgs.Faction.IsEnabled ? eventArgs.Faction : null);
        }

        public void HandleEvent(Entity entity, StarSystemRepopulatedArgs eventArgs)
        {
            // The new owner is always passed, so it is rebuilt even when it owns no other system
            // within range.
            RebuildEntireCacheAround(eventArgs.StarSystem, eventArgs.Faction);
        }

        /// <summary>
        /// Rebuilds every system within range plus the changed system, then every faction and
        /// league that owns one of those systems, then alsoUpdateThisFaction and its league. The
        /// extra faction and its league are filtered out of the range-based passes and rebuilt once
        /// afterwards. This also covers an owner that has just lost its only system nearby. Systems
        /// come first because the faction and league rebuilds read their lists.
        /// </summary>
        private void RebuildEntireCacheAround(StarSystem starSystem, Faction alsoUpdateThisFaction)
        {
            // This will, however, miss any leagues that are nearby, but only via this di.. leaving his system.
            using (var starSystemRangeList = PooledList<StarSystem>.Get(64))
            {
                GetNearbySystemsTraverser.GetNearbySystemList(starSystem, false, true, starSystemRangeList);
                // The above stops once out of range, so will not actually update ourselves. Apologies.
                // This would mean we couldn't possibly update our own cache. Ergo, do it:
                starSystemRangeList.Add(starSystem);

                // All of these might've changed
                for (int i = 0; i < starSystemRangeList.Count; i++)
                {
                    // Each system's three lists are rebuilt in order: nearby systems, then the
                    // factions owning those, then the leagues of those factions.
                    RegenerateNearbySystemsCache(starSystemRangeList[i]);
                    RegenerateNearbyFactionsCache(starSystemRangeList[i]);
                    RegenerateNearbyLeaguesCache(starSystemRangeList[i]);
                }

                // Then we need to update all the systems in our nearby factions
                foreach (
                    Faction nearbyFaction in
                        starSystemRangeList.Where(s => s.Faction != null && s.Faction != alsoUpdateThisFaction)
                            .Select(s => s.Faction)
                            .Distinct())
                {
                    // Distinct keeps this to one rebuild per faction, however many systems in
                    // range it owns.
                    RegenerateNearbySystemsCache(nearbyFaction);
                    RegenerateNearbyFactionsCache(nearbyFaction);
                    RegenerateNearbyLeaguesCache(nearbyFaction);
                }

                if (alsoUpdateThisFaction != null)
                {
                    RegenerateNearbySystemsCache(alsoUpdateThisFaction);
                    RegenerateNearbyFactionsCache(alsoUpdateThisFaction);
                    RegenerateNearbyLeaguesCache(alsoUpdateThisFaction);
                }

                // Then we need to update all the nearby leagues
                foreach (
                    League nearbyLeague in
                        starSystemRangeList.Where(
                            s => s.Faction != null && s.Faction.League != null &&
                                 (alsoUpdateThisFaction == null || s.Faction.League != alsoUpdateThisFaction.League))
                            .Select(s => s.Faction.League)
                            .Distinct())
                {
                    // When alsoUpdateThisFaction is null, every league in range is included here;
                    // otherwise its league is left to the block below.
                    RegenerateNearbySystemsCache(nearbyLeague);
                    RegenerateNearbyFactionsCache(nearbyLeague);
                    RegenerateNearbyLeaguesCache(nearbyLeague);
                }

                if (alsoUpdateThisFaction != null && alsoUpdateThisFaction.League != null)
                {
                    RegenerateNearbySystemsCache(alsoUpdateThisFaction.League);
                    RegenerateNearbyFactionsCache(alsoUpdateThisFaction.League);
                    RegenerateNearbyLeaguesCache(alsoUpdateThisFaction.League);
                }
            }
        }

        /// <summary>
        /// The system's own NearbySystemList is left unchanged; only the lists derived from
        /// ownership are refreshed. The order is: the owner-derived lists of this system and its
        /// neighbours; then the nearby-systems lists of the old and new owners and their leagues;
        /// then their faction and league lists; and last, the other leagues collected from
        /// neighbouring factions.
        /// </summary>
        public void HandleEvent(Entity entity, SystemFactionChangedEventArgs eventArgs)
        {
            // Definitely update our nearby factions cache, also the ones that might've changed if we or our nearby systems just changed owners
            RegenerateNearbyFactionsCache(eventArgs.StarSystem);
            // Definitely update our nearby leagues cache
            //  .. but only if our league changed (eg: we became independent, which therfore should make both leagues redo cache)
            //  .. or if our owner changed (and has a new league)
            RegenerateNearbyLeaguesCache(eventArgs.StarSystem);

            // All of our nearby systems might need their nearby faction and league caches regenerated.
            foreach (StarSystem nearbySystem in eventArgs.StarSystem.Get<StarProximity>().NearbySystemList)
            {
                // Each neighbour's faction list includes this system's owner, so it must drop the
                // previous owner and pick up the new one.
                RegenerateNearbyFactionsCache(nearbySystem);
                RegenerateNearbyLeaguesCache(nearbySystem);
            }

            // We might've nuked the other cache (eg: we didn't update the nearby systems, so their cache is same)
            if (eventArgs.PrevFaction != null)
            {
                // Faction and league nearby-systems lists exclude their own systems, so this
                // system moves between the old side and the new side. These lists are rebuilt
                // before the faction and league lists that read them.
                RegenerateNearbySystemsCache(eventArgs.PrevFaction);
                if (eventArgs.PrevFaction.League != null)
                {
                    RegenerateNearbySystemsCache(eventArgs.PrevFaction.League);
                }
            }
            if (eventArgs.NewFaction != null)
            {
                RegenerateNearbySystemsCache(eventArgs.NewFaction);
                if (eventArgs.NewFaction.League != null)
                {
                    RegenerateNearbySystemsCache(eventArgs.NewFaction.League);
                }
            }

            // Also, our nearby factions might need a nearby league refresh
            League prevLeague = eventArgs.PrevFaction == null ? null : eventArgs.PrevFaction.League;
            // Each is null when its faction is null or has no league, and comparing the two tells
            // whether the system changed league.
            League newLeague = eventArgs.NewFaction == null ? null : eventArgs.NewFaction.League;
            // Another special action is where a league has gone into nearby range (again) or out of it due to a system set change
            // We should always regen when we leave or enter a league.
            var leaguesSeenEarlier = new List<League>();
            foreach (Faction nearbyFaction in eventArgs.StarSystem.Get<StarProximity>().NearbyFactionList)
            {
                // The old and new owners are skipped here because they are rebuilt in full below.
                // This loop reads the system's NearbyFactionList, which was refreshed at the top
                // of the handler.
                if (nearbyFaction != eventArgs.PrevFaction && nearbyFaction != eventArgs.NewFaction)
                {
                    RegenerateNearbyFactionsCache(nearbyFaction);

                    // If we both just joined, left, or have/had a league, it'll have updated it on its own already
                    // (But it may currently not exist. The event only exists retrospectively. Ergo, it will do itself later!)
                    if (prevLeague != newLeague)
                    {
                        RegenerateNearbyLeaguesCache(nearbyFaction);
                    }
                    // Collects each neighbouring faction's league once, provided it is neither the
                    // old nor the new owner's league, since those two are rebuilt just below.
                    // Example: with neighbours in leagues L1 and L2, and the system moving from a
                    // faction in L1 to one without a league, L1 fails the test and only L2 is
                    // collected.
                    if (nearbyFaction.League != null &&
                        (eventArgs.PrevFaction == null || eventArgs.PrevFaction.League == null ||
                         nearbyFaction.League != eventArgs.PrevFaction.League) && (eventArgs.NewFaction == null ||
                                                                                   eventArgs.NewFaction.League == null ||
                                                                                   nearbyFaction.League !=
                                                                                   eventArgs.NewFaction.League) &&
                        !leaguesSeenEarlier.Contains(nearbyFaction.League))
                    {
                        leaguesSeenEarlier.Add(nearbyFaction.League);
                    }
                }
            }
            // Leagues are the same as their earlier faction members
            if (eventArgs.PrevFaction != null)
            {
                // These run after the nearby-systems lists above, which they read.
                RegenerateNearbyFactionsCache(eventArgs.PrevFaction);
                RegenerateNearbyLeaguesCache(eventArgs.PrevFaction);
                if (eventArgs.PrevFaction.League != null)
                {
                    RegenerateNearbyFactionsCache(eventArgs.PrevFaction.League);
                    RegenerateNearbyLeaguesCache(eventArgs.PrevFaction.League);
                }
            }
            if (eventArgs.NewFaction != null)
            {
                RegenerateNearbyFactionsCache(eventArgs.NewFaction);
                RegenerateNearbyLeaguesCache(eventArgs.NewFaction);
                if (eventArgs.NewFaction.League != null)
                {
                    RegenerateNearbyFactionsCache(eventArgs.NewFaction.League);
                    RegenerateNearbyLeaguesCache(eventArgs.NewFaction.League);
                }
            }
            // The collected leagues rebuild their faction and league lists, which read the current
            // owner and league of each of their nearby systems.
            foreach (League nearbyLeague in leaguesSeenEarlier)
            {
                RegenerateNearbyFactionsCache(nearbyLeague);
                RegenerateNearbyLeaguesCache(nearbyLeague);
            }
        }

        /// <summary>
        /// Each league's set of member systems changes, so the old and new leagues rebuild their
        /// nearby-systems and factions lists first, and their league lists are left to the end of
        /// the handler. Nothing here changes which faction owns a system, so no system's
        /// nearby-systems or factions list is rebuilt.
        /// </summary>
        public void HandleEvent(Entity entity, FactionLeagueChangedEventArgs eventArgs)
        {
            if (eventArgs.PrevLeague != null)
            {
                RegenerateNearbySystemsCache(eventArgs.PrevLeague);
                RegenerateNearbyFactionsCache(eventArgs.PrevLeague);
            }
            if (eventArgs.NewLeague != null)
            {
                RegenerateNearbySystemsCache(eventArgs.NewLeague);
                RegenerateNearbyFactionsCache(eventArgs.NewLeague);
            }

            // Update our nearby leagues cache
            foreach (StarSystem system in eventArgs.Faction.SystemList)
            {
                // A system's league list is read from its nearby factions, which can include this
                // faction through its own neighbouring systems, so each of its systems is
                // refreshed along with the faction.
                RegenerateNearbyLeaguesCache(system);
            }
            RegenerateNearbyLeaguesCache(eventArgs.Faction);

            // Update all nearby leagues cache. Fortunately, as only one league changed, they all have the same end state as this one.
            foreach (
                Faction nearbyFaction in eventArgs.Faction.Get<FactionProximity>().NearbyFactionList
                )
            {
                // Every nearby faction and its systems may list this faction's league, so their
                // league lists are refreshed as well.
                foreach (StarSystem system in nearbyFaction.SystemList)
                {
                    RegenerateNearbyLeaguesCache(system);
                }
                RegenerateNearbyLeaguesCache(nearbyFaction);
            }

            // We might've nuked the other cache (eg: we didn't update the nearby systems, so their cache is same)
            foreach (League nearbyLeague in eventArgs.Faction.Get<FactionProximity>().NearbyFactionList.Select(f=>f.League).Distinct())
            {
                // Select yields null for factions without a league, hence the null check. The old
                // and new leagues are excluded because the blocks below finish them.
                if (nearbyLeague != null && nearbyLeague != eventArgs.PrevLeague && nearbyLeague != eventArgs.NewLeague)
                {
                    RegenerateNearbyFactionsCache(nearbyLeague);
                    RegenerateNearbyLeaguesCache(nearbyLeague);
                }
            }

            // And regen both of us, if we are a league and not just a union
            if (eventArgs.PrevLeague != null)
            {
                // These come last because they read the nearby-systems lists rebuilt at the start
                // of the handler.
                RegenerateNearbyLeaguesCache(eventArgs.PrevLeague);
            }
            if (eventArgs.NewLeague != null)
            {
                RegenerateNearbyLeaguesCache(eventArgs.NewLeague);
            }
        }

        // Pure Cache Regeneration Code

        private void RegenerateNearbySystemsCache(StarSystem starSystem)
        {
            // The only rebuild that queries the map; every other list in this class is derived
            // from these.
            using (var systemList = PooledList<StarSystem>.Get(64))
            {
                GetNearbySystemsTraverser.GetNearbySystemList(starSystem, false, true, systemList);
                starSystem.Get<StarProximity>().ClearAndCopyNearbySystems(systemList);
            }
        }

        /// <summary>
        /// Collects the owners of the nearby systems, each once and in first-seen order: the hash
        /// set rejects repeats while the list keeps the order. Example: neighbours owned by F1,
        /// none, F2 and F1 give [F1, F2].
        /// </summary>
        private void RegenerateNearbyFactionsCache(StarSystem starSystem)
        {
            StarProximity prox = starSystem.Get<StarProximity>();

            using (var seenFactions = PooledHashSet<Faction>.Get())
            {
                using (var alreadySent = PooledList<Faction>.Get(4))
                {
                    foreach (
                        Faction nearbyFaction in
                            prox.NearbySystemList.Where(s => s.Faction != null).Select(s => s.Faction))
                    {
                        if (seenFactions.Add(nearbyFaction))
                        {
                            alreadySent.Add(nearbyFaction);
                        }
                    }
                    prox.ClearAndCopyNearbyFactions(alreadySent);
                }
            }
        }

        /// <summary>
        /// Reads the system's NearbyFactionList, so RegenerateNearbyFactionsCache for the same
        /// system must run first for the result to be current. Factions without a league are
        /// skipped, and each league is listed once.
        /// </summary>
        private void RegenerateNearbyLeaguesCache(StarSystem starSystem)
        {
            StarProximity prox = starSystem.Get<StarProximity>();

            using (var seenLeagues = PooledHashSet<League>.Get())
            {
                using (var alreadySent = PooledList<League>.Get(32))
                {
                    foreach (
                        League nearbyLeague in
                            prox.NearbyFactionList.Where(f => f.League != null).Select(f => f.League))
                    {
                        if (seenLeagues.Add(nearbyLeague))
                        {
                            alreadySent.Add(nearbyLeague);
                        }
                    }
                    prox.ClearAndCopyNearbyLeagues(alreadySent);
                }
            }
        }

        /// <summary>
        /// Takes the union of the member systems' neighbours, each listed once, leaving out systems
        /// this faction owns. Example: the faction owns A and B, A is near B and C, and B is near
        /// A, C and D; the result is [C, D].
        /// </summary>
        private void RegenerateNearbySystemsCache(Faction faction)
        {
            FactionProximity prox = faction.Get<FactionProximity>();

            using (var seenSystems = PooledHashSet<StarSystem>.Get())
            {
                using (var alreadySent = PooledList<StarSystem>.Get(128))
                {
                    foreach (StarSystem system in faction.SystemList)
                    {
                        foreach (StarSystem nearbySystem in system.Get<StarProximity>().NearbySystemList)
                        {
                            if (nearbySystem.Faction != faction && seenSystems.Add(nearbySystem))
                            {
                                alreadySent.Add(nearbySystem);
                            }
                        }
                    }
                    prox.ClearAndCopyNearbySystems(alreadySent);
                }
            }
        }

        /// <summary>
        /// Because NearbySystemList excludes the faction's own systems, the faction never lists
        /// itself; unowned systems are skipped.
        /// </summary>
        private void RegenerateNearbyFactionsCache(Faction faction)
        {
            FactionProximity prox = faction.Get<FactionProximity>();

            using (var seenFactions = PooledHashSet<Faction>.Get())
            {
                using (var alreadySent = PooledList<Faction>.Get(64))
                {
                    foreach (StarSystem system in prox.NearbySystemList)
                    {
                        Faction nearbyFaction = system.Faction;
                        if (nearbyFaction != null && seenFactions.Add(nearbyFaction))
                        {
                            alreadySent.Add(nearbyFaction);
                        }
                    }
                    prox.ClearAndCopyNearbyFactions(alreadySent);
                }
            }
        }

        /// <summary>
        /// No league is excluded, so the faction's own league appears whenever a nearby faction
        /// belongs to it.
        /// </summary>
        private void RegenerateNearbyLeaguesCache(Faction faction)
        {
            FactionProximity prox = faction.Get<FactionProximity>();

            using (var seenLeagues = PooledHashSet<League>.Get())
            {
                using (var alreadySent = PooledList<League>.Get(32))
                {
                    foreach (League nearbyLeague in prox.NearbyFactionList.Where(f => f.League != null).Select(f => f.League))
                    {
                        if (seenLeagues.Add(nearbyLeague))
                        {
                            alreadySent.Add(nearbyLeague);
                        }
                    }
                    prox.ClearAndCopyNearbyLeagues(alreadySent);
                }
            }
        }

        /// <summary>
        /// Collects the neighbours of every member faction's systems, each once, keeping only
        /// systems that are unowned or whose owner's League is not this league.
        /// </summary>
        private void RegenerateNearbySystemsCache(League league)
        {
            LeagueProximity prox = league.Get<LeagueProximity>();

            using (var seenSystems = PooledHashSet<StarSystem>.Get())
            {
                using (var alreadySent = PooledList<StarSystem>.Get(256))
                {
                    foreach (Faction faction in league.FactionList)
                    {
                        foreach (StarSystem system in faction.SystemList)
                        {
                            foreach (StarSystem nearbySystem in system.Get<StarProximity>().NearbySystemList)
                            {
                                if ((nearbySystem.Faction == null || nearbySystem.Faction.League != league) &&
                                    seenSystems.Add(nearbySystem))
                                {
                                    alreadySent.Add(nearbySystem);
                                }
                            }
                        }
                    }
                    prox.ClearAndCopyNearbySystems(alreadySent);
                }
            }
        }

        /// <summary>
        /// Collects the owners of the league's nearby systems, each once, skipping unowned systems
        /// and owners whose League is this league.
        /// </summary>
        private void RegenerateNearbyFactionsCache(League league)
        {
            LeagueProximity prox = league.Get<LeagueProximity>();

            using (var seenFactions = PooledHashSet<Faction>.Get())
            {
                using (var alreadySent = PooledList<Faction>.Get(64))
                {
                    foreach (StarSystem nearbySystem in prox.NearbySystemList)
                    {
                        if (nearbySystem.Faction != null)
                        {
                            if (nearbySystem.Faction.League == null || nearbySystem.Faction.League != league)
                            {
                                if (seenFactions.Add(nearbySystem.Faction))
                                {
                                    alreadySent.Add(nearbySystem.Faction);
                                }
                            }
                        }
                    }
                    prox.ClearAndCopyNearbyFactions(alreadySent);
                }
            }
        }

        /// <summary>
        /// Reads NearbySystemList directly rather than NearbyFactionList, so it depends only on
        /// RegenerateNearbySystemsCache for the same league. This league is never listed, and other
        /// leagues appear once each.
        /// </summary>
        private void RegenerateNearbyLeaguesCache(League league)
        {
            LeagueProximity prox = league.Get<LeagueProximity>();

            using (var seenLeagues = PooledHashSet<League>.Get())
            {
                using (var alreadySent = PooledList<League>.Get(64))
                {
                    foreach (StarSystem nearbySystem in prox.NearbySystemList)
                    {
                        if (nearbySystem.Faction != null && nearbySystem.Faction.League != null &&
                            nearbySystem.Faction.League != league)
                        {
                            if (seenLeagues.Add(nearbySystem.Faction.League))
                            {
                                alreadySent.Add(nearbySystem.Faction.League);
                            }
                        }
                    }
                    prox.ClearAndCopyNearbyLeagues(alreadySent);
                }
            }
        }
    }
}
