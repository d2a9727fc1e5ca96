/*
 * Grows the seed colonies into exactly TargetNumColonized colonized systems that form one linked
 * cluster. ColonizeNonSeed calls RandomlyColonizeSystems to bring the colonized count back up to
 * the target. It then calls ExtendConnectedColonizedSystems to walk out from the seeds and clears
 * whatever that walk does not reach. AreAllColonizedSystemsConnected does the final check. The
 * only shared state is each system's IsColonized flag, and step distances must already be set.
 */
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.ProximitySys;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.Simulation.Map.Generation
{
	class MapColonizer
	{
		private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof (MapColonizer));

		private readonly Game Game;
		private readonly ProximityDom ProximityDom;
		private readonly int TargetNumColonized;

		public MapColonizer(Game game, int targetNumColonized)
		{
			Game = game;
			TargetNumColonized = targetNumColonized;
			ProximityDom = Game.Domains.Get<ProximityDom>();
		}

		/// <summary>
		/// Seeds stay colonized through every reset, and only non-seed systems are cleared. The
		/// method returns only after a connected configuration of the full target size is found.
		/// </summary>
		public void ColonizeNonSeed()
		{
			var seedList = Game.Galaxy.AllStarSystemList.Where(s => s.IsColonized).ToList();
			if (seedList.Count == 0)
			{
				throw new System.InvalidOperationException("Call made with no seed systems already colonized");
			}
			Log.Debug("Colonizing map from an initial set of " + seedList.Count + " seed systems");
			var lastColonizedCount = 0;
			while (true)
			{
				RandomlyColonizeSystems();
				var colonizedSystemList = new List<StarSystem>(seedList);
				ExtendConnectedColonizedSystems(colonizedSystemList);
				// Example with a target of 115: if the seeds reach only 90 systems, the other 25
				// are cleared and the next pass adds 25 new random picks. If a pass reaches the
				// same count as the pass before, growth has stalled and everything except the
				// seeds is reset.
				if (colonizedSystemList.Count != TargetNumColonized)
				{
					if (colonizedSystemList.Count == lastColonizedCount)
					{
						foreach (var starSystem in Game.Galaxy.AllStarSystemList)
						{
							if (starSystem.IsColonized && !seedList.Contains(starSystem))
							{
								starSystem.IsColonized = false;
							}
						}
						lastColonizedCount = 0;
						Log.Debug("Cannot colonize any more systems, restarting");
						continue;
					}
					lastColonizedCount = colonizedSystemList.Count;
					foreach (var starSystem in Game.Galaxy.AllStarSystemList)
					{
						if (starSystem.IsColonized && !colonizedSystemList.Contains(starSystem))
						{
							starSystem.IsColonized = false;
						}
					}
					Log.Debug("Colonized " + colonizedSystemList.Count + " systems");
					continue;
				}
				// Reaching the target from the seed set as a whole does not prove that the seeds
				// link to one another, so connectivity is checked again from a single system.
				if (AreAllColonizedSystemsConnected())
				{
					Log.Debug("Configuration found, success");
					break;
				}
				Log.Debug("Cannot find valid configuration, restarting");
				foreach (var starSystem in Game.Galaxy.AllStarSystemList)
				{
					if (starSystem.IsColonized && !seedList.Contains(starSystem))
					{
						starSystem.IsColonized = false;
					}
				}
				lastColonizedCount = 0;
			}
		}

		private void RandomlyColonizeSystems()
		{
			var unColonizedSystemList = Game.Galaxy.AllStarSystemList.Where(s => !s.IsColonized && s.IsInColonizedSpace).ToList();
			unColonizedSystemList.Shuffle(Game.Random);
			// Example: with a target of 115 and 40 already colonized, this takes the first 75
			// shuffled candidates in colonized space.
			var numStillNeeded = TargetNumColonized - Game.Galaxy.AllStarSystemList.Count(s => s.IsColonized);
			for (var i = 0; i < numStillNeeded; ++i)
			{
				unColonizedSystemList[i].IsColonized = true;
			}
		}

		private bool AreAllColonizedSystemsConnected()
		{
			// The walk starts from the first colonized system only, so the result is true only
			// when that system's cluster covers every colonized system.
			var colonizedSystemList = new List<StarSystem>();
			for (var i = 0; i < Game.Galaxy.AllStarSystemList.Count; ++i)
			{
				if (Game.Galaxy.AllStarSystemList[i].IsColonized)
				{
					colonizedSystemList.Add(Game.Galaxy.AllStarSystemList[i]);
					break;
				}
			}
			ExtendConnectedColonizedSystems(colonizedSystemList);
			return colonizedSystemList.Count == Game.Galaxy.AllStarSystemList.Count(s => s.IsColonized);
		}

		private void ExtendConnectedColonizedSystems(List<StarSystem> connectedList)
		{
			// Proximity is recalculated before each walk. The index loop also visits systems
			// appended during the walk, so the list grows into the whole reachable set. A
			// neighbour joins only if it is colonized and no more than two steps away.
			ProximityDom.CalculateProximityForAllSystemsBeforePopulation();
			for (var i = 0; i < connectedList.Count; ++i)
			{
				foreach (var linked in connectedList[i].Get<StarProximity>().NearbySystemList)
				{
					if (linked.IsColonized && connectedList[i].GetStepDistance(linked) <= 2 && !connectedList.Contains(linked))
					{
						connectedList.Add(linked);
					}
				}
			}
		}

		private class Vector2
		{
			public float X { get; private set; }
			public float Y { get; private set; }

			public Vector2(float x, float y)
			{
				X = x;
				Y = y;
			}
		}
	}
}
