/*
 * Grows a connected region of populated star systems outward from a starting system by adding
 * houses, and limits it to systems within a step distance of that start. The systems already in
 * the region and the populated, in-range systems next to it (the border) are each kept as a list
 * paired with a set. Add records a house and moves matching border systems into the region through
 * AddTerritory, which also absorbs neighbours already claimed by added leaders or archons and
 * pushes the border outward. CanExtendIfAdd, IsInTerritoryIfAdd, IsInTerritoryIfAddMaster and
 * GetAllInRange answer what-if questions without changing the region. The copy constructor lets a
 * caller branch a territory before trying additions on it.
 */
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.ProximitySys;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Utility;
using log4net;
using System;
using System.Collections.Generic;

namespace Telmetra.StarDynasties.Engine.Simulation.Politics {
    /// <summary>
    /// The region always includes InitialSystem, even before any house is added, and every
    /// membership test on it is against the private sets rather than these exposed views.
    /// </summary>
    internal class ContiguousTerritory {
        public readonly StarSystem InitialSystem;
        /// <summary>
        /// Read-only wrapper over _SystemList, so it reflects later additions without being
        /// reassigned.
        /// </summary>
        public IList<StarSystem> SystemList { get; private set; }
        public IList<StarSystem> BorderList { get; private set; }

        /// <summary>
        /// Each list keeps insertion order for indexed loops and its paired set gives fast
        /// membership tests; every change to one of a pair is made to the other as well.
        /// </summary>
        private readonly List<StarSystem> _SystemList = new List<StarSystem>();
        private readonly HashSet<StarSystem> SystemSet = new HashSet<StarSystem>();
        private readonly List<StarSystem> _BorderList = new List<StarSystem>();
        private readonly HashSet<StarSystem> BorderSet = new HashSet<StarSystem>();
        /// <summary>
        /// Houses already passed to Add; it stops a house being applied twice and lets AddTerritory
        /// tell which leaders and archons already claim their systems.
        /// </summary>
        private readonly HashSet<House> HouseSet = new HashSet<House>();
        private readonly CoreDom CoreDom;
        private readonly IValidator<House> HouseValidator;
        /// <summary>
        /// Measured as step distance from InitialSystem via GetDistanceFromInitial, not as distance
        /// from the nearest region system.
        /// </summary>
        private readonly int MaxDistance;

        /// <summary>
        /// Filled by IsInTerritoryIfAdd with every answer, true or false, and emptied by Add,
        /// because any addition can change those answers.
        /// </summary>
        private readonly Dictionary<House, bool> IsInTerritoryIfAdd_Cache = new Dictionary<House, bool>();

        /// <summary>
        /// A null houseValidator makes IsValid accept every house. Only the initial system's direct
        /// neighbours that are populated and within maxDistance seed the border; no house is added
        /// here, so HouseSet starts empty.
        /// </summary>
        public ContiguousTerritory(Game game, StarSystem initialSystem, int maxDistance, IValidator<House> houseValidator = null) {
            InitialSystem = initialSystem;
            MaxDistance = maxDistance;
            HouseValidator = houseValidator;
            CoreDom = game.Domains.Get<CoreDom>();

            SystemList = _SystemList.AsReadOnly();
            BorderList = _BorderList.AsReadOnly();

            // Both flags must be on, and IsTraceDebugEnabled is a constant false, so these debug
            // lines are skipped whatever log4net is set to.
            if (IsTraceDebugEnabled && Log.IsDebugEnabled) {
                Log.Debug("Created new contiguous territory containing " + initialSystem);
            }
            _SystemList.Add(initialSystem);
            SystemSet.Add(initialSystem);

            StarProximity starProximity = initialSystem.Get<StarProximity>();
            for (int i = 0; i < starProximity.NearbySystemList.Count; i++) {
                if (starProximity.NearbySystemList[i].IsPopulated() && initialSystem.GetStepDistance(starProximity.NearbySystemList[i]) <= maxDistance) {
                    if (IsTraceDebugEnabled && Log.IsDebugEnabled) {
                        Log.Debug("Adding " + starProximity.NearbySystemList[i] + " to contiguous territory border");
                    }
                    _BorderList.Add(starProximity.NearbySystemList[i]);
                    BorderSet.Add(starProximity.NearbySystemList[i]);
                }
            }
        }

