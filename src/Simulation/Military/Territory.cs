/*
 * Models a region of star systems that grows outward from one initial system, together with the
 * houses whose holdings have been merged into it. PhysicalContiguousTerritory keeps two groups:
 * the systems already in the territory, and a border of populated neighbouring systems within a
 * step limit of the initial system. A system can only join the territory by first being on that
 * border. PoliticalContiguousTerritory wraps one physical territory. Adding a house records it and
 * then pushes the house's home, faction or league systems into the physical territory, cascading
 * across newly bordered systems of member leading or archon houses. Its queries combine the border
 * with ruling-house and master relations from CoreDom to say which houses could join and whether
 * they would end up physically connected.
 */
using JetBrains.Annotations;
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Simulation.Politics;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Data.Entities;

namespace Telmetra.StarDynasties.Engine.Simulation.Military
{
    /// <summary>
    /// Border systems are populated and at most MaxDistance steps from InitialSystem. The initial
    /// system is the one member added without the populated check.
    /// </summary>
    internal class PhysicalContiguousTerritory
    {
        /// <summary>
        /// The list and the set hold the same systems: the list keeps insertion order for indexed
        /// loops and the read-only view, the set gives fast membership tests. Both must be updated
        /// together.
        /// </summary>
        private readonly List<StarSystem> _SystemList = new List<StarSystem>();
        private readonly HashSet<StarSystem> SystemSet = new HashSet<StarSystem>();

        /// <summary>
        /// Same pairing for the border; a system leaves both when Add moves it into the territory.
        /// </summary>
        private readonly List<StarSystem> _BorderList = new List<StarSystem>();
        private readonly HashSet<StarSystem> BorderSet = new HashSet<StarSystem>();
        /// <summary>
        /// Read-only wrappers over the private lists, created once in the constructor, so they show
        /// later Add calls without exposing mutation.
        /// </summary>
        public IList<StarSystem> SystemList { get; private set; }
        public IList<StarSystem> BorderList { get; private set; }

        public readonly StarSystem InitialSystem;
        private readonly Game Game;
        private readonly CoreDom CoreDom;
        /// <summary>
        /// Measured from InitialSystem, not from the nearest member, so however long the chain of
        /// added systems grows, nothing further than this many steps from the start can join.
        /// </summary>
        private readonly int MaxDistance;

