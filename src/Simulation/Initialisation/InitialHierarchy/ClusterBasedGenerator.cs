/*
 * Gathers the colonized star systems, clusters them into sovereign domains and turns each domain
 * into one faction or, when it is too large, into a league of several factions. Domains with at
 * most six systems become a single faction. Larger ones are clustered again into smaller groups,
 * the largest of which founds a league that the others join. Group holds a medoid system plus its
 * members and measures closeness as step distance. Groups come from a pool, and Generate disposes
 * each one once its faction exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Politics;
using Telmetra.StarDynasties.Engine.Simulation.Politics.Scripts;
using Telmetra.StarDynasties.Engine.Utility;
using log4net;

namespace Telmetra.StarDynasties.Engine.Simulation.Initialisation.InitialHierarchy {
	#region Declaration

	internal class ClusterBasedGenerator {

		#region Static fields

		private static readonly ILog Log = log4net.LogManager.GetLogger(typeof(ClusterBasedGenerator));
		/// <summary>
		/// Limits for the two clustering passes and for the size at which a domain is split into a
		/// league; Generate shows how each is applied.
		/// </summary>
		public const int MaxSovereignDomain = 18;
		public const int MinSovereignDomainSize = 3;
		public const int MaxFactionSize = 6;
		public const float LeagueSystemsToFactionRatio = 3.75f;
		public const int MinLeagueFactionSize = 2;

		#endregion


		#region Internal fields

		private readonly Game Game;
		private readonly CoreDom CoreDom;
		private readonly PoliticsDom PoliticsDom;

		#endregion

		#region Constructor

		public ClusterBasedGenerator(Game game) {
			Game = game;
			CoreDom = Game.Domains.Get<CoreDom>();
			PoliticsDom= Game.Domains.Get<PoliticsDom>();
		}

		#endregion


		#region Methods

			#region Public methods

		public void Generate() {
			// Pooled list with an initial capacity of 115; the using block hands it back once
			// generation ends.
			using (var colonizedSystems = PooledList<StarSystem>.Get(115)) {

				for (int i = 0; i < Game.Galaxy.AllStarSystemList.Count; i++) {
					if (Game.Galaxy.AllStarSystemList[i].IsColonized)
						colonizedSystems.Add(Game.Galaxy.AllStarSystemList[i]);
				}

				using (var sovDomList = KMedoidsClusterer.Do(Game.Random, colonizedSystems, MaxSovereignDomain, MinSovereignDomainSize)) {
					for (int i = 0; i < sovDomList.Count; i++) {
						if (sovDomList[i].SystemList.Count <= MaxFactionSize) {
							AddFaction(sovDomList[i]);
						} else {
							// A domain of 14 systems gives Math.Round(14/3.75) = Math.Round(3.73)
							// = 4 factions, and one of 7 gives Math.Round(1.87) = 2.
							var numOfFactions = (int) Math.Round(sovDomList[i].SystemList.Count/LeagueSystemsToFactionRatio);
							PooledList<Group> factionList = null;
							// Up to 8 clustering attempts, each disposing the previous result
							// first; if every attempt still has an oversized group, the eighth
							// result is used as it is.
							for (int j = 0; j < 8; j++) {
								bool found = true;
								if (factionList != null)
									factionList.Dispose();

								factionList = KMedoidsClusterer.Do(Game.Random, sovDomList[i].SystemList, numOfFactions, MinLeagueFactionSize);
								for (int k = 0; k < factionList.Count; k++) {
									// A group is rejected when it has more than MaxFactionSize - 1
									// systems, so an accepted split has at most 5 systems per
									// faction.
									if (factionList[k].SystemList.Count > MaxFactionSize - 1) {
										found = false;
										break;
									}
								}
								if (found)
									break;
							}

							using (var newFactionList = PooledList<Faction>.Get(factionList.Count)) {
								// Sorted by descending system count, so newFactionList[0] is the
								// largest faction, and it becomes the league founder below.
								factionList.QuickSort((s1, s2) => s2.SystemList.Count - s1.SystemList.Count);

								for (int k = 0; k < factionList.Count; k++) {
									newFactionList.Add(AddFaction(factionList[k]));
									// The group is no longer needed once its faction is built, so
									// it goes back to the pool here.
									factionList[k].Dispose();
								}
								PoliticsDom.League.CreateNewLeague(newFactionList[0]);
								for (int k = 1; k < newFactionList.Count; k++) {
									// Every remaining faction joins the league that was just
									// created on the first faction.
									CoreDom.EdgeChanges.ChangeLeagueOfFaction(newFactionList[k], newFactionList[0].League, true);
								}
							}

							factionList.Dispose();
						}
						sovDomList[i].Dispose();
					}
				}
			}
		}

			#endregion


			#region Private methods

		/// <summary>
		/// Creates a faction from a group. The medoid joins first and is made capital, then the
		/// faction is named and the other members join. The medoid check in the loop keeps it from
		/// being added twice.
		/// </summary>
		private Faction AddFaction(Group group) {
			var faction = CoreDom.NodeChanges.CreateFaction();
			AddSystem(group.Medoid, faction);
			CoreDom.EdgeChanges.SetCapitalSystem(group.Medoid);
			PoliticsDom.SetName(faction);

			for (int i = 0; i < group.SystemList.Count; i++) {
				if (group.SystemList[i] != group.Medoid) {
					AddSystem(group.SystemList[i], faction);
				}
			}

			return faction;
		}

		/// <summary>
		/// Moves the system into the faction and generates a new ruling house for it, with members
		/// and a head.
		/// </summary>
		private void AddSystem(StarSystem system, Faction faction) {
			CoreDom.EdgeChanges.ChangeFactionOfStarSystem(system, faction, true);
			using (var newHouseArgs = NewHouseArgs.Get(system)) {
				newHouseArgs.GenerateMembersAndHead = true;
				newHouseArgs.SetAsRulingHouse = true;
				PoliticsDom.GenerateNew.NewHouse(newHouseArgs);
			}
		}

			#endregion

		#endregion
	}

	#endregion

	#region Group

	/// <summary>
	/// Pooled cluster of star systems around a medoid; the medoid is always the first entry in the
	/// list when a group is handed out.
	/// </summary>
	internal class Group : DisposablePooledObject {
		public static Group Get(StarSystem medoid, float similarityMultiplier) {
			var group = Get<Group>(() => new Group());
			group.Medoid = medoid;
			group.SimilarityMultiplier = similarityMultiplier;
			group._SystemList.Add(medoid);
			return group;
		}

		private float SimilarityMultiplier;

		public IList<StarSystem> SystemList { get; private set; }

		public StarSystem Medoid { get; private set; }

		private readonly List<StarSystem> _SystemList = new List<StarSystem>();

		private Group () {
			// SystemList is a read-only view of _SystemList, so callers can only change membership
			// through the methods below.
			SystemList = _SystemList.AsReadOnly();
		}

		/// <summary>
		/// Empties the group before it returns to the pool, so the next Get starts with only the
		/// new medoid.
		/// </summary>
		protected override void OnRelease() {
			base.OnRelease();
			_SystemList.Clear();
			Medoid = null;
		}

		/// <summary>
		/// Moves every non-medoid member into the given list and leaves the group holding just its
		/// medoid.
		/// </summary>
		public void AppendAllNonMedoidAndClear(IList<StarSystem> list) {
			if (list == null)
				throw new ArgumentNullException("list");

			for (int i = 0; i < _SystemList.Count; i++) {
				if (_SystemList[i]!=Medoid) {
					list.Add(_SystemList[i]);
				}
			}

			_SystemList.Clear();
			_SystemList.Add(Medoid);
		}

		public void AddPoint(StarSystem system) {
			if (system == null)
				throw new ArgumentNullException("system");

			// Contains is a linear scan; duplicates are silently ignored.
			if(!_SystemList.Contains(system))
				_SystemList.Add(system);
		}

		/// <summary>
		/// Picks the member with the lowest total step distance to all members, which takes O(n²)
		/// distance calls. For A, B and C in a row one step apart, the sums are 3, 2 and 3, so B
		/// wins. Because the comparison is strict, ties keep the earlier member. Returns true only
		/// when the medoid actually changed.
		/// </summary>
		public bool UpdateMedoid() {
			var minSumOfSim = float.MaxValue;
			StarSystem minSumOfSimSystem = null;
			for (int i = 0; i < _SystemList.Count; i++) {
				var sumOfSim = 0f;
				for (int j = 0; j < _SystemList.Count; j++) {
					sumOfSim += GetSimilarity(_SystemList[i], _SystemList[j]);
				}
				if (sumOfSim < minSumOfSim) {
					minSumOfSim = sumOfSim;
					minSumOfSimSystem = _SystemList[i];
				}
			}
			if (minSumOfSimSystem == Medoid)
				return false;

			Medoid = minSumOfSimSystem;
			return true;
		}

		public float GetSimilarityToMedoid(StarSystem system) {
			return GetSimilarity(Medoid, system);
		}
		
		/// <summary>
		/// Smaller values mean closer systems, since this is the step distance.
		/// </summary>
		private float GetSimilarity(StarSystem system, StarSystem other)
		{
			return system.GetStepDistance(other);
		}


	}


	#endregion
}