        /// <summary>
        /// Copies every collection, so a later Add on either territory leaves the other unchanged,
        /// though both still refer to the same StarSystem and House objects. HouseValidator and
        /// CoreDom are not copied, so IsValid accepts every house on a copy, and its cache starts
        /// empty.
        /// </summary>
        public ContiguousTerritory(ContiguousTerritory territory) {
            InitialSystem = territory.InitialSystem;
            MaxDistance = territory.MaxDistance;
            _SystemList = new List<StarSystem>(territory._SystemList);
            SystemSet = new HashSet<StarSystem>(territory.SystemSet);
            _BorderList = new List<StarSystem>(territory._BorderList);
            BorderSet = new HashSet<StarSystem>(territory.BorderSet);
            HouseSet = new HashSet<House>(territory.HouseSet);

            SystemList = _SystemList.AsReadOnly();
            BorderList = _BorderList.AsReadOnly();
        }

        /// <summary>
        /// Returns true only if adding the house would move at least one current border system into
        /// the region, which is the same test AddRulingHouse, AddFaction and AddLeague use to pull
        /// systems in.
        /// </summary>
        public bool CanExtendIfAdd(House house) {
            // If we already have said house, we can't extend.
            if (HouseSet.Contains(house)) {
                return false;
            }

            // If house is invalid, we can't extend.
            if (!IsValid(house)) {
                return false;
            }

            // House types other than these three fall through to false.
            switch (house.GetHouseType()) {
                case HouseType.Ruling:
                    return BorderSet.Contains(house.HomeSystem);
                case HouseType.Leading: {
                    Faction houseFaction = house.GetFaction();
                    for (int j = 0; j < _BorderList.Count; j++) {
                        if (_BorderList[j].Faction == houseFaction) {
                            return true;
                        }
                    }
                    break;
                }
                case HouseType.Archon: {
                    League houseLeague = house.GetLeague();
                    for (int j = 0; j < _BorderList.Count; j++) {
                        if (_BorderList[j].GetLeague() == houseLeague) {
                            return true;
                        }
                    }
                    break;
                }
            }

            return false;
        }

