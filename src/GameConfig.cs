/*
 * Holds the settings for one new game and, once per process, builds a shared catalogue of starting
 * traits by reflection. The catalogue keeps mandatory-group traits ahead of the rest, both after
 * the initial sort and when AddStartingTrait adds more; outside code sees it read-only through
 * StartingTraitList.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using Telmetra.StarDynasties.Engine.Appearance;
using Telmetra.StarDynasties.Engine.Reflection;
using Telmetra.StarDynasties.Engine.Simulation.Roles;
using Telmetra.StarDynasties.Engine.Utility;
using Telmetra.StarDynasties.Engine.Views;

namespace Telmetra.StarDynasties.Engine {
	public class GameConfig {
		internal int NumSetPlayerAttempts;

		private static int NextUniqueID = 0;

		private static List<IStartingTrait> _StartingTraitList;
		public static IList<IStartingTrait> StartingTraitList;


		/// <summary>
		/// Interlocked.Increment keeps IDs distinct across threads; the first config created gets
		/// 1.
		/// </summary>
		public readonly int UniqueID = Interlocked.Increment(ref NextUniqueID);

		public readonly List<IStartingTrait> ChosenStartingTraitList = new List<IStartingTrait>();
		public bool ShowTutorial;
		public bool StartInDebugMode;
		public BiologicalSex? LeaderSex;
		public bool StartInStoryMode;
		public bool EnableNegotiationPrototyping;
		public HouseRole PlayerSkillStrength;
		public Func<IList<StarSystemView>, bool> ValidateMap;
		public IPortrait PlayerPortrait;

		public HouseFlag Flag;
		public string CharacterName;
		public string HouseName;
		public string FactionName;
		public int Seed = -1;
		public int AgeOfGalaxyInYears = 20;
		public Difficulty Difficulty = Difficulty.Medium;
		public StartingPositionStrength StartingPositionStrength = StartingPositionStrength.Average;


		static GameConfig() {
			_StartingTraitList = new List<IStartingTrait>();

			Type[] types = typeof(GameConfig).Assembly.GetTypes();
			for (int i = 0; i < types.Length; i++) {
				// Only non-abstract IStartingTraitInternal types with a public parameterless
				// constructor are created here, so a bare StartingTrait, whose constructors all
				// need a name, is never picked up.
				if (!types[i].IsAbstract && typeof(IStartingTraitInternal).IsAssignableFrom(types[i])
				    && types[i].GetConstructor(Type.EmptyTypes) != null) {
					_StartingTraitList.Add(ReflectionHelper.CreateInstance(types[i]) as IStartingTrait);
				}
			}
			// The read-only wrapper shares the underlying list, so the sort below and later
			// AddStartingTrait calls show through it.
			StartingTraitList = _StartingTraitList.AsReadOnly();

			Utility.Sorting.QuickSort<IStartingTrait>(_StartingTraitList, (t1, t2) => {
				return t1.IsInMandatoryGroup && !t2.IsInMandatoryGroup ? -1 : (!t1.IsInMandatoryGroup && t2.IsInMandatoryGroup ? 1 : 0);
			});
		}

		internal static void AddStartingTrait(IStartingTraitInternal trait) {
			// A mandatory trait goes just before the first non-mandatory entry, keeping the
			// mandatory group contiguous at the front; with no such entry it is appended.
			if (trait.IsInMandatoryGroup) {
				bool done = false;
				for (int i = 0; i < _StartingTraitList.Count; i++) {
					if (!_StartingTraitList[i].IsInMandatoryGroup) {
						_StartingTraitList.Insert(i, trait);
						done = true;
						break;
					}
				}
				if (!done) {
					_StartingTraitList.Add(trait);
				}
			} else {
				_StartingTraitList.Add(trait);
			}
		}
	}
}