        #region Constructor
        static ILog Log = LogManager.GetLogger(typeof(PhysicalContiguousTerritory));
        /// <summary>
        /// Constant false, so the trace logging below stays off whatever the log4net level.
        /// </summary>
        private static readonly bool IsTraceDebugEnabled = false;
        /// <summary>
        /// Zero or a negative maxDistance throws. The initial system becomes the first member, and
        /// its populated neighbours within range form the first border.
        /// </summary>
        public PhysicalContiguousTerritory([NotNull] Game game, [NotNull] StarSystem initialSystem, int maxDistance)
        {
            if (game == null)
                throw new ArgumentNullException("game");
            Game = game;
            if (initialSystem == null)
                throw new ArgumentNullException("initialSystem");
            InitialSystem = initialSystem;
            if (maxDistance <= 0)
                throw new ArgumentException("MaxDistance cannot be less than zero");
            MaxDistance = maxDistance;
            // CoreDom supplies the master/vassal traversal used by
            // CanReachBorderThroughSystemsControlledBy; without it no territory can be built.
            CoreDom = Game.Domains.Get<CoreDom>();
            if (CoreDom == null)
                throw new InvalidOperationException("Cannot find CoreDom");
            SystemList = _SystemList.AsReadOnly();
            BorderList = _BorderList.AsReadOnly();

            if (IsTraceDebugEnabled && Log.IsDebugEnabled)
                Log.Debug("Created new physical contiguous territory containing " + initialSystem);
            _SystemList.Add(initialSystem);
            SystemSet.Add(initialSystem);
            
            var proximity = initialSystem.Get<Engine.ProximitySys.StarProximity>();
            for(int i=0; i<proximity.NearbySystemList.Count; i++)
            {
                // Unpopulated systems never enter the border, so they can never join the territory
                // either, since Add accepts only border systems.
                if (!proximity.NearbySystemList[i].IsPopulated())
                    continue;
                if (initialSystem.GetStepDistance(proximity.NearbySystemList[i]) > maxDistance)
                    continue;
                if (IsTraceDebugEnabled && Log.IsDebugEnabled)
                    Log.Debug("Adding " + proximity.NearbySystemList[i] + " to physical contiguous territory border");
                _BorderList.Add(proximity.NearbySystemList[i]);
                BorderSet.Add(proximity.NearbySystemList[i]);
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Moves a border system into the territory and returns true. Any system not currently on
        /// the border, including one already inside, is left alone and false is returned. Each
        /// neighbour newly put on the border is also appended to addedToBorder when one is given,
        /// which lets AddToPhysical keep iterating over a growing list.
        /// </summary>
        public bool Add([NotNull] StarSystem starSystem, IList<StarSystem> addedToBorder=null)
        {
            if (starSystem == null)
                throw new ArgumentNullException("starSystem");
            if (BorderSet.Contains(starSystem))
            {
                if (IsTraceDebugEnabled && Log.IsDebugEnabled)
                    Log.Debug("Adding " + starSystem + " to physical contiguous territory (removing it from border)");
                _SystemList.Add(starSystem);
                SystemSet.Add(starSystem);
                BorderSet.Remove(starSystem);
                _BorderList.Remove(starSystem);

                var proximity = starSystem.Get<Engine.ProximitySys.StarProximity>();
                for (int i = 0; i < proximity.NearbySystemList.Count; i++)
                {
                    var nearbySystem = proximity.NearbySystemList[i];
                    if (!nearbySystem.IsPopulated())
                        continue;
                    // Neighbours already inside or already on the border are skipped, so neither
                    // list gets duplicates.
                    if (SystemSet.Contains(nearbySystem))
                        continue;
                    if (BorderSet.Contains(nearbySystem))
                        continue;
                    // Distance is checked against InitialSystem rather than starSystem. With
                    // MaxDistance 2, a neighbour three steps from the initial system stays off the
                    // border even though it is one step from the system just added.
                    if (GetDistanceFromInitial(nearbySystem) > MaxDistance)
                        continue;
                    if (IsTraceDebugEnabled && Log.IsDebugEnabled)
                        Log.Debug("Adding " + nearbySystem + " to physical contiguous territory border");
                    _BorderList.Add(nearbySystem);
                    BorderSet.Add(nearbySystem);
                    if (addedToBorder != null)
                        addedToBorder.Add(nearbySystem);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Only territory members count here; border systems return false.
        /// </summary>
        public bool Contains([NotNull] StarSystem starSystem)
        {
            return SystemSet.Contains(starSystem);
        }

        /// <summary>
        /// A one-argument call resolves to this overload, because C# prefers it over the bool
        /// version whose second parameter is optional. It returns a pooled list of the systems
        /// newly put on the border, which is empty when starSystem was not on the border. The
        /// caller disposes it, as AddToPhysical does with using.
        /// </summary>
        public PooledList<StarSystem> Add([NotNull] StarSystem starSystem)
        {
            var addedToBorder = PooledList<StarSystem>.Get(115);
            Add(starSystem, addedToBorder);
            return addedToBorder;
        }

        public bool IsInTerritoryOrOnBorder([NotNull] StarSystem starSystem)
        {
            if (starSystem == null)
                throw new ArgumentNullException("starSystem");
            return SystemSet.Contains(starSystem) || BorderSet.Contains(starSystem);
        }

        /// <summary>
        /// Flood fill of every system reachable from the territory through populated systems within
        /// MaxDistance of InitialSystem. Territory members are always included. Systems in
        /// exclusions, whether on the border or met during the fill, are neither returned nor
        /// expanded, so they cut off whatever lies only behind them. The returned pooled list
        /// belongs to the caller.
        /// </summary>
        public PooledList<StarSystem> GetAllInRange(ICollection<StarSystem> exclusions=null)
        {
            var allInRange = PooledList<StarSystem>.Get(115);
            using(var allVisited = PooledHashSet<StarSystem>.Get())
            using(var expansionList = PooledList<StarSystem>.Get(1150))
            {
                for(int i=0; i<_SystemList.Count; i++)
                {
                    allVisited.Add(_SystemList[i]);
                    allInRange.Add(_SystemList[i]);
                }

                for(int i=0; i<_BorderList.Count; i++)
                {
                    if (exclusions != null && exclusions.Contains(_BorderList[i]))
                        continue;
                    expansionList.Add(_BorderList[i]);
                }

                // expansionList works as a queue: j walks forward while new systems are appended
                // at the end, so the loop ends once nothing unvisited is queued.
                for(int j=0; j<expansionList.Count; j++)
                {
                    var current = expansionList[j];
                    // HashSet.Add returns false for a system already processed, which drops
                    // systems that were queued more than once before being visited.
                    if (allVisited.Add(current))
                    {
                        allInRange.Add(current);
                        var proximity = current.Get<Engine.ProximitySys.StarProximity>();
                        for(int i=0; i<proximity.NearbySystemList.Count; i++)
                        {
                            if (!proximity.NearbySystemList[i].IsPopulated())
                                continue;
                            if (GetDistanceFromInitial(proximity.NearbySystemList[i]) > MaxDistance)
                                continue;
                            if (allVisited.Contains(proximity.NearbySystemList[i]))
                                continue;
                            if (exclusions != null && exclusions.Contains(proximity.NearbySystemList[i]))
                                continue;
                            expansionList.Add(proximity.NearbySystemList[i]);

                        }
                    }

                }
            }
            return allInRange;
        }

        /// <summary>
        /// Decides whether startSystem connects to the border through systems whose ruling house
        /// CoreDom.Traversal.IsDirectOrIndirectMaster reports as under house. startSystem's own
        /// ruler is not checked; only the systems stepped through after it are.
        /// </summary>
        public bool CanReachBorderThroughSystemsControlledBy([NotNull] House house, [NotNull] StarSystem startSystem)
        {
            // A start beyond MaxDistance fails at once, and one already inside or on the border
            // succeeds without searching.
            if (GetDistanceFromInitial(startSystem) > MaxDistance)
                return false;
            if (IsInTerritoryOrOnBorder(startSystem))
                return true;
            using(var visited = PooledHashSet<StarSystem>.Get())
            using(var expansionList = PooledList<StarSystem>.Get(115))
            {
                // Depth-first search: the last element is popped each round, so the list acts as a
                // stack.
                expansionList.Add(startSystem);
                while(expansionList.Count > 0)
                {
                    var current = expansionList[expansionList.Count-1];
                    expansionList.RemoveAt(expansionList.Count - 1);
                    visited.Add(current);
                    var proximity = current.Get<Engine.ProximitySys.StarProximity>();
                    for(int i=0; i<proximity.NearbySystemList.Count; i++)
                    {
                        var nearbySystem = proximity.NearbySystemList[i];
                        // The border test comes before the populated, distance and ownership
                        // filters, so a bordering system counts as reached whoever rules it.
                        if(BorderSet.Contains(nearbySystem))
                            return true;
                        if (!nearbySystem.IsPopulated())
                            continue;
                        if (GetDistanceFromInitial(nearbySystem) > MaxDistance)
                            continue;
                        if (visited.Contains(nearbySystem))
                            continue;
                        // A system whose ruler fails this test blocks the path through it.
                        if (!CoreDom.Traversal.IsDirectOrIndirectMaster(house, nearbySystem.RulingHouse))
                            continue;
                        expansionList.Add(nearbySystem);
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Step distance from InitialSystem, used for every range check in this class.
        /// </summary>
        public int GetDistanceFromInitial([NotNull] StarSystem starSystem)
        {
            return InitialSystem.GetStepDistance(starSystem);
        }
        #endregion
    }
    /// <summary>
    /// Grows a set of member houses and mirrors their systems into a PhysicalContiguousTerritory
    /// started at the same system with the same distance limit. HouseValidator, when present,
    /// filters which houses may join; when null, every non-null house passes.
    /// </summary>
    internal class PoliticalContiguousTerritory
    {
        private readonly List<House> _HouseList = new List<House>();
        private readonly HashSet<House> HouseSet = new HashSet<House>();
        public IList<House> HouseList { get; private set; }

        public StarSystem InitialSystem { get { return PhysicalTerritory.InitialSystem; } }
        private readonly Game Game;
        private readonly CoreDom CoreDom;
        private readonly PhysicalContiguousTerritory PhysicalTerritory;
        private readonly IValidator<House> HouseValidator;
        #region Constructor
        public PoliticalContiguousTerritory([NotNull]Game game, [NotNull]StarSystem initialSystem, int maxDistance, IValidator<House> houseValidator)
        {
            if (game == null)
                throw new ArgumentNullException("game");
            Game = game;
            HouseValidator = houseValidator;
            // The physical territory rejects a null initialSystem and a non-positive maxDistance.
            PhysicalTerritory = new PhysicalContiguousTerritory(Game, initialSystem, maxDistance);
            CoreDom = Game.Domains.Get<CoreDom>();
            if (CoreDom == null)
                throw new InvalidOperationException("Cannot find CoreDom");
            HouseList = _HouseList.AsReadOnly();
        }
        #endregion

        #region Methods
        /// <summary>
        /// Adds the house when CanAdd allows it and returns whether it was added. A Noble house is
        /// only recorded. A Ruling house contributes its home system, a Leading house every system
        /// of its faction, and an Archon every system of its league.
        /// </summary>
        public bool Add([NotNull]House house)
        {
            if (house == null)
                throw new ArgumentNullException("house");
            if (CanAdd(house, null))
            {
                // The house enters HouseSet before any system is pushed, so AddToPhysical already
                // treats systems of a faction it leads or a league it heads as member systems.
                _HouseList.Add(house);
                HouseSet.Add(house);
                var houseType = house.GetHouseType();
                if (houseType == HouseType.Ruling)
                {
                    AddToPhysical(house.HomeSystem);
                }
                else if (houseType == HouseType.Leading)
                {
                    // Systems are tried in list order. One not yet on the border is skipped by
                    // PhysicalContiguousTerritory.Add, but it can still join through
                    // AddToPhysical's cascade once a neighbour brings it onto the border.
                    var faction = house.GetFaction();
                    for (int i = 0; i < faction.SystemList.Count; i++)
                        AddToPhysical(faction.SystemList[i]);
                }
                else if (houseType == HouseType.Archon)
                {
                    using (PooledList<StarSystem> systemsInLeague = house.GetLeague().GetSystems())
                    {
                        for (int i = 0; i < systemsInLeague.Count; i++)
                            AddToPhysical(systemsInLeague[i]);
                    }
                }
                return true;
            }
            return false;
        }

        public bool Contains([NotNull]House house)
        {
            return HouseSet.Contains(house);
        }

        /// <summary>
        /// Returns true when the house is not yet a member, passes validation, and either has its
        /// home system inside or on the border, or, for a Leading or Archon house, has some other
        /// house under it that could itself be added. On failure a reason is appended to
        /// invalidReason when one is given.
        /// </summary>
        public bool CanAdd([NotNull] House house, LazyText invalidReason)
        {
            if (house == null)
                throw new ArgumentNullException("house");
            if (HouseSet.Contains(house))
            {
                if (invalidReason != null)
                    invalidReason.Append(house, " is already a member");
                return false;
            }
            if (!IsValid(house, invalidReason))
                return false;
            // A house whose HomeSystem is null throws ArgumentNullException from
            // IsInTerritoryOrOnBorder.
            if (PhysicalTerritory.IsInTerritoryOrOnBorder(house.HomeSystem))
                return true;
            HouseType type = house.GetHouseType();
            if (type == HouseType.Leading || type == HouseType.Archon)
            {
                var faction = house.GetFaction();
                for (int i = 0; i < faction.SystemList.Count; i++)
                {
                    House thatHouse = faction.SystemList[i].RulingHouse;
                    // Recursive check without reason text: a Leading house qualifies if any other
                    // ruling house of its faction's systems could be added now.
                    if (thatHouse != null && thatHouse != house && CanAdd(thatHouse, null))
                        return true;
                }
                if (type == HouseType.Archon)
                {
                    var league = faction.League;
                    for (int i = 0; i < league.FactionList.Count; i++)
                    {
                        // An Archon also qualifies through the leading house of any faction in its
                        // league, which may in turn qualify through its own faction's ruling
                        // houses.
                        House thatHouse = league.FactionList[i].GetLeadingHouse();
                        if (thatHouse != null && thatHouse != house && CanAdd(thatHouse, null))
                            return true;
                    }
                }
            }
            if (invalidReason != null)
                invalidReason.Append(house, " is not within range, and neither are any of its neutral vassals");
            return false;
        }

        /// <summary>
        /// Appends each non-member valid house that rules a territory or border system, then
        /// follows it up its chain of masters. Returns the same list for chaining.
        /// </summary>
        public IList<House> AppendAddableRulingHouses(IList<House> houseList)
        {
            using(var set = PooledHashSet<House>.Get())
            {
                for (int i = 0; i < PhysicalTerritory.SystemList.Count; i++)
                {
                    AppendAddableRulingHouses(houseList, set, PhysicalTerritory.SystemList[i]);
                }
                for (int i = 0; i < PhysicalTerritory.BorderList.Count; i++)
                {
                    AppendAddableRulingHouses(houseList, set, PhysicalTerritory.BorderList[i]);
                }
            }
            return houseList;
        }

        /// <summary>
        /// Returns the ruling houses of all systems reached by the physical flood fill, dropping
        /// houses that fail validation unless includeInvalid is true. Each excluded house is turned
        /// into its home system, which blocks the fill there. The returned pooled list belongs to
        /// the caller.
        /// </summary>
        public PooledList<House> GetAllInRange(IList<House> excludeList, bool includeInvalid)
        {
            PooledHashSet<StarSystem> systemExclusions = null;
            if(excludeList != null)
            {
                systemExclusions = PooledHashSet<StarSystem>.Get();
                for(int i=0; i<excludeList.Count; i++)
                {
                    systemExclusions.Add(excludeList[i].HomeSystem);
                }
            }

            using (PooledList<StarSystem> physInRange = PhysicalTerritory.GetAllInRange(systemExclusions))
            {
                var resultList = PooledList<House>.Get(physInRange.Count);
                for(int i=0; i<physInRange.Count; i++)
                {
                    // A null HouseValidator accepts every house here, as in IsValid. A system may
                    // appear with its ruling house even if the same house rules several systems.
                    if (includeInvalid || HouseValidator == null || HouseValidator.IsValid(physInRange[i].RulingHouse, null))
                        resultList.Add(physInRange[i].RulingHouse);
                }
                // The exclusion set exists only when excludeList was given, so it is released here
                // by hand rather than with using.
                if (systemExclusions != null)
                    systemExclusions.Dispose();
                return resultList;
            }
        }

        /// <summary>
        /// Appends member houses whose home system is inside the territory proper; a member whose
        /// home is only on the border is left out.
        /// </summary>
        public IList<House> AppendContainedHousesInPhysicalTerritory(IList<House> houseList)
        {
            for(int i=0; i<_HouseList.Count; i++)
            {
                if (PhysicalTerritory.Contains(_HouseList[i].HomeSystem))
                    houseList.Add(_HouseList[i]);
            }
            return houseList;
        }

        public PooledList<House> GetContainedHousesInPhysicalTerritory()
        {
            // The cast holds because AppendContainedHousesInPhysicalTerritory returns the list it
            // was given, here a pooled list that the caller then owns.
            return (PooledList<House>)AppendContainedHousesInPhysicalTerritory(PooledList<House>.Get(115));
        }

        public bool IsInPhysicalTerritory(StarSystem starSystem)
        {
            return PhysicalTerritory.Contains(starSystem);
        }

        /// <summary>
        /// Returns false when CanAdd refuses. A Noble or Ruling house that can be added counts as
        /// inside. A Leading or Archon house counts only if its faction or league capital can reach
        /// the border through systems ruled by it or its vassals.
        /// </summary>
        public bool IsInPhysicalTerritoryIfAdded([NotNull] House house)
        {
            if (house == null)
                throw new ArgumentNullException("house");
            if(CanAdd(house, null))
            {
                HouseType type = house.GetHouseType();
                if (type == HouseType.Noble || type == HouseType.Ruling)
                    return true;
                else if(type == HouseType.Leading)
                {
                    Faction faction = house.GetFaction();
                    return PhysicalTerritory.CanReachBorderThroughSystemsControlledBy(house, faction.CapitalSystem);
                }
                else if(type == HouseType.Archon)
                {
                    League league = house.GetLeague();
                    return PhysicalTerritory.CanReachBorderThroughSystemsControlledBy(house, league.GetCapitalSystem());
                }
            }
            return false;
        }

        /// <summary>
        /// Throws unless vassalHouse is a direct or indirect vassal of the master. Returns true
        /// when the vassal has a home system, is not a member, is valid, and the master can be
        /// added. For a Leading or Archon master, the vassal's home system must also reach the
        /// border through systems under the master; a Ruling master needs no path. Any other master
        /// type throws.
        /// </summary>
        public bool IsInPhysicalTerritoryAndAddableIfMasterIsAdded(House directOrIndirectMasterHouse, House vassalHouse)
        {
            if (directOrIndirectMasterHouse == null)
                throw new ArgumentNullException("directOrIndirectMasterHouse");
            if (vassalHouse == null)
                throw new ArgumentNullException("vassalHouse");
            if (!CoreDom.Traversal.IsDirectOrIndirectMaster(directOrIndirectMasterHouse, vassalHouse))
                throw new InvalidOperationException(vassalHouse + " is not a direct or indirect vassal of " + directOrIndirectMasterHouse);
            //If the vassal house has a home system
            //and is not already in the territory
            //and is valid
            //and master can be added
            //and there is a path to the territory border through systems ruled by master
            //then they can be added when the masterhouse is added.
            if (vassalHouse.HomeSystem != null
                && !HouseSet.Contains(vassalHouse)
                && IsValid(vassalHouse, null)
                && CanAdd(directOrIndirectMasterHouse, null))
            {
                var masterType = directOrIndirectMasterHouse.GetHouseType();
                if (masterType == HouseType.Ruling)
                    return true;
                else if (masterType == HouseType.Leading)
                {
                    Faction masterFaction = directOrIndirectMasterHouse.GetFaction();
                    return PhysicalTerritory.CanReachBorderThroughSystemsControlledBy(directOrIndirectMasterHouse, vassalHouse.HomeSystem);
                }
                else if (masterType == HouseType.Archon)
                {
                    League masterLeague = directOrIndirectMasterHouse.GetLeague();
                    return PhysicalTerritory.CanReachBorderThroughSystemsControlledBy(directOrIndirectMasterHouse, vassalHouse.HomeSystem);
                }
                else
                    throw new InvalidOperationException("CoreDom.Traversal.IsDirectOrIndirectMaster returned true for master = " + directOrIndirectMasterHouse + " and subject =  " + vassalHouse + ", but the former is a " + masterType + " house");
            }
            return false;
        }
        public int GetDistanceFromInitial([NotNull] StarSystem starSystem)
        {
            return PhysicalTerritory.GetDistanceFromInitial(starSystem);
        }
        #endregion

        #region Helpers
        /// <summary>
        /// Moves a system into the physical territory, then walks the systems this put on the
        /// border. A border system whose faction's leading house, or whose league's archon house,
        /// is a member is pulled in too. Its new border systems are appended to the same list, and
        /// the loop rereads Count, so it keeps going. Example: adding A borders B and C; B belongs
        /// to a member leading house, so B is added and its neighbour D is appended, then C and D
        /// are checked in turn.
        /// </summary>
        private void AddToPhysical(StarSystem system)
        {
            using(PooledList<StarSystem> addedToBorder = PhysicalTerritory.Add(system))
            {
                for(int i=0; i<addedToBorder.Count; i++)
                {
                    var testForFaction = addedToBorder[i].Faction;
                    if (testForFaction != null)
                    {
                        bool foundFactionHouse = false;
                        var factionLeadingHouse = testForFaction.GetLeadingHouse();
                        if (factionLeadingHouse != null && HouseSet.Contains(factionLeadingHouse))
                        {
                            PhysicalTerritory.Add(addedToBorder[i], addedToBorder);
                            foundFactionHouse = true;
                        }
                        if (!foundFactionHouse)
                        {
                            var league = testForFaction.League;
                            if (league != null)
                            {
                                var archonHouse = league.GetArchonHouse();
                                if (archonHouse != null && HouseSet.Contains(archonHouse))
                                {
                                    PhysicalTerritory.Add(addedToBorder[i], addedToBorder);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A null house is never valid; a null HouseValidator accepts every other house.
        /// </summary>
        private bool IsValid(House house, LazyText invalidReason)
        {
            return house != null && (HouseValidator == null || HouseValidator.IsValid(house, invalidReason));
        }

        private void AppendAddableRulingHouses(IList<House> houseList, PooledHashSet<House> set, StarSystem starSystem)
        {
            House current = starSystem.RulingHouse;
            // The shared set ends a walk at a house already reached from an earlier system, whose
            // masters were handled by that earlier walk, and keeps any house from being appended
            // twice.
            while(current != null && !set.Contains(current) && !HouseSet.Contains(current) && IsValid(current, null))
            {
                set.Add(current);
                houseList.Add(current);
                current = CoreDom.Traversal.GetMaster(current);
            }
        }
        #endregion
    }
}
