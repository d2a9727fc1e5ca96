/*
 * Models a star system: map position, ruling house, faction, located characters, resident houses,
 * linked systems and step distances to other systems. Ruling-house and faction changes go through
 * the data-access interface, which stamps the change time and appends a snapshot of both values,
 * so callers can ask what held at an earlier time. Members that are not persisted are set up in
 * Loaded. The extension class adds null-tolerant lookups and helpers that gather characters or
 * houses from many systems into pooled lists.
 */
using System;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Memory;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Utility;
using Telmetra.StarDynasties.Engine.Views;

namespace Telmetra.StarDynasties.Engine
{
	internal class StarSystem : Entity, IStarSystemDataAccess, IPersistable, ITextAppendable
	{
		public static readonly float MaxSystemMilitary = 100;
		public static readonly float MinSystemMilitary = 50;
		/// <summary>
		/// These two constants only size pooled lists in the extension helpers; nothing here caps
		/// rulers or resident houses at these counts.
		/// </summary>
		public const int MaxRulers = 2;
		public const int MaxExpectedResidentHouses = 32;
		
		/// <summary>
		/// Shared by every system: the largest distance ever passed to SetStepDistance, which only
		/// grows.
		/// </summary>
		public static int MaxStepDistance { get; private set; }

		private VisibilityDom Visibility;


		/// <summary>
		/// History of ruling house and faction, with at most one record per change time.
		/// </summary>
		[PersistableField]
		private SnapshotCollection<StarSystemSnapshot> SnapshotCollection;

		[PersistableProperty]
		public Faction Faction { get; private set; }
		[PersistableProperty]
		public WorldTime Faction_LastModifiedTime { get; private set; }

		[PersistableProperty]
		public House RulingHouse { get; private set; }
		[PersistableProperty]
		public WorldTime RulingHouse_LastModifiedTime { get; private set; }

		[PersistableProperty]
		public float X { get; private set; }

		[PersistableProperty]
		public float Y { get; private set; }

		[PersistableProperty]
		[ModifyInNextMajorRelease]
		public float MaxSupportedMilitaryStrength { get; private set; }

		[PersistableField]
		private PersistableList<Character> _LocatedCharacterList;
		public IList<Character> LocatedCharacterList { get; private set; }

		public IList<Character> RulerList { get { return RulingHouse != null ? RulingHouse.HeadList : ExtraCollections.EmptyList<Character>(); } }

		[PersistableField]
		private string Name;

		private Dictionary<StarSystem, int> StepDistanceDictionary;

		private List<StarSystem> _LinkedSystemList;
		[PersistableProperty]
		private IEnumerable<StarSystem> LinkedSystemList_Persistence { get { return _LinkedSystemList; } set { _LinkedSystemList = new List<StarSystem>(value); } }
		public IList<StarSystem> LinkedSystemList { get; private set; }

		private PooledEnumeratorList<House> _ResidentHouseList;
		public IList<House> ResidentHouseList { get { return _ResidentHouseList.AsReadOnly(); } }

		[PersistableField]
		public bool IsInColonizedSpace;

		[PersistableProperty]
		public bool IsColonized { get; internal set; }

		[PersistableProperty]
		private IEnumerable<House> ResidentHouseList_Persistence { get { return _ResidentHouseList; } set { _ResidentHouseList = new PooledEnumeratorList<House>(value); } }

		/// <summary>
		/// MaxSupportedMilitaryStrength is uniform in [50, 100): a NextDouble of 0.4 gives 50 + 0.4
		/// * 50 = 70. The first snapshot is taken once the fields exist, so history starts with a
		/// record at creation time. Loaded runs last to set up the views.
		/// </summary>
		internal StarSystem(Game game, string name, float x, float y) : base(game)
		{
			_LocatedCharacterList = new PersistableList<Character>();
			_ResidentHouseList = new PooledEnumeratorList<House>();
			_LinkedSystemList = new PersistableList<StarSystem>();
			Name = name;
			X = x;
			Y = y;
			MaxSupportedMilitaryStrength = MinSystemMilitary + (float)game.Random.NextDouble() * (MaxSystemMilitary - MinSystemMilitary);
			SnapshotCollection = new SnapshotCollection<StarSystemSnapshot>(true);
			TakeHistoricalSnapshot();
			Loaded();
		}

		public override string ToString() { return Name; }

		/// <summary>
		/// Sets up the members that are not persisted: the visibility domain and the read-only
		/// wrappers over the linked-system and located-character lists.
		/// </summary>
		internal override void Loaded()
		{
			Visibility = Game.Domains.Get<VisibilityDom>();
			LinkedSystemList = _LinkedSystemList.AsReadOnly();
			LocatedCharacterList = _LocatedCharacterList.AsReadOnly();
		}

