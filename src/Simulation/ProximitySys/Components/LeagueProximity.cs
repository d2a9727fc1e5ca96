/*
 * Tracks, for one league, which star systems, factions and other leagues count as nearby, and
 * answers lookups against them. Callers push fresh results through the three ClearAndCopy methods.
 * Each one replaces an ordered list and a matching hash set, then publishes a change event both on
 * the league and on the proximity domain. OnAttach must run before masked lookups, and OnStart
 * before any ClearAndCopy call, since those fill the fields each relies on. Three nested classes
 * expose masked views built from the masked traversal over star proximity data.
 */
using System.Collections.Generic;
using System.Linq;
using log4net;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.ProximitySys;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.ProximitySys.Events;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Simulation.ProximitySys.Components
{
    /// <summary>
    /// League component that keeps unmasked and masked nearby views for its league, holding each
    /// entity type both as an ordered list for enumeration and as a set for membership tests.
    /// </summary>
    [AttachOnEnable(typeof(League), false)]
    [DetachOnDisable(true)]
    internal class LeagueProximity : LeagueComponent, IProximityChecker, Diagnostics.IIntegrityChecker
    {
        /// <summary>
        /// Domains are resolved once in OnAttach; ProximityDom receives a second copy of every
        /// change event published here.
        /// </summary>
        private CoreDom CoreDom;
        private ProximityDom ProximityDom;
        /// <summary>
        /// Per-league event components fetched in OnStart; they stay null until then, and every
        /// ClearAndCopy call publishes through them.
        /// </summary>
        private NearbyFactionsOfLeagueChangedEvent NearbyFactionsOfLeagueChangedEvent;
        private NearbyLeaguesOfLeagueChangedEvent NearbyLeaguesOfLeagueChangedEvent;
        private NearbySystemsOfLeagueChangedEvent NearbySystemsOfLeagueChangedEvent;

        /// <summary>
        /// Read-only views of the unmasked lists, in the order last given to ClearAndCopy.
        /// </summary>
        public IList<StarSystem> NearbySystemList { get { return _NearbySystemList.AsReadOnly(); } }
        public IList<Faction> NearbyFactionList { get { return _NearbyFactionList.AsReadOnly(); } }
        public IList<League> NearbyLeagueList { get { return _NearbyLeagueList.AsReadOnly(); } }

        /// <summary>
        /// Set to the nested masked classes in OnAttach, so they are null before attach.
        /// </summary>
        public IList<StarSystem> MaskedNearbySystemList { get; private set; }
        public IList<Faction> MaskedNearbyFactionList { get; private set; }
        public IList<League> MaskedNearbyLeagueList { get; private set; }

        /// <summary>
        /// Lookup set paired with the list below it; IsNearbyTo and the masked ContainsUnmasked
        /// checks read the set, while enumeration reads the list.
        /// </summary>
        private HashSet<StarSystem> NearbySystemSet = new HashSet<StarSystem>();
        private PooledEnumeratorList<StarSystem> _NearbySystemList = new PooledEnumeratorList<StarSystem>();

        private HashSet<Faction> NearbyFactionSet = new HashSet<Faction>();
        private PooledEnumeratorList<Faction> _NearbyFactionList = new PooledEnumeratorList<Faction>();

        private HashSet<League> NearbyLeagueSet = new HashSet<League>();
        private PooledEnumeratorList<League> _NearbyLeagueList = new PooledEnumeratorList<League>();
        private static readonly ILog Log = LogManager.GetLogger(typeof(LeagueProximity));

        #region LeagueComponent Implementation

        public override void OnAttach()
        {
            // Domains and masked views are created here, ahead of OnStart, because ProximityDom
            // publishes and IsNearbyToMasked depend on them.
            CoreDom = Game.Domains.Get<CoreDom>();
            ProximityDom = Game.Domains.Get<ProximityDom>();

            MaskedNearbySystemList = new MaskedNearbySystems(Game, this);
            MaskedNearbyFactionList = new MaskedNearbyFactions(Game, this);
            MaskedNearbyLeagueList = new MaskedNearbyLeagues(Game, this);
        }

        public override void OnStart()
        {
            // Event components are looked up on the league, not created; the ClearAndCopy methods
            // publish through these fields.
            NearbySystemsOfLeagueChangedEvent = League.Get<NearbySystemsOfLeagueChangedEvent>();
            NearbyFactionsOfLeagueChangedEvent = League.Get<NearbyFactionsOfLeagueChangedEvent>();
            NearbyLeaguesOfLeagueChangedEvent = League.Get<NearbyLeaguesOfLeagueChangedEvent>();
        }

        #endregion

        #region IProximityChecker Implementation

        public void ClearAndCopyNearbySystems(IList<StarSystem> nearbySystemList)
        {
            // Skips the whole update, including logging and both publishes, when HasSameContents
            // reports the stored list already matches, so listeners only hear of real changes.
            if (_NearbySystemList.HasSameContents(nearbySystemList)) { return; }

            // The diff strings are built only with debug logging on; for example, stored {A, B}
            // and new {B, C} log added [C] and removed [A].
            if (Log.IsDebugEnabled)
            {
                Log.Debug("L:" + League + " is now nearby to ("
                    + nearbySystemList.ToSeriesSentencePart()
                    + ") added:[" + nearbySystemList.Except(NearbySystemSet).ToSeriesSentencePart()
                    + "] removed:[" + NearbySystemSet.Except(nearbySystemList).ToSeriesSentencePart()
                    + "]"
                    );
            }

            // List and set are cleared and refilled together to keep them in step; a duplicate
            // input entry stays twice in the list but becomes one set entry.
            _NearbySystemList.Clear();
            NearbySystemSet.Clear();

            for(int i = 0; i < nearbySystemList.Count; i++)
            {
                _NearbySystemList.Add(nearbySystemList[i]);
                NearbySystemSet.Add(nearbySystemList[i]);
            }

            // The args carry this component's own list object, so listeners hold a reference that
            // the next ClearAndCopy clears and refills.
            var args = new NearbySystemsOfLeagueChangedEventArgs(League, _NearbySystemList);
            NearbySystemsOfLeagueChangedEvent.Publish(args);
            // Published twice with the same args: first to listeners on this league, then to
            // domain-wide listeners on ProximityDom.
            ProximityDom.NearbySystemsOfLeagueChangedEvent.Publish(args);
        }

        public void ClearAndCopyNearbyFactions(IList<Faction> nearbyFactionList)
        {
            // Same guard as for systems: an unchanged faction list ends the call with no log and
            // no events.
            if (_NearbyFactionList.HasSameContents(nearbyFactionList)) { return; }

            if (Log.IsDebugEnabled)
            {
                Log.Debug("L:" + League + " is now nearby to F ("
                    + nearbyFactionList.ToSeriesSentencePart()
                    + ") added:[" + nearbyFactionList.Except(NearbyFactionSet).ToSeriesSentencePart()
                    + "] removed:[" + NearbyFactionSet.Except(nearbyFactionList).ToSeriesSentencePart()
                    + "]"
                    );
            }

            _NearbyFactionList.Clear();
            NearbyFactionSet.Clear();

            for (int i = 0; i < nearbyFactionList.Count; i++)
            {
                _NearbyFactionList.Add(nearbyFactionList[i]);
                NearbyFactionSet.Add(nearbyFactionList[i]);
            }

            // Unlike the systems update, these args carry the caller's list object rather than the
            // internal copy.
            var args = new NearbyFactionsOfLeagueChangedEventArgs(League, nearbyFactionList);
			NearbyFactionsOfLeagueChangedEvent.Publish(args);
			ProximityDom.NearbyFactionsOfLeagueChangedEvent.Publish(args);
        }

        public void ClearAndCopyNearbyLeagues(IList<League> nearbyLeagueList)
        {
            // Same replace-and-publish sequence as the other two lists, applied to leagues.
            if (_NearbyLeagueList.HasSameContents(nearbyLeagueList)) { return; }

            if (Log.IsDebugEnabled)
            {
                Log.Debug("L:" + League + " is now nearby to L ("
                    + nearbyLeagueList.ToSeriesSentencePart()
                    + ") added:[" + nearbyLeagueList.Except(NearbyLeagueSet).ToSeriesSentencePart()
                    + "] removed:[" + NearbyLeagueSet.Except(nearbyLeagueList).ToSeriesSentencePart()
                    + "]"
                    );
            }

            _NearbyLeagueList.Clear();
            NearbyLeagueSet.Clear();

            for (int i = 0; i < nearbyLeagueList.Count; i++)
            {
                _NearbyLeagueList.Add(nearbyLeagueList[i]);
                NearbyLeagueSet.Add(nearbyLeagueList[i]);
            }

            var args = new NearbyLeaguesOfLeagueChangedEventArgs(League, nearbyLeagueList);
			NearbyLeaguesOfLeagueChangedEvent.Publish(args);
			ProximityDom.NearbyLeaguesOfLeagueChangedEvent.Publish(args);
        }

        /// <summary>
        /// Membership tests run against the hash sets, not the lists, and reflect only the last
        /// ClearAndCopy result.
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
        /// Masked checks go through the masked list objects built in OnAttach, so their answer
        /// comes from MaskedNearby's Contains rather than from the sets here.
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

        #endregion

        #region IIntegrityChecker Implementation
        /// <summary>
        /// Records a failure for each broken link between the three views: a nearby system whose
        /// owning faction is not nearby, a nearby faction whose FactionProximity does not list this
        /// league back, and a nearby faction whose league is not nearby. Systems or factions with a
        /// null owner are skipped.
        /// </summary>
        public void IntegrityCheck(Diagnostics.IntegrityReport report)
        {
            foreach(var nearbySystem in _NearbySystemList)
            {
                if(nearbySystem.Faction != null && !NearbyFactionSet.Contains(nearbySystem.Faction))
                {
                    report.AddFailure(League + " is tracking " + nearbySystem + " as nearby but not it's faction, " + nearbySystem.Faction);
                }
            }
            foreach(var nearbyFaction in _NearbyFactionList)
            {
                if (!nearbyFaction.Get<FactionProximity>().IsNearbyTo(League))
                {
                    report.AddFailure(League + " is tracking " + nearbyFaction + " as nearby but the latter doesn't");
                }

                if(nearbyFaction.League != null && !NearbyLeagueSet.Contains(nearbyFaction.League))
                {
                    report.AddFailure(League + " is tracking " + nearbyFaction + " as nearby but not it's league, " + nearbyFaction.League);
                }
            }
        }
        #endregion

        #region Masked Systems

        /// <summary>
        /// Masked system view; the unmasked members read straight from the outer component, while
        /// Fill builds the masked contents.
        /// </summary>
        private class MaskedNearbySystems : MaskedNearby<StarSystem>
        {
            private readonly LeagueProximity LeagueProximity;

            protected override int CountUnmasked { get { return LeagueProximity._NearbySystemList.Count; } }
            public MaskedNearbySystems(Game game,
                LeagueProximity leagueProximity)
                : base(game)
            {
                LeagueProximity = leagueProximity;
            }

            /// <summary>
            /// Walks each system the masked traversal assigns to this league and takes its
            /// StarProximity's masked neighbours, adding those the traversal places in another
            /// league. Systems without a StarProximity are skipped. A linear Contains on the list
            /// filters duplicates, so a neighbour shared by two owned systems appears once.
            /// </summary>
            protected override void Fill(IList<StarSystem> maskedList)
            {
                // The systems returned are disposed at the end of the using block, so they are
                // read only inside it.
                using (var nearbyFactions = CoreDom.MaskedTraversal.GetSystems(LeagueProximity.League))
                {
                    for (int i = 0; i < nearbyFactions.Count; i++)
                    {
                        var starProximity = nearbyFactions[i].Get<StarProximity>();
                        if (starProximity == null) { continue; }
                        for (int j = 0; j < starProximity.MaskedNearbySystemList.Count; j++)
                        {
                            var nearbyStar = starProximity.MaskedNearbySystemList[j];
                            // Example: owned system X has masked neighbours Y in this league and Z
                            // in another; only Z is added.
                            if (CoreDom.MaskedTraversal.GetLeague(nearbyStar) != LeagueProximity.League
                                    && !maskedList.Contains(nearbyStar)
                                    )
                            {
                                maskedList.Add(nearbyStar);
                            }
                        }
                    }
                }
            }

            protected override StarSystem GetValueUnmasked(int index)
            {
                return LeagueProximity._NearbySystemList[index];
            }

            protected override bool ContainsUnmasked(StarSystem item)
            {
                return LeagueProximity.NearbySystemSet.Contains(item);
            }
        }
        #endregion

        #region Masked Factions

        /// <summary>
        /// Masked faction view that reaches factions through systems, using the same walk as the
        /// system view.
        /// </summary>
        private class MaskedNearbyFactions : MaskedNearby<Faction>
        {
            private readonly LeagueProximity LeagueProximity;

            protected override int CountUnmasked { get { return LeagueProximity._NearbyFactionList.Count; } }
            public MaskedNearbyFactions(Game game,
                LeagueProximity leagueProximity)
                : base(game)
            {
                LeagueProximity = leagueProximity;
            }

            protected override void Fill(IList<Faction> maskedList)
            {
                using (var nearbyFactions = CoreDom.MaskedTraversal.GetSystems(LeagueProximity.League))
                {
                    for(int i = 0; i < nearbyFactions.Count; i++)
                    {
                        var starProximity = nearbyFactions[i].Get<StarProximity>();
                        if (starProximity == null) { continue; }
                        for(int j = 0; j < starProximity.MaskedNearbySystemList.Count; j++)
                        {
                            var nearbyStar = starProximity.MaskedNearbySystemList[j];
                            // Each neighbouring system is mapped to its faction by the masked
                            // traversal, and that faction's league decides whether it counts;
                            // several systems of one faction add that faction once.
                            var nearbyFaction = CoreDom.MaskedTraversal.GetFaction(nearbyStar);
                            if (CoreDom.MaskedTraversal.GetLeague(nearbyFaction) != LeagueProximity.League
                                    && !maskedList.Contains(nearbyFaction)
                                    )
                            {
                                maskedList.Add(nearbyFaction);
                            }
                        }
                    }
                }
            }

            protected override Faction GetValueUnmasked(int index)
            {
                return LeagueProximity._NearbyFactionList[index];
            }

            protected override bool ContainsUnmasked(Faction item)
            {
                return LeagueProximity.NearbyFactionSet.Contains(item);
            }
        }
        #endregion

        #region Masked Leagues

        /// <summary>
        /// Masked league view whose Fill keeps the league of each masked neighbouring system other
        /// than this league, one entry per league.
        /// </summary>
        private class MaskedNearbyLeagues : MaskedNearby<League>
        {
            private readonly LeagueProximity LeagueProximity;

            protected override int CountUnmasked { get { return LeagueProximity._NearbyLeagueList.Count; } }
            public MaskedNearbyLeagues(Game game,
                LeagueProximity leagueProximity)
                : base(game)
            {
                LeagueProximity = leagueProximity;
            }

            protected override void Fill(IList<League> maskedList)
            {
                using (var nearbyFactions = CoreDom.MaskedTraversal.GetSystems(LeagueProximity.League))
                {
                    for (int i = 0; i < nearbyFactions.Count; i++)
                    {
                        var starProximity = nearbyFactions[i].Get<StarProximity>();
                        if (starProximity == null) { continue; }
                        for (int j = 0; j < starProximity.MaskedNearbySystemList.Count; j++)
                        {
                            var nearbyStar = starProximity.MaskedNearbySystemList[j];
                            var nearbyLeague = CoreDom.MaskedTraversal.GetLeague(nearbyStar);
                            if (nearbyLeague != LeagueProximity.League
                                    && !maskedList.Contains(nearbyLeague)
                                    )
                            {
                                maskedList.Add(nearbyLeague);
                            }
                        }
                    }
                }
            }

            protected override League GetValueUnmasked(int index)
            {
                return LeagueProximity._NearbyLeagueList[index];
            }

            protected override bool ContainsUnmasked(League item)
            {
                return LeagueProximity.NearbyLeagueSet.Contains(item);
            }
        }
        #endregion
    }
}
