/*
 * Manages the star map. It wires up map generation, registers map modes and handles the
 * depopulation and repopulation of star systems. It also provides a Dijkstra traverser over linked
 * systems that can treat colonized or populated systems as walls. Awake must run before
 * NewGameGenerated, GameLoaded, Depopulate or Repopulate, because it creates the generator and
 * caches the CoreDom and PoliticsDom references those methods use. Depopulation and repopulation
 * each publish their event twice: first on the system's own event, then on the domain-wide one, so
 * listeners can subscribe per system or globally.
 */
#region

using System;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Initialisation;
using Telmetra.StarDynasties.Engine.Simulation.Map;
using Telmetra.StarDynasties.Engine.Simulation.Map.Creator;
using Telmetra.StarDynasties.Engine.Simulation.Map.Generation;
using Telmetra.StarDynasties.Engine.Simulation.Map.Terrain;
using Telmetra.StarDynasties.Engine.Simulation.Politics;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Scripts;
using Telmetra.StarDynasties.Engine.Simulation.StoryEvents;
using Telmetra.StarDynasties.Engine.Utility;
using Telmetra.StarDynasties.Engine.Views;

#endregion

namespace Telmetra.StarDynasties.Engine
{
    internal class MapDom : Domain
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(MapDom));

        public const int NumSystems = 314;
        public const int NumColonizedSystems = 115;
        public const float Width = 2200;
        public const float Height = 2200;

        public StarSystemDepopulatedEvent StarSystemDepopulatedEvent { get; private set; }
        public StarSystemRepopulatedEvent StarSystemRepopulatedEvent { get; private set; }
        public FactionFragmentationCache FactionFragmentation { get; private set; }
        internal StoryEventsList<StoryEventWhenStarSystemColonyRebuilt, StarSystem> StoryEventsOnColonyRebuilt { get; private set; }


        /// <summary>
        /// Modes added through AddMapMode are exposed by MapModes in the order the graph's
        /// GetOrdered returns, not in insertion order.
        /// </summary>
        private DirectedTypeGraph<IMapMode> MapModeGraph = new DirectedTypeGraph<IMapMode>();
        public IEnumerable<IMapMode> MapModes
        {
            get { return MapModeGraph.GetOrdered(); }
        }

        private CoreDom CoreDom;
        private ProximitySys.ProximityDom Proximity;
        private PoliticsDom Politics;
        private InitialisationDom InitialisationDom;

        private MapGenerator MapGenerator;
        public Func<IList<StarSystemView>, bool> MapValidator;
        public GetWithinRangeTraverser GetWithinRange { get; private set; }

        /// <summary>
        /// Terrain configs are initialised at construction, before Awake, so they exist when
        /// AddTerrain.Do runs in NewGameGenerated.
        /// </summary>
        public MapDom()
        {
            AddTerrain.InitializeConfigs();
        }

        /// <summary>
        /// Registers the colony-rebuilt story event list with StoryEventsDom, and adds a map-based
        /// player faction picker to InitialisationDom. The other domains fetched here must already
        /// be registered in Game.Domains.
        /// </summary>
        public override void Awake()
        {
            Game.Domains.Get<StoryEventsDom>().Add(StoryEventsOnColonyRebuilt = new StoryEventsList<StoryEventWhenStarSystemColonyRebuilt, StarSystem>(Game));
            MapGenerator = new MapGenerator(Game);
            GetWithinRange = new GetWithinRangeTraverser();

            CoreDom = Game.Domains.Get<CoreDom>();
            Proximity = Game.Domains.Get<ProximitySys.ProximityDom>();
            Politics = Game.Domains.Get<PoliticsDom>();
            InitialisationDom = Game.Domains.Get<InitialisationDom>();

            StarSystemDepopulatedEvent = new StarSystemDepopulatedEvent();
            StarSystemRepopulatedEvent = new StarSystemRepopulatedEvent();

            InitialisationDom.AddPlayerFactionPicker(new MapPlayerFactionPicker(Game));

            FactionFragmentation = new FactionFragmentationCache(Game);
        }

        public override void NewGameGenerated()
        {
            // The generator runs before terrain is added, so AddTerrain.Do works on a generated
            // map.
            MapGenerator.NewGameGenerated();
            AddTerrain.Do(Game);
        }

        public override void GameLoaded()
        {
            MapGenerator.GameLoaded();
        }

        public void AddMapMode(IMapMode mapMode)
        {
            MapModeGraph.AddInstance(mapMode);
        }

        /// <summary>
        /// The previous faction is read first because ChangeFactionOfStarSystem sets it to null,
        /// and the event arguments must carry the faction that was lost. The ruling house is
        /// cleared before the faction change.
        /// </summary>
        internal void Depopulate(StarSystem starSystem)
        {
            var faction = starSystem.Faction;

            CoreDom.EdgeChanges.ClearRulingHouse(starSystem);
            CoreDom.EdgeChanges.ChangeFactionOfStarSystem(starSystem, null, true);

            Log.Info(starSystem + " has been depopulated");
            var args = new StarSystemDepopulatedArgs(starSystem, faction);
            // Trigger StarSystemDepopulatedEvent on the star system and on the domain
            starSystem.Get<StarSystemDepopulatedEvent>().Publish(args);
            StarSystemDepopulatedEvent.Publish(args);
        }

        internal void Repopulate(StarSystem starSystem, Faction faction)
        {
            // The faction is assigned before the new house is generated, so the generator sees the
            // system under its new faction. The args object is disposed when the using block ends,
            // after NewHouse has consumed it.
            CoreDom.EdgeChanges.ChangeFactionOfStarSystem(starSystem, faction, true);

            using (var args = NewHouseArgs.Get(starSystem))
            {
                args.SetAsRulingHouse = true;
                Politics.GenerateNew.NewHouse(args);
            }

            Log.Info(starSystem + " has been repopulated");
            var repopulatedArgs = new StarSystemRepopulatedArgs(starSystem, faction);
            // Trigger StarSystemRepopulatedEvent on the star system and on the domain
            starSystem.Get<StarSystemRepopulatedEvent>().Publish(repopulatedArgs);
            StarSystemRepopulatedEvent.Publish(repopulatedArgs);
        }

        /// <summary>
        /// Appends to a list the systems within a number of steps of a start system.
        /// </summary>
        internal class GetWithinRangeTraverser : LinkedSystemTraverser
        {
            /// <summary>
            /// Per-call state, kept in fields because ExploreNode takes no extra arguments. The
            /// single shared GetWithinRange instance overwrites these on every call, so calls must
            /// not overlap.
            /// </summary>
            private IList<StarSystem> WithinRangeList;
            private bool ExcludeStart;

            public void AppendWithinRange(StarSystem starSystem, int range, bool isColonizedImpassable, bool isPopulatedImpassable, bool isStartAlwaysPassable, bool excludeStart, IList<StarSystem> withinRangeList)
            {
                WithinRangeList = withinRangeList;
                ExcludeStart = excludeStart;
                Traverse(starSystem, range, null, isColonizedImpassable, isPopulatedImpassable, isStartAlwaysPassable);
                // Clearing the list afterwards stops the traverser from keeping the caller's list
                // alive.
                WithinRangeList = null;
            }

            /// <summary>
            /// Called by the base traverser for each reached node. The start system is skipped only
            /// when ExcludeStart is set; the path length is not used here.
            /// </summary>
            protected override void ExploreNode(StarSystem currentNode, int lengthOfShortestPath)
            {
                if (!ExcludeStart || currentNode != StartSystem)
                    WithinRangeList.Add(currentNode);
            }
        }

        /// <summary>
        /// Walks LinkedSystemList links, each costing one step. Optional flags stop the traversal
        /// from expanding through colonized or populated systems.
        /// </summary>
        internal class LinkedSystemTraverser : DijkstraGraphTraverser<StarSystem>
        {
            protected StarSystem StartSystem { get; private set; }

            private bool IsColonizedImpassible;
            private bool IsPopulatedImpassible;
            private bool IsStartAlwaysPassable;

            public LinkedSystemTraverser()
            {
                IsColonizedImpassible = false;
                IsPopulatedImpassible = false;
                IsStartAlwaysPassable = false;
            }

            /// <summary>
            /// The flags are set only for this call and reset to false afterwards, so a later call
            /// that goes straight to the three-argument base Traverse runs unrestricted. Returns
            /// whatever distance the base traversal reports.
            /// </summary>
            public int Traverse(StarSystem startNode, int maxTraversalDistance, StarSystem haltNode, bool isColonizedImpassable, bool isPopulatedImpassable, bool isStartAlwaysPassable)
            {
                StartSystem = startNode;
                IsColonizedImpassible = isColonizedImpassable;
                IsPopulatedImpassible = isPopulatedImpassable;
                IsStartAlwaysPassable = isStartAlwaysPassable;
                int distance = this.Traverse(startNode, maxTraversalDistance, haltNode);
                IsColonizedImpassible = false;
                IsPopulatedImpassible = false;
                IsStartAlwaysPassable = false;
                return distance;
            }

            protected override void AddAllNeighboursToFrontier(StarSystem currentNode, int distance)
            {
                // Example: with isColonizedImpassable and isStartAlwaysPassable both true and a
                // colonized start, the start still expands. A colonized neighbour can be reached,
                // but nothing beyond it is added through it, so walls are included as nodes but
                // never crossed.
                if (((currentNode == StartSystem && IsStartAlwaysPassable)) || ((!IsColonizedImpassible || !currentNode.IsColonized) && (!IsPopulatedImpassible || !currentNode.IsPopulated())))
                {
                    foreach (var neighbour in currentNode.LinkedSystemList)
                    {
                        this.AddNeighbourToFrontier(currentNode, neighbour, distance + 1);
                    }
                }
            }
        }
    }
}
