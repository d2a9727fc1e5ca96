/*
 * Tracks, for one faction, which star systems, factions and leagues are nearby, keeping each as a
 * list for ordered, indexed reads and a hash set for fast membership tests. The three ClearAndCopy
 * methods replace a list/set pair from a caller-supplied list, and only when the contents differ,
 * then publish a change event on the faction and another on the proximity domain. OnAttach caches
 * the domains and events and builds three masked views. Those views derive the same three
 * collections from the core domain's masked traversal. IntegrityCheck confirms that every tracked
 * neighbour reports this faction as nearby too, so OnAttach must run before any other member here
 * is used.
 */
using System.Collections;
using System.Collections.Generic;
using log4net;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.ProximitySys;
using Telmetra.StarDynasties.Engine.Simulation.ProximitySys.Components;
using Telmetra.StarDynasties.Engine.Simulation.ProximitySys.Events;
using Telmetra.StarDynasties.Engine.Utility;
using Telmetra.StarDynasties.Engine.Simulation.Negotiation.Utility;

namespace Telmetra.StarDynasties.Engine.ProximitySys
{
    [AttachOnEnable(typeof(Faction), false)]
    [DetachOnDisable(true)]
    class FactionProximity : FactionComponent, IProximityChecker, IIntegrityChecker
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(FactionProximity));

        /// <summary>
        /// Holds the same systems as _NearbySystemList so IsNearbyTo and ContainsUnmasked avoid a
        /// linear scan; ClearAndCopyNearbySystems rebuilds both together.
        /// </summary>
        private readonly HashSet<StarSystem> NearbySystemSet = new HashSet<StarSystem>();
        private readonly PooledEnumeratorList<StarSystem> _NearbySystemList = new PooledEnumeratorList<StarSystem>();
        public IList<StarSystem> NearbySystemList
        {
            get { return _NearbySystemList.AsReadOnly(); }
        }

        private readonly HashSet<Faction> NearbyFactionSet = new HashSet<Faction>();
        private readonly PooledEnumeratorList<Faction> _NearbyFactionList = new PooledEnumeratorList<Faction>(32);
        public IList<Faction> NearbyFactionList
        {
            get { return _NearbyFactionList.AsReadOnly(); }
        }

        private readonly HashSet<League> NearbyLeagueSet = new HashSet<League>();
        private readonly PooledEnumeratorList<League> _NearbyLeagueList = new PooledEnumeratorList<League>(32);
        public IList<League> NearbyLeagueList
        {
            get { return _NearbyLeagueList.AsReadOnly(); }
        }


        /// <summary>
        /// Per-faction change events, fetched once in OnAttach and published by the ClearAndCopy
        /// methods alongside the matching events on the proximity domain.
        /// </summary>
        private NearbySystemsOfFactionChangedEvent NearbySystemsOfFactionChangedEvent;
        private NearbyFactionsOfFactionChangedEvent NearbyFactionsOfFactionChangedEvent;
        private NearbyLeaguesOfFactionChangedEvent NearbyLeaguesOfFactionChangedEvent;
        private CoreDom CoreDom;
        private ProximityDom Proximity;

        /// <summary>
        /// Assigned in OnAttach and null before it, so the IsNearbyToMasked methods need the
        /// component to be attached first.
        /// </summary>
        public IList<StarSystem> MaskedNearbySystemList { get; private set; }
        public IList<Faction> MaskedNearbyFactionList { get; private set; }
        public IList<League> MaskedNearbyLeagueList { get; private set; }

        /// <summary>
        /// Masked view of nearby systems: the Unmasked overrides read this faction's own list and
        /// set, while Fill builds the list from the masked data.
        /// </summary>
        class MaskedNearbySystems : MaskedNearby<StarSystem>
        {
            private readonly FactionProximity FactionProximity;

            protected override int CountUnmasked
            {
                get { return FactionProximity._NearbySystemList.Count; }
            }

            public MaskedNearbySystems(Game game, FactionProximity factionProximity)
                : base(game)
            {
                FactionProximity = factionProximity;
            }

            protected override void Fill(IList<StarSystem> maskedList)
            {
                // If the faction has no FactionCore, Fill adds nothing and the masked list stays
                // empty.
                var factionCore = FactionProximity.Faction.Get<FactionCore>();
                if (factionCore != null)
                    for (var iSys = 0; iSys < factionCore.MaskedSytemList.Count; iSys++)
                    {
                        var proximity = factionCore.MaskedSytemList[iSys].Get<StarProximity>();
                        if (proximity == null) continue;
                        for (var iNearby = 0; iNearby < proximity.MaskedNearbySystemList.Count; iNearby++)
                        {
                            var nearbySystem = proximity.MaskedNearbySystemList[iNearby];
                            // Skips systems that the masked traversal assigns to this faction, and
                            // skips duplicates through a linear Contains. Example: the faction
                            // owns A and B, A is near B and C, and B is near C and D; the result
                            // is C, D, since B is its own and C is added once.
                            if (CoreDom.MaskedTraversal.GetFaction(nearbySystem) != FactionProximity.Faction
                                && !maskedList.Contains(nearbySystem))
                            {
                                maskedList.Add(nearbySystem);
                            }
                        }
                    }
            }

            protected override StarSystem GetValueUnmasked(int index)
            {
                return FactionProximity._NearbySystemList[index];
            }

            protected override bool ContainsUnmasked(StarSystem item)
            {
                return FactionProximity.NearbySystemSet.Contains(item);
            }
        }
        /// <summary>
        /// Masked view of nearby factions, built from the same walk as MaskedNearbySystems but
        /// collecting each nearby system's owner.
        /// </summary>
        class MaskedNearbyFactions : MaskedNearby<Faction>
        {
            private readonly FactionProximity FactionProximity;

            protected override int CountUnmasked
            {
                get { return FactionProximity._NearbyFactionList.Count; }
            }

            public MaskedNearbyFactions(Game game, FactionProximity factionProximity)
                : base(game)
            {
                FactionProximity = factionProximity;
            }

            protected override void Fill(IList<Faction> maskedList)
            {
                var factionCore = FactionProximity.Faction.Get<FactionCore>();
                if (factionCore != null)
                    for (var iSys = 0; iSys < factionCore.MaskedSytemList.Count; iSys++)
                    {
                        var proximity = factionCore.MaskedSytemList[iSys].Get<StarProximity>();
                        if (proximity == null) continue;
                        for (var iNearby = 0; iNearby < proximity.MaskedNearbySystemList.Count; iNearby++)
                        {
                            var nearbySystem = proximity.MaskedNearbySystemList[iNearby];
                            var nearbyFaction = CoreDom.MaskedTraversal.GetFaction(nearbySystem);
                            // Several nearby systems can share one owner, so Contains keeps one
                            // entry per faction. In the A/B example, if C and D both belong to
                            // faction X, the list holds X once.
                            if (nearbyFaction != FactionProximity.Faction && !maskedList.Contains(nearbyFaction))
                            {
                                maskedList.Add(nearbyFaction);
                            }
                        }
                    }
            }

            protected override Faction GetValueUnmasked(int index)
            {
                return FactionProximity._NearbyFactionList[index];
            }

            protected override bool ContainsUnmasked(Faction item)
            {
                return FactionProximity.NearbyFactionSet.Contains(item);
            }
        }
        /// <summary>
        /// Masked view of nearby leagues; unlike the other two, it gets the faction's systems from
        /// the masked traversal rather than from FactionCore.
        /// </summary>
        class MaskedNearbyLeagues : MaskedNearby<League>
        {
            private readonly FactionProximity FactionProximity;

            protected override int CountUnmasked
            {
                get { return FactionProximity._NearbyLeagueList.Count; }
            }

            public MaskedNearbyLeagues(Game game, FactionProximity factionProximity)
                : base(game)
            {
                FactionProximity = factionProximity;
            }

            protected override void Fill(IList<League> maskedList)
            {
                // Fill does not exclude the faction's own league, so that league is listed
                // whenever any nearby system maps to it.
                var systems = CoreDom.MaskedTraversal.GetSystems(FactionProximity.Faction);
                for (var iSys = 0; iSys < systems.Count; iSys++)
                {
                    var proximity = systems[iSys].Get<StarProximity>();
                    if (proximity == null) continue;
                    for (var iNearby = 0; iNearby < proximity.MaskedNearbySystemList.Count; iNearby++)
                    {
                        var nearbySystem = proximity.MaskedNearbySystemList[iNearby];
                        var nearbyLeague = CoreDom.MaskedTraversal.GetLeague(nearbySystem);
                        if (!maskedList.Contains(nearbyLeague))
                        {
                            maskedList.Add(nearbyLeague);
                        }
                    }
                }
            }

            protected override League GetValueUnmasked(int index)
            {
                return FactionProximity._NearbyLeagueList[index];
            }

            protected override bool ContainsUnmasked(League item)
            {
                return FactionProximity.NearbyLeagueSet.Contains(item);
            }
        }

        /// <summary>
        /// Must run before the ClearAndCopy methods, which publish through the cached events and
        /// the Proximity domain.
        /// </summary>
        public override void OnAttach()
        {
            CoreDom = Game.Domains.Get<CoreDom>();
            Proximity = Game.Domains.Get<ProximityDom>();
            NearbySystemsOfFactionChangedEvent = Faction.Get<NearbySystemsOfFactionChangedEvent>();
            NearbyFactionsOfFactionChangedEvent = Faction.Get<NearbyFactionsOfFactionChangedEvent>();
            NearbyLeaguesOfFactionChangedEvent = Faction.Get<NearbyLeaguesOfFactionChangedEvent>();
            MaskedNearbySystemList = new MaskedNearbySystems(Game, this);
            MaskedNearbyFactionList = new MaskedNearbyFactions(Game, this);
            MaskedNearbyLeagueList = new MaskedNearbyLeagues(Game, this);
        }

        /// <summary>
        /// Adds one failure per broken rule and does not stop at the first, so a report can list
        /// many problems for this faction.
        /// </summary>
        public void IntegrityCheck(IntegrityReport report)
        {
            foreach (var system in _NearbySystemList)
            {
                // Proximity must be mutual: every tracked system's StarProximity has to list this
                // faction as nearby.
                if (!system.Get<StarProximity>().IsNearbyTo(Faction))
                {
                    report.AddFailure(Faction + " is tracking " + system + " as nearby, but the latter doesn't");
                }
            }
            // A disabled faction is reported without checking reciprocity, because the else branch
            // only runs for enabled factions.
            foreach (var faction in NearbyFactionSet)
            {
                if (!faction.IsEnabled)
                {
                    report.AddFailure(Faction + " is tracking " + faction + " as nearby when the latter is disabled");
                }
                else if (!faction.Get<FactionProximity>().IsNearbyTo(Faction))
                {
                    report.AddFailure(Faction + " is tracking " + faction + " as nearby but the latter doesn't");
                }
                // A nearby faction's league must also be in the league set; factions without a
                // league are exempt.
                if (faction.League != null && !NearbyLeagueSet.Contains(faction.League))
                {
                    report.AddFailure(Faction + " is tracking " + faction +
                        " as nearby, but not its league (" + faction.League + ")");
                }
            }
            foreach (var league in NearbyLeagueSet)
            {
                // The faction's own league is left out of the enabled and reciprocity checks.
                if (league == Faction.League)
                    continue;
                if (!league.IsEnabled)
                {
                    report.AddFailure(Faction + " is tracking " + league + " as nearby when the latter is disabled");
                }
                else if (!league.Get<LeagueProximity>().IsNearbyTo(Faction))
                {
                    report.AddFailure(Faction + " is tracking " + league + " as nearby but the latter doesn't");
                }
            }
        }

        /// <summary>
        /// HasSameContents makes an unchanged input a no-op, so no event is published and nothing
        /// is logged.
        /// </summary>
        public void ClearAndCopyNearbySystems(IList<StarSystem> nearbySystemList)
        {
            if (!_NearbySystemList.HasSameContents(nearbySystemList))
            {
                // The added and removed sets are computed with Except against the old set, and
                // only when debug logging is on, because building them costs extra work.
                if (Log.IsDebugEnabled) Log.Debug("F:" + Faction + " is now nearby to (" + nearbySystemList.ToSeriesSentencePart() +
                    ") added:[" + System.Linq.Enumerable.Except(nearbySystemList, NearbySystemSet).ToSeriesSentencePart()
                    + "] removed:[" + System.Linq.Enumerable.Except(NearbySystemSet, nearbySystemList).ToSeriesSentencePart() + "]");
                // Both collections are cleared and then refilled in input order so they stay in
                // step. A duplicate in the input appears twice in the list but once in the set.
                _NearbySystemList.Clear();
                NearbySystemSet.Clear();
                for (var iNearby = 0; iNearby < nearbySystemList.Count; iNearby++)
                {
                    _NearbySystemList.Add(nearbySystemList[iNearby]);
                    NearbySystemSet.Add(nearbySystemList[iNearby]);
                }
                // raise events
                var eventArgs = new NearbySystemsOfFactionChangedEventArgs(Faction, nearbySystemList);
                // The faction-level event is published before the domain-wide one, so faction
                // subscribers see the change first.
                NearbySystemsOfFactionChangedEvent.Publish(eventArgs);
                Proximity.NearbySystemsOfFactionChangedEvent.Publish(eventArgs);
            }
        }

        /// <summary>
        /// Works the same way as ClearAndCopyNearbySystems, for the faction list and set and their
        /// events.
        /// </summary>
        public void ClearAndCopyNearbyFactions(IList<Faction> nearbyFactionList)
        {
            if (!_NearbyFactionList.HasSameContents(nearbyFactionList))
            {
                if (Log.IsDebugEnabled) Log.Debug("F:" + Faction + " is now nearby to F (" + nearbyFactionList.ToSeriesSentencePart() +
                    ") added:[" + System.Linq.Enumerable.Except(nearbyFactionList, NearbyFactionSet).ToSeriesSentencePart()
                    + "] removed:[" + System.Linq.Enumerable.Except(NearbyFactionSet, nearbyFactionList).ToSeriesSentencePart() + "]");
                _NearbyFactionList.Clear();
                NearbyFactionSet.Clear();
                for (var iNearby = 0; iNearby < nearbyFactionList.Count; iNearby++)
                {
                    _NearbyFactionList.Add(nearbyFactionList[iNearby]);
                    NearbyFactionSet.Add(nearbyFactionList[iNearby]);
                }
                // raise events
                var eventArgs = new NearbyFactionsOfFactionChangedEventArgs(Faction, nearbyFactionList);
                NearbyFactionsOfFactionChangedEvent.Publish(eventArgs);
                Proximity.NearbyFactionsOfFactionChangedEvent.Publish(eventArgs);
            }
        }
        /// <summary>
        /// Works the same way as ClearAndCopyNearbySystems, for the league list and set and their
        /// events.
        /// </summary>
        public void ClearAndCopyNearbyLeagues(IList<League> nearbyLeagueList)
        {
            if (!_NearbyLeagueList.HasSameContents(nearbyLeagueList))
            {
                if (Log.IsDebugEnabled) Log.Debug("F:" + Faction + " is now nearby to L (" + nearbyLeagueList.ToSeriesSentencePart() +
                    ") added:[" + System.Linq.Enumerable.Except(nearbyLeagueList, NearbyLeagueSet).ToSeriesSentencePart()
                    + "] removed:[" + System.Linq.Enumerable.Except(NearbyLeagueSet, nearbyLeagueList).ToSeriesSentencePart() + "]");
                _NearbyLeagueList.Clear();
                NearbyLeagueSet.Clear();
                for (var iNearby = 0; iNearby < nearbyLeagueList.Count; iNearby++)
                {
                    _NearbyLeagueList.Add(nearbyLeagueList[iNearby]);
                    NearbyLeagueSet.Add(nearbyLeagueList[iNearby]);
                }
                // raise events
                var eventArgs = new NearbyLeaguesOfFactionChangedEventArgs(Faction, nearbyLeagueList);
                NearbyLeaguesOfFactionChangedEvent.Publish(eventArgs);
                Proximity.NearbyLeaguesOfFactionChangedEvent.Publish(eventArgs);
            }
        }


        /// <summary>
        /// Answers from the hash set, so the cost does not grow with the number of nearby systems.
        /// </summary>
        public bool IsNearbyTo(StarSystem starSystem)
        {
            return NearbySystemSet.Contains(starSystem);
        }

        public bool IsNearbyTo(Faction faction)
        {
            return NearbyFactionSet.Contains(faction);
        }

        public bool IsNearbyTo(League league)
        {
            return NearbyLeagueSet.Contains(league);
        }

        /// <summary>
        /// Goes through the masked list's Contains, which can use either ContainsUnmasked or the
        /// list built by Fill.
        /// </summary>
        public bool IsNearbyToMasked(StarSystem starSystem)
        {
            return MaskedNearbySystemList.Contains(starSystem);
        }

        public bool IsNearbyToMasked(Faction faction)
        {
            return MaskedNearbyFactionList.Contains(faction);
        }

        public bool IsNearbyToMasked(League league)
        {
            return MaskedNearbyLeagueList.Contains(league);
        }
    }
}