		/// <summary>
		/// Hides the real name unless the visibility domain reports the system visible or the
		/// caller forces it.
		/// </summary>
		public string GetName(bool forceVisibility = false)
		{
			if (forceVisibility || Visibility.IsVisible(this)) return Name;
			return "an unknown star system";
		}
		void ITextAppendable.AppendTo(LazyText text, TextContext context) { text.Append(PooledTextElement.Get(GetName(context.ForceVisibility), Game.ViewManager.GetView<StarSystemView>(this))); }

		void IStarSystemDataAccess.AddLocatedCharacter(Character character) { _LocatedCharacterList.Add(character); }
		void IStarSystemDataAccess.RemoveLocatedCharacter(Character character) { _LocatedCharacterList.Remove(character); }

		/// <summary>
		/// Fields are assigned before TakeHistoricalSnapshot because the snapshot copies them. If
		/// the faction also changes at the same current time, AddAtTime overwrites that record,
		/// leaving one record with both new values.
		/// </summary>
		void IStarSystemDataAccess.SetRulingHouse(House rulingHouse) { RulingHouse = rulingHouse;  RulingHouse_LastModifiedTime = Game.Galaxy.CurrentTime; TakeHistoricalSnapshot(); }
		/// <summary>
		/// A time before the first snapshot returns the earliest ruling house.
		/// </summary>
		internal House GetRulingHouseAtTime(WorldTime atTime) { return SnapshotCollection.GetAtTime(atTime).RulingHouse; }

		void IStarSystemDataAccess.SetFaction(Faction faction) { Faction = faction; Faction_LastModifiedTime = Game.Galaxy.CurrentTime; TakeHistoricalSnapshot(); }
		/// <summary>
		/// A null time means now and returns the live faction instead of querying history.
		/// </summary>
		internal Faction GetFactionAtTime(WorldTime atTime) { return (atTime != null) ? SnapshotCollection.GetAtTime(atTime).Faction : Faction; }
		/// <summary>
		/// The collection's search returns null when its newest snapshot matches, so the current
		/// case is answered here with the current time. Otherwise the result is the instant just
		/// before the system left that faction, or null if it never held it.
		/// </summary>
		internal WorldTime GetLastTimeWhenFactionWas(Faction faction) { return (Faction == faction) ? Game.Galaxy.CurrentTime : SnapshotCollection.GetLastTimeWhen(s => s.Faction == faction); }

		void IStarSystemDataAccess.AddResidentHouse(House house) { _ResidentHouseList.Add(house); }
		void IStarSystemDataAccess.RemoveResidentHouse(House house) { _ResidentHouseList.Remove(house); }


		void IStarSystemDataAccess.AddLinkedSystem(StarSystem linkedStarSystem) { _LinkedSystemList.Add(linkedStarSystem); }
		/// <summary>
		/// The dictionary is created on first use; setting a target's distance again overwrites it.
		/// </summary>
		void IStarSystemDataAccess.SetStepDistance(StarSystem targetStarSystem, int stepDistance)
		{
			if (StepDistanceDictionary == null) StepDistanceDictionary = new Dictionary<StarSystem, int>();
			StepDistanceDictionary[targetStarSystem] = stepDistance;
			MaxStepDistance = Math.Max(MaxStepDistance, stepDistance);
		}
		/// <summary>
		/// Requires an earlier SetStepDistance for this target. With no distances set the
		/// dictionary is null, and an unknown target makes the indexer throw KeyNotFoundException.
		/// </summary>
		internal int GetStepDistance(StarSystem targetStarSystem) { return StepDistanceDictionary[targetStarSystem]; }

		/// <summary>
		/// Holds the house and faction references taken at snapshot time, so later changes to the
		/// system's fields leave recorded history untouched.
		/// </summary>
		private class StarSystemSnapshot : IPersistable
		{
			[PersistableProperty]
			public House RulingHouse { get; private set; }
			[PersistableProperty]
			public Faction Faction { get; private set; }
			public StarSystemSnapshot(StarSystem starSystem)
			{
				RulingHouse = starSystem.RulingHouse;
				Faction = starSystem.Faction;
			}
			public override string ToString() { return "{" + RulingHouse + "},{" + Faction + "}"; }
		}

		/// <summary>
		/// Records at the galaxy's current time; AddAtTime throws if that time is earlier than the
		/// newest record.
		/// </summary>
		private void TakeHistoricalSnapshot() { SnapshotCollection.AddAtTime(Game.Galaxy.CurrentTime, new StarSystemSnapshot(this)); }
	}