        /// <summary>
        /// For each border system whose ruling house is valid, offers that ruling house, its
        /// faction's leading house unless the system is the faction capital, and its league's
        /// archon unless the faction is the league's master. The pooled set only holds houses
        /// offered during this call, so it removes duplicates among them; houses already in the
        /// list beforehand are not checked by the two explicit branches.
        /// </summary>
        public void AppendHousesThatWillExtendTerritory(PooledList<House> list) {
            using (var hashSet = PooledHashSet<House>.Get()) {
                for (int i = 0; i < _BorderList.Count; i++) {
                    if (IsValid(_BorderList[i].RulingHouse)) {
                        _BorderList[i].RulingHouse.AddToBothIfNotPresentInSet(list, hashSet);

                        Faction f = _BorderList[i].Faction;
                        if (f.CapitalSystem != _BorderList[i]) {
                            House house = f.GetLeadingHouse();
                            // Adding the leader if the leader is us, is a lot more understandable than just adding
                            // any leader randomly and glossing over questions such as 'but what if the leader is us'.
                            if (!hashSet.Contains(house) && IsValid(house)) {
                                hashSet.Add(house);
                                list.Add(house);
                            }
                        }

                        // A null league means the faction belongs to no league, so there is no
                        // archon to offer.
                        League l = f.League;
                        if (l != null && l.MasterFaction != f) {
                            House house = l.GetArchonHouse();
                            // Adding the archon if the archon is us, is a lot more understandable than just adding any
                            // archon randomly and glossing over questions such as 'but what if the archon is us'.
                            if (!hashSet.Contains(house) && IsValid(house)) {
                                hashSet.Add(house);
                                list.Add(house);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Stricter than CanExtendIfAdd: a leading or archon house counts only if its faction or
        /// league capital connects to the border through that faction's or league's systems within
        /// range. A ruling house that can extend is accepted at once, since AddRulingHouse moves
        /// its home system, which is on the border, straight into the region.
        /// </summary>
        public bool IsInTerritoryIfAdd(House house) {
            bool result = false;
            if (CanExtendIfAdd(house)) {
                switch (house.GetHouseType()) {
                    case HouseType.Ruling:
                        // House can extend and is a ruling house; it will be in territory upon addition.
                        result = true;
                        break;
                    case HouseType.Leading: {
                        Faction houseFaction = house.GetFaction();
                        result = CanReachBorderThroughFactionFrom(houseFaction, houseFaction.CapitalSystem);
                        break;
                    }
                    case HouseType.Archon: {
                        League houseLeague = house.GetLeague();
                        result = CanReachBorderThroughLeagueFrom(houseLeague, houseLeague.GetCapitalSystem());
                        break;
                    }
                }
            }
            IsInTerritoryIfAdd_Cache[house] = result;
            return result;
        }

        /// <summary>
        /// Tells whether adding the master would bring the vassal's home system into the region. It
        /// throws on null arguments or when the master is not above the vassal, and returns false
        /// for an invalid house, a vassal without a home system, a home system already in the
        /// region or a master already added.
        /// </summary>
        public bool IsInTerritoryIfAddMaster(House directOrIndirectMasterHouse, House vassalHouse) {
            if (directOrIndirectMasterHouse == null) {
                throw new ArgumentNullException("directOrIndirectMasterHouse");
            }

            if (vassalHouse == null) {
                throw new ArgumentNullException("vassalHouse");
            }

            if (!CoreDom.Traversal.IsDirectOrIndirectMaster(directOrIndirectMasterHouse, vassalHouse)) {
                throw new InvalidOperationException(vassalHouse + " is not a direct or indirect vassal of " + directOrIndirectMasterHouse);
            }

            if (!IsValid(directOrIndirectMasterHouse) || !IsValid(vassalHouse) || vassalHouse.HomeSystem == null || SystemSet.Contains(vassalHouse.HomeSystem) || HouseSet.Contains(directOrIndirectMasterHouse)) {
                return false;
            }


            switch (directOrIndirectMasterHouse.GetHouseType()) {
                // A ruling master returns true with no border or distance check on the vassal's
                // home system.
                case HouseType.Ruling:
                    return true;

                case HouseType.Leading: {
                    Faction faction = directOrIndirectMasterHouse.GetFaction();
                    return CanReachBorderThroughFactionFrom(faction, vassalHouse.HomeSystem);
                }

                case HouseType.Archon: {
                    League league = directOrIndirectMasterHouse.GetLeague();
                    return CanReachBorderThroughLeagueFrom(league, vassalHouse.HomeSystem);
                }

                // Only reached for a house type other than the three handled, after the traversal
                // has said it is a master.
                default:
                    throw new InvalidOperationException("CoreDom.Traversal.IsDirectOrIndirectMaster returned true for master = " + directOrIndirectMasterHouse + " and subject =  " + vassalHouse + ", but the former is a " + directOrIndirectMasterHouse.GetHouseType() + " house");
            }
        }

        /// <summary>
        /// Region systems go in first and are never filtered by exclusions. A breadth-first flood
        /// then starts from the non-excluded border systems and spreads through populated,
        /// non-excluded systems within MaxDistance of the initial system. The returned pooled list
        /// is not disposed here, so the caller is responsible for it.
        /// </summary>
        public PooledList<StarSystem> GetAllInRange(ICollection<StarSystem> exclusions = null) {
            var list = PooledList<StarSystem>.Get(115);
            using (var hashSet = PooledHashSet<StarSystem>.Get()) {
                using (var toProcess = PooledList<StarSystem>.Get(1150)) {
                    for (int i = 0; i < _SystemList.Count; i++) {
                        hashSet.Add(_SystemList[i]);
                        list.Add(_SystemList[i]);
                    }

                    for (int i = 0; i < _BorderList.Count; i++) {
                        if (exclusions == null || !exclusions.Contains(_BorderList[i])) {
                            toProcess.Add(_BorderList[i]);
                        }
                    }

                    // toProcess grows while this loop runs, so it works as a first-in first-out
                    // queue. A system can be queued twice before it is reached, and the
                    // hashSet.Add check on dequeue makes sure it is listed and expanded only once.
                    for (int j = 0; j < toProcess.Count; j++) {
                        if (hashSet.Add(toProcess[j])) {
                            list.Add(toProcess[j]);
                            StarProximity starProximity = toProcess[j].Get<StarProximity>();
                            for (int i = 0; i < starProximity.NearbySystemList.Count; i++) {
                                if (starProximity.NearbySystemList[i].IsPopulated() && GetDistanceFromInitial(starProximity.NearbySystemList[i]) <= MaxDistance) {
                                    if (!hashSet.Contains(starProximity.NearbySystemList[i]) && (exclusions == null || !exclusions.Contains(starProximity.NearbySystemList[i]))) {
                                        toProcess.Add(starProximity.NearbySystemList[i]);
                                    }

                                }
                            }
                        }
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Silently ignores a house that is already added or invalid. The house is recorded before
        /// the dispatch below, so AddTerritory already sees it in HouseSet when deciding whether to
        /// absorb this house's other faction or league systems.
        /// </summary>
        public void Add(House house) {
            if (!HouseSet.Contains(house) && IsValid(house)) {
                if (IsTraceDebugEnabled && Log.IsDebugEnabled) {
                    Log.Debug("Adding " + (house) + " to contiguous territory");
                }

                // Invalidate IsInTerritoryIfAdd cache, since we're adding territory. I essentially changed the
                // ContiguousTerritory class from immutable to mutable for the sake of performance... this hashtable is
                // a bit of a messy reminder of that fact.
                IsInTerritoryIfAdd_Cache.Clear();
                HouseSet.Add(house);
                switch (house.GetHouseType()) {
                    case HouseType.Ruling:
                        AddRulingHouse(house);
                        break;
                    case HouseType.Leading:
                        AddFaction(house.GetFaction());
                        break;
                    case HouseType.Archon:
                        AddLeague(house.GetLeague());
                        break;
                }
            }
        }

        public bool Contains(StarSystem starSystem) {
            return SystemSet.Contains(starSystem);
        }

        public bool Contains(House house) {
            return HouseSet.Contains(house);
        }

        /// <summary>
        /// Any result above MaxDistance puts a system outside the region, its border and
        /// GetAllInRange.
        /// </summary>
        public int GetDistanceFromInitial(StarSystem starSystem) {
            return InitialSystem.GetStepDistance(starSystem);
        }

        /// <summary>
        /// The second argument to the validator is always null here.
        /// </summary>
        private bool IsValid(House house) {
            return HouseValidator == null || HouseValidator.IsValid(house, null);
        }

        /// <summary>
        /// A ruling house whose home system is not on the border is still kept in HouseSet but adds
        /// no systems.
        /// </summary>
        private void AddRulingHouse(House house) {
            // If ruling house's home system is on our border, add it to the system set
            if (BorderSet.Contains(house.HomeSystem)) {
                AddTerritory(house.HomeSystem);
            }
        }

        /// <summary>
        /// AddTerritory removes the matched system from _BorderList, shifting later entries down by
        /// one, so i is stepped back to re-check the same index; for border [A, B, C] with A in the
        /// faction, i goes to -1 and the next pass checks B. Systems AddTerritory appends to the
        /// end are also seen by this loop.
        /// </summary>
        private void AddFaction(Faction faction) {
            // Add faction's capital system if it's on our border
            // Add any faction systems that are on our border
            for (int i = 0; i < _BorderList.Count; i++) {
                if (_BorderList[i].Faction == faction) {
                    AddTerritory(_BorderList[i]);
                    i--;
                }
            }
        }

        /// <summary>
        /// Same index handling as AddFaction: each removal shifts the list left, so i is stepped
        /// back one.
        /// </summary>
        private void AddLeague(League league) {
            // Add any league systems that are on our border
            for (int i = 0; i < _BorderList.Count; i++) {
                if (_BorderList[i].GetLeague() == league) {
                    AddTerritory(_BorderList[i]);
                    i--;
                }
            }
        }

        /// <summary>
        /// Moves one border system into the region, then looks at its populated, unseen neighbours
        /// within range. A neighbour whose faction leader or league archon has already been added
        /// is pulled in right away by recursion; any other neighbour joins the border. Ruling
        /// houses in HouseSet do not trigger this, so their home systems only enter through
        /// AddRulingHouse.
        /// </summary>
        private void AddTerritory(StarSystem starSystem) {
            if (IsTraceDebugEnabled && Log.IsDebugEnabled) {
                Log.Debug("Adding " + starSystem + " to contiguous territory (removing it from border)");
            }
            // We're pulling from border, moving into system, so it's definitely still populated
            _SystemList.Add(starSystem);
            SystemSet.Add(starSystem);
            BorderSet.Remove(starSystem);
            _BorderList.Remove(starSystem);

            StarProximity starProximity = starSystem.Get<StarProximity>();
            for (int j = 0; j < starProximity.NearbySystemList.Count; ++j) {
                StarSystem nearbySystem = starProximity.NearbySystemList[j];
                if (nearbySystem.IsPopulated() && !SystemSet.Contains(nearbySystem) && !BorderSet.Contains(nearbySystem) && GetDistanceFromInitial(nearbySystem) <= MaxDistance) {
                    Faction faction = nearbySystem.Faction;
                    // Only leaders and archons are checked because those houses claim every system
                    // of their faction or league, while a ruling house claims only its home
                    // system.
                    if (HouseSet.Contains(faction.GetLeadingHouse()) || (faction.League != null && HouseSet.Contains(faction.League.GetArchonHouse()))) {
                        AddTerritory(nearbySystem);
                    } else {
                        if (IsTraceDebugEnabled && Log.IsDebugEnabled) {
                            Log.Debug("Adding " + nearbySystem + " to contiguous territory border");
                        }
                        _BorderList.Add(nearbySystem);
                        BorderSet.Add(nearbySystem);
                    }
                }
            }
        }

        /// <summary>
        /// Depth-first search from starSystem that steps only through systems of the given faction
        /// within MaxDistance, and returns true as soon as any visited system has a border
        /// neighbour. The starting system itself need not belong to the faction. Border neighbours
        /// need no distance check, since they are in range by construction.
        /// </summary>
        private bool CanReachBorderThroughFactionFrom(Faction faction, StarSystem starSystem) {
            // If starsystem is beyond our range, then there's no way we can reach our border through it.
            if (GetDistanceFromInitial(starSystem) > MaxDistance) {
                return false;
            }

            // If starsystem is already part of our territory, or our border, then we're already connected to our
            // border via it.
            if (SystemSet.Contains(starSystem) || BorderSet.Contains(starSystem)) {
                return true;
            }

            using (var processed = PooledHashSet<StarSystem>.Get()) {
                using (var toProcess = PooledList<StarSystem>.Get(faction.SystemList.Count)) {
                    // Implicit stack; we want depth first search.
                    toProcess.Add(starSystem);

                    while (toProcess.Count > 0) {
                        StarSystem s = toProcess[toProcess.Count - 1];
                        toProcess.RemoveAt(toProcess.Count - 1);
                        // Systems are marked when popped, not when pushed, so one can be pushed
                        // more than once; popping it again only repeats work and does not change
                        // the result.
                        processed.Add(s);

                        StarProximity starProximity = s.Get<StarProximity>();
                        for (int j = 0; j < starProximity.NearbySystemList.Count; ++j) {
                            StarSystem nearbySystem = starProximity.NearbySystemList[j];
                            if (BorderSet.Contains(nearbySystem)) {
                                return true;
                            }
                            else if (nearbySystem.Faction == faction && GetDistanceFromInitial(nearbySystem) <= MaxDistance && !processed.Contains(nearbySystem)) {
                                toProcess.Add(nearbySystem);
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Works like CanReachBorderThroughFactionFrom, but steps through systems whose league
        /// matches, so a path may cross several factions of the same league.
        /// </summary>
        private bool CanReachBorderThroughLeagueFrom(League league, StarSystem starSystem) {
            // If starsystem is beyond our range, then there's no way we can reach our border through it.
            if (GetDistanceFromInitial(starSystem) > MaxDistance) {
                return false;
            }

            // If starsystem is already part of our territory, or our border, then we're already connected to our
            // border via it.
            if (SystemSet.Contains(starSystem) || BorderSet.Contains(starSystem)) {
                return true;
            }

            using (var processed = PooledHashSet<StarSystem>.Get()) {
                using (var toProcess = PooledList<StarSystem>.Get(115)) {
                    // Implicit stack; we want depth first search.
                    toProcess.Add(starSystem);

                    while (toProcess.Count > 0) {
                        StarSystem s = toProcess[toProcess.Count - 1];
                        toProcess.RemoveAt(toProcess.Count - 1);
                        processed.Add(s);

                        StarProximity starProximity = s.Get<StarProximity>();
                        for (int j = 0; j < starProximity.NearbySystemList.Count; ++j) {
                            StarSystem nearbySystem = starProximity.NearbySystemList[j];
                            if (BorderSet.Contains(nearbySystem)) {
                                return true;
                            }
                            else if (nearbySystem.GetLeague() == league && GetDistanceFromInitial(nearbySystem) <= MaxDistance && !processed.Contains(nearbySystem)) {
                                toProcess.Add(nearbySystem);
                            }
                        }
                    }
                }
            }
            return false;
        }

        private static ILog Log = LogManager.GetLogger(typeof(ContiguousTerritory));
        /// <summary>
        /// Constant false, which turns off all the trace logging in this class unless the value is
        /// changed here.
        /// </summary>
        private static readonly bool IsTraceDebugEnabled = false;
    }
}
