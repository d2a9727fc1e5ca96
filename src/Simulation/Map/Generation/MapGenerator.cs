/*
 * Builds a new galaxy. MapLayout places the stars, each star gets a random unused name, and
 * MapLinker links them. An optional validator checks the result. Step distances are then computed
 * by a breadth-first search over the links, and MapColonizer spreads colonies from the seed stars.
 * Step distances must exist before colonizing, because the colonizer reads them. After a load,
 * only the step distances are rebuilt.
 */
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.ProximitySys;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Utility;
using Telmetra.StarDynasties.Engine.Views;

namespace Telmetra.StarDynasties.Engine.Simulation.Map.Generation
{
	class MapGenerator
	{
		public const int NumColonizedSystems = 115;
		private const int NumSystemsInColonizableRegion = 200;
		/// <summary>
		/// 200 + 115 - 1 = 314 systems. This value also sizes the pooled view list.
		/// </summary>
		public const int NumSystems = NumSystemsInColonizableRegion + NumColonizedSystems - 1;
		public const float Width = 2200;
		public const float Height = 2200;
		private static readonly List<string> StarNameList;

		private readonly Game Game;
		private readonly MapDom MapDom;
		private readonly CoreDom CoreDom;
		private readonly ProximityDom ProximityDom;
		private readonly MapLinker Linker;
		private readonly MapColonizer Colonizer;

		static MapGenerator()
		{
			StarNameList = Parameters.LoadStringList(Parameters.GetString("Map.StarNameList"));
		}

		public MapGenerator(Game game)
		{
			Game = game;
			CoreDom = Game.Domains.Get<CoreDom>();
			MapDom = Game.Domains.Get<MapDom>();
			ProximityDom = Game.Domains.Get<ProximityDom>();
			Linker = new MapLinker(Game);
			Colonizer = new MapColonizer(Game, NumColonizedSystems);
		}

		public void NewGameGenerated()
		{
			GenerateStarSet();
			Linker.Link();
			// When a validator is set, it receives a view of every system, and a false result
			// aborts generation with an exception.
			if (MapDom.MapValidator != null)
			{
				using (var viewList = PooledList<StarSystemView>.Get(NumSystems))
				{
					for (var i = 0; i < Game.Galaxy.AllStarSystemList.Count; ++i)
					{
						viewList.Add(Game.ViewManager.GetView<StarSystemView>(Game.Galaxy.AllStarSystemList[i]));
					}
					if (!MapDom.MapValidator(viewList))
					{
						throw new System.InvalidOperationException();
					}
				}
			}
			IdentifyStepDistancesForAllSystems();
			Colonizer.ColonizeNonSeed();
		}

		public void GameLoaded()
		{
			IdentifyStepDistancesForAllSystems();
		}

		private void GenerateStarSet()
		{
			// Stars in the colonized region are marked as colonized space, and the sub-region
			// centroids among them become the colonized seeds that MapColonizer grows from.
			var layout = new MapLayout(Game, NumSystemsInColonizableRegion, NumColonizedSystems - 1, Width, Height);
			var unusedNames = new List<string>(StarNameList);
			for (var i = 0; i < layout.StarList.Count; ++i)
			{
				// Each drawn entry is removed from unusedNames, so a later star cannot draw it
				// again.
				var nameIndex = Game.Random.Next(unusedNames.Count);
				var star = CoreDom.NodeChanges.CreateStarSystem(unusedNames[nameIndex],
				                                          layout.StarList[i].X,
				                                          layout.StarList[i].Y);
				unusedNames.RemoveAt(nameIndex);
				if (layout.StarList[i].Region == MapLayout.Region.Colonized)
				{
					star.IsInColonizedSpace = true;
					if (layout.StarList[i].IsSubRegionCentroid)
					{
						star.IsColonized = true;
					}
				}
			}
		}

		internal void IdentifyStepDistancesForAllSystems()
		{
			foreach (var star in Game.Galaxy.AllStarSystemList)
			{
				IdentifyStepDistancesFor(star);
			}
		}

		private void IdentifyStepDistancesFor(StarSystem starSystem)
		{
			// Breadth-first search from starSystem that stores hop counts on starSystem itself. A
			// system is queued only if it is neither visited nor already queued, so the first
			// depth recorded is the shortest. Example on a chain A-B-C, starting from A: A=0, B=1,
			// C=2. Systems that cannot be reached get no entry.
			var newlyIdentified = new Queue<Tuple<StarSystem, int>>();
			var allList = new List<StarSystem>();
			allList.Add(starSystem);
			((IStarSystemDataAccess)starSystem).SetStepDistance(starSystem, 0);
			foreach (var linkedSystem in starSystem.LinkedSystemList)
			{
				newlyIdentified.Enqueue(new Tuple<StarSystem, int>(linkedSystem, 1));
			}
			while (newlyIdentified.Count > 0)
			{
				var ss = newlyIdentified.Dequeue();
				allList.Add(ss.Item1);
				((IStarSystemDataAccess)starSystem).SetStepDistance(ss.Item1, ss.Item2);
				foreach (var linkedSystem in ss.Item1.LinkedSystemList)
				{
					if (!allList.Contains(linkedSystem) &&
					    newlyIdentified.FirstOrDefault(ss2 => ss2.Item1 == linkedSystem) == null)
					{
						newlyIdentified.Enqueue(new Tuple<StarSystem, int>(linkedSystem, ss.Item2 + 1));
					}
				}
			}
		}
	}
}