	internal static class StarSystemExtensions
	{
		public static bool IsPlayerHomeSystem(this StarSystem starSystem) { return starSystem.Game.Galaxy.Player.House != null && starSystem.Game.Galaxy.Player.House.HomeSystem == starSystem; }
		/// <summary>
		/// Populated means a ruling house or at least one resident house; a null system is not
		/// populated.
		/// </summary>
		public static bool IsPopulated(this StarSystem starSystem) { return starSystem != null && (starSystem.RulingHouse != null || starSystem.ResidentHouseList.Count > 0); }
		public static bool IsCapitalSystem(this StarSystem starSystem) { return starSystem != null && starSystem.Faction != null && starSystem.Faction.CapitalSystem == starSystem; }

		/// <summary>
		/// These return null for a null system or one without a ruling house; the house supplies
		/// its legal, acting or current head.
		/// </summary>
		public static Character GetLegalRuler(this StarSystem starSystem) { return starSystem != null && starSystem.RulingHouse != null ? starSystem.RulingHouse.LegalHead : null; }
		public static Character GetActingRuler(this StarSystem starSystem) { return starSystem != null && starSystem.RulingHouse != null ? starSystem.RulingHouse.GetActingHead() : null; }
		public static Character GetCurrentRuler(this StarSystem starSystem) { return starSystem != null && starSystem.RulingHouse != null ? starSystem.RulingHouse.GetCurrentHead() : null; }

		/// <summary>
		/// Adds every system's ruling-house heads to rulerList, or to a new pooled list sized for
		/// MaxRulers per system when none is given. A null system list leaves the target unchanged.
		/// </summary>
		public static IList<Character> AppendRulers(this IList<StarSystem> starSystemList, IList<Character> rulerList = null)
		{
			if (rulerList == null) rulerList = PooledList<Character>.Get(starSystemList == null ? 0 : starSystemList.Count * StarSystem.MaxRulers);
			if (starSystemList != null)
				for (int i = 0; i < starSystemList.Count; i++)
					rulerList.AddFromList(starSystemList[i].RulerList);
			return rulerList;
		}
		public static IList<Character> AppendHeads(this StarSystem starSystem, IList<Character> headList = null)
		{
			if (headList == null) headList = PooledList<Character>.Get(4);
			if (starSystem != null)
				foreach (var residentHouse in starSystem.ResidentHouseList)
					headList.AddFromList(residentHouse.HeadList);
			return headList;
		}
		/// <summary>
		/// Always lets AppendHeads allocate a new pooled list (initial size 4) and returns it typed
		/// as PooledList.
		/// </summary>
		public static PooledList<Character> GetHeads(this StarSystem starSystem) { return starSystem.AppendHeads() as PooledList<Character>; }
		/// <summary>
		/// Capacity assumes MaxExpectedResidentHouses houses with MaxRulers heads each: 3 systems
		/// give 3 * 32 * 2 = 192.
		/// </summary>
		public static IList<Character> AppendHeads(this IList<StarSystem> starSystemList, IList<Character> headList = null)
		{
			if (headList == null) headList = PooledList<Character>.Get(starSystemList == null ? 0 : (int)(starSystemList.Count * StarSystem.MaxExpectedResidentHouses * StarSystem.MaxRulers));
			if (starSystemList != null)
				for (int i = 0; i < starSystemList.Count; i++)
					starSystemList[i].AppendHeads(headList);
			return headList;
		}
		public static IList<House> AppendResidentHouses(this IList<StarSystem> starSystemList, IList<House> houseList = null)
		{
			if (houseList == null) houseList = PooledList<House>.Get(starSystemList == null ? 0 : (int)(starSystemList.Count * StarSystem.MaxExpectedResidentHouses));
			if (starSystemList != null)
				for (int i = 0; i < starSystemList.Count; i++)
					houseList.AddFromList(starSystemList[i].ResidentHouseList);
			return houseList;
		}

		/// <summary>
		/// Faction-level lookups; they return null when the system or its faction is null.
		/// </summary>
		public static Character GetLegalLeader(this StarSystem starSystem) { return starSystem != null && starSystem.Faction != null ? starSystem.Faction.GetLegalLeader() : null; }
		public static Character GetCurrentLeader(this StarSystem starSystem) { return starSystem != null && starSystem.Faction != null ? starSystem.Faction.GetCurrentLeader() : null; }
		public static League GetLeague(this StarSystem starSystem) { return starSystem != null && starSystem.Faction != null ? starSystem.Faction.League : null; }
		public static Character GetCurrentArchon(this StarSystem starSystem) { return starSystem != null && starSystem.Faction != null ? starSystem.Faction.GetCurrentArchon() : null; }
		public static Character GetLegalArchon(this StarSystem starSystem) { return starSystem != null && starSystem.Faction != null ? starSystem.Faction.GetLegalArchon() : null; }
	}
}
