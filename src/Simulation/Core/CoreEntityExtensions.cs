/*
 * Resolves a core entity to a related entity of another kind, such as a faction to its leader or a
 * character to its league, by a type switch on the object. The dictionary overloads look up a key
 * first and hand the value to the matching object overload. A missing key and an unhandled or null
 * value both give null. GetEntity<T> picks one of the five resolvers by T. The
 * GetRelatedEntitiesIncl overloads gather a fixed set of entities around a character or faction.
 */
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using League = Telmetra.StarDynasties.Engine.Data.Entities.League;
using LeagueExtensions = Telmetra.StarDynasties.Engine.Data.Entities.LeagueExtensions;

namespace Telmetra.StarDynasties.Engine.Simulation.Core
{
	internal static class CoreEntityExtensions
		{
		/// <summary>
		/// A present key goes through GetCharacter(object), so a House stored under the key yields
		/// that house's current head.
		/// </summary>
		public static Character GetCharacter(this System.Collections.Generic.Dictionary<string, object> dictionary, string key)
			{
			if (dictionary.TryGetValue(key, out var obj))
			{
				return GetCharacter(obj);
			}

			return null;
		}

		public static House GetHouse(this System.Collections.Generic.Dictionary<string, object> dictionary, string key)
		{
			if (dictionary.TryGetValue(key, out var obj))
			{
				return GetHouse(obj);
			}

			return null;
		}
		public static Faction GetFaction(this System.Collections.Generic.Dictionary<string, object> dictionary, string key)
			{
			if (dictionary.TryGetValue(key, out var obj))
			{
				return GetFaction(obj);
			}

			return null;
		}

		public static StarSystem GetStarSystem(this System.Collections.Generic.Dictionary<string, object> dictionary, string key)
					{
			if (dictionary.TryGetValue(key, out var obj))
			{
				return GetStarSystem(obj);
			}

			return null;
		}

		public static League GetLeague(this System.Collections.Generic.Dictionary<string, object> dictionary, string key)
		{
			if (dictionary.TryGetValue(key, out var obj))
			{
				return GetLeague(obj);
			}

			return null;
		}

		public static T GetEntity<T>(this System.Collections.Generic.Dictionary<string, object> dictionary, string key) where T : Entity
		{
			// A missing key gives default(T), the same result as a T that matches none of the five
			// entity types.
			return dictionary.TryGetValue(key, out var obj) ? GetEntity<T>(obj) : default(T);
		}
		
		/// <summary>
		/// A Character resolves to itself, and each other supported kind resolves to the person
		/// currently at its head. A null argument matches no type pattern and falls through to
		/// null.
		/// </summary>
		public static Character GetCharacter(this object obj)
					{
			switch (obj)
			{
				case Character character:
					return character;
				case Faction faction:
					return faction.GetCurrentLeader();
				case House house:
					return house.GetCurrentHead();
				case StarSystem system:
					return system.GetCurrentRuler();
				case League league:
						return LeagueExtensions.GetCurrentArchon(league);
			}

			return null;
				}

		public static House GetHouse(this object obj)
			{
			switch (obj)
				{
				case House house:
					return house;

				case Character character:
					return character.House;

				case StarSystem system:
					return system.RulingHouse;

				case Faction faction:
					return faction.GetLeadingHouse();

				case League league:
					return LeagueExtensions.GetArchonHouse(league);
			}

			return null;
				}

		/// <summary>
		/// A league resolves to its master faction and a system to its own Faction reference;
		/// characters and houses go through their extension helpers.
		/// </summary>
		public static Faction GetFaction(this object obj)
			{
			switch (obj)
				{
				case Faction faction:
					return faction;

				case Character character:
					return CharacterExtensions.GetFaction(character);

				case House house:
					return HouseExtensions.GetFaction(house);

				case StarSystem system:
					return system.Faction;

				case League league:
					return league.MasterFaction;
			}

			return null;
				}

		/// <summary>
		/// A faction resolves to its capital and a house to its home system; leagues go through
		/// LeagueExtensions.GetCapitalSystem.
		/// </summary>
		public static StarSystem GetStarSystem(this object obj)
			{
			switch (obj)
				{
				case StarSystem system:
					return system;

				case Faction faction:
					return faction.CapitalSystem;

				case Character character:
					return CharacterExtensions.GetHomeSystem(character);

				case House house:
					return house.HomeSystem;

				case League league:
						return LeagueExtensions.GetCapitalSystem(league);
			}

			return null;
				}

		public static League GetLeague(this object obj)
		{
			switch (obj)
			{
				case League league:
					return league;

				case Character character:
					return CharacterExtensions.GetLeague(character);

				case House house:
					return HouseExtensions.GetLeague(house);

				case StarSystem system:
					return StarSystemExtensions.GetLeague(system);

				case Faction faction:
					return faction.League;
				}

			return null;
			}

		public static T GetEntity<T>(this object obj) where T : Entity
		    {
			// T is compared for exact equality, so a type derived from one of the five entity
			// types matches none of them and gets default(T).
			if (typeof(T) == typeof(Character))
			    {
				return GetCharacter(obj) as T;
			    }

			if (typeof(T) == typeof(House))
			    {
				return GetHouse(obj) as T;
			    }

			if (typeof(T) == typeof(StarSystem))
			    {
				return GetStarSystem(obj) as T;
			    }

			if (typeof(T) == typeof(Faction))
			    {
				return GetFaction(obj) as T;
			    }

			if (typeof(T) == typeof(League))
			    {
				return GetLeague(obj) as T;
			    }

			return default(T);
		}

		/// <summary>
		/// Returns five entries in a fixed order: the character, its house, home system, faction
		/// and league. No entry is filtered out, so each item stays at its position.
		/// </summary>
		public static System.Collections.Generic.List<object> GetRelatedEntitiesIncl(this Character character)
			{
			return new System.Collections.Generic.List<object>
				{
					character,
					character.House,
					CharacterExtensions.GetHomeSystem(character),
					GetFaction((object)character),
					GetLeague((object)character)
				};
			}

		/// <summary>
		/// Returns five entries in a fixed order: the faction, its capital system, leading house,
		/// current leader and league.
		/// </summary>
		public static System.Collections.Generic.List<object> GetRelatedEntitiesIncl(this Faction faction)
				{
			return new System.Collections.Generic.List<object>
				{
					faction,
					faction.CapitalSystem,
					faction.GetLeadingHouse(),
					faction.GetCurrentLeader(),
					faction.League
				};
			}
			}
		}
