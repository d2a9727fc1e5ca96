/*
 * Keeps the game-wide clock, the player record, and lists of characters, houses, factions, leagues
 * and star systems. Each entity goes through EntityCreated into an "All" master list and, when
 * enabled, through EntityEnabled into a parallel enabled list. InitializeExt rebuilds every list
 * from game.Entities, and TrimLists later re-derives the enabled lists from the master lists. Time
 * advances through tick and subtick increments. The extension SetPlayerHouse switches the player's
 * house and then restores what the player can see.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Data.Entities;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Simulation.Roles;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Utility;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Views;

namespace Telmetra.StarDynasties.Engine
{
	/// <summary>
	/// Serialized in the Game container.
	/// </summary>
	internal class Galaxy : Entity
	{
		private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(Galaxy));

		private static readonly int RetainDeadCharactersInYears = Parameters.GetInt("Simulation.RetainDeadCharactersInYears");

		[PersistableProperty]
		public WorldTime CurrentTime { get; private set; }

		[PersistableProperty]
		public Player Player { get; private set; }

		/// <summary>
		/// The enabled list holds characters added by EntityEnabled; the matching "All" list holds
		/// every character passed to EntityCreated, in that order, and is the source TrimLists
		/// filters from.
		/// </summary>
		XList<Character> _CharacterList;
		public IList<Character> CharacterList { get { return _CharacterList.AsReadOnlyReuse(); } }

        public IList<Character> AllCharacterList { get { return _AllCharacterList.AsReadOnlyReuse(); } }
		XList<Character> _AllCharacterList;

		XList<House> _HouseList;
		public IList<House> HouseList { get { return _HouseList.AsReadOnlyReuse(); } }

        public IList<House> AllHouseList { get { return _AllHouseList.AsReadOnlyReuse(); } }
        XList<House> _AllHouseList;

		XList<Faction> _FactionList;
		public IList<Faction> FactionList { get { return _FactionList.AsReadOnlyReuse(); } }

        public IList<Faction> AllFactionList { get { return _AllFactionList.AsReadOnlyReuse(); } }
        XList<Faction> _AllFactionList;

		XList<League> _LeagueList;
		public IList<League> LeagueList { get { return _LeagueList.AsReadOnlyReuse(); } }
        public IList<League> AllLeagueList { get { return _AllLeagueList.AsReadOnlyReuse(); } }

        XList<League> _AllLeagueList;

        /// <summary>
        /// Star systems have a master list only; EntityEnabled adds none, so there is no
        /// enabled-only star system list.
        /// </summary>
        XList<StarSystem> _AllStarSystemList;
        public IList<StarSystem> AllStarSystemList { get { return _AllStarSystemList.AsReadOnlyReuse(); } }

        internal Galaxy(Game game)
			: base(game)
		{
            // Player and CurrentTime are persisted properties, so they are set only here; the
            // unpersisted lists are built by InitializeExt.
            Player = new Player(game);

			CurrentTime = WorldTime.StartTime;

			InitializeExt(game);
		}


		/// <summary>
		/// Builds every unpersisted list from scratch. Each existing entity goes through the same
		/// two registration steps used for new entities, so an entity enabled at this point lands
		/// in both its master list and its enabled list.
		/// </summary>
		internal override void InitializeExt(Game game)
		{
			_CharacterList = new XList<Character>();
			_HouseList = new XList<House>();
			_FactionList = new XList<Faction>();
			_LeagueList = new XList<League>();

            _AllCharacterList = new XList<Character>();
            _AllStarSystemList = new XList<StarSystem>();
            _AllHouseList = new XList<House>();
            _AllFactionList = new XList<Faction>();
            _AllLeagueList = new XList<League>();

			foreach (var entity in game.Entities)
			{
				EntityCreated(entity);

				if (entity.IsEnabled)
				{
					EntityEnabled(entity);
				}
			}

        }

		/// <summary>
		/// No check for an existing entry is made, so registering the same entity twice lists it
		/// twice.
		/// </summary>
		internal void EntityCreated(Entity entity)
		{
			Character character = entity as Character;
            if (character != null) _AllCharacterList.Add(character);

            House house = entity as House;
            if (house != null) _AllHouseList.Add(house);

            StarSystem starSystem = entity as StarSystem;
            if (starSystem != null) _AllStarSystemList.Add(starSystem);

            Faction faction = entity as Faction;
            if (faction != null) _AllFactionList.Add(faction);

            League league = entity as League;
            if (league != null) _AllLeagueList.Add(league);
        }

		/// <summary>
		/// Touches only the enabled lists. The entity must also have gone through EntityCreated, as
		/// InitializeExt ensures; otherwise the next TrimLists drops it, because that method
		/// rebuilds from the master lists.
		/// </summary>
		internal void EntityEnabled(Entity entity)
		{
			Character character = entity as Character;
			if (character != null) _CharacterList.Add(character);

			House house = entity as House;
			if (house != null) _HouseList.Add(house);

			Faction faction = entity as Faction;
			if (faction != null) _FactionList.Add(faction);

			League league = entity as League;
			if (league != null) _LeagueList.Add(league);
		}

        /// <summary>
        /// Ensure IList's are not sparse
        /// </summary>
        internal void TrimLists()
        {
            // Each enabled list is emptied and refilled from its master list, so entities no
            // longer IsEnabled disappear and the rest keep master-list order.
            ClearAndCopyEnabled(_AllCharacterList, _CharacterList);
            ClearAndCopyEnabled(_AllHouseList, _HouseList);
            ClearAndCopyEnabled(_AllFactionList, _FactionList);
            ClearAndCopyEnabled(_AllLeagueList, _LeagueList);
        }

        private void ClearAndCopyEnabled<T>(List<T> masterList, List<T> targetList)
            where T : Entity
        {
            targetList.Clear();
            for (int i = 0; i < masterList.Count; i++)
            {
                if (masterList[i].IsEnabled)
                {
                    targetList.Add(masterList[i]);
                }
            }
        }

        internal void IncrementCurrentTick()
        {
			// Starting a new tick resets the subtick: tick 5 subtick 3 becomes tick 6 subtick 0.
			this.CurrentTime = new WorldTime(CurrentTime.Tick + 1, 0);
        }

		internal void IncrementCurrentSubtick()
		{
			// Stays within the current tick: tick 5 subtick 3 becomes tick 5 subtick 4.
			this.CurrentTime = new WorldTime(CurrentTime.Tick, CurrentTime.SubTick + 1);
		}
	}

    internal static class GalaxyExtensions
    {
        private static log4net.ILog Log = log4net.LogManager.GetLogger(typeof(GalaxyExtensions));

        /// <summary>
        /// Order matters here. Player.SetHouse clears the visible system and faction sets unless
        /// inheritVisibility is true, so the visibility calls that follow it re-add what the new
        /// house must see.
        /// </summary>
        public static void SetPlayerHouse(this Galaxy galaxy, House house, bool inheritVisibility = false)
        {
            galaxy.Player.SetHouse(house, inheritVisibility);

            galaxy.Game.Domains.Get<VisibilityDom>().EnsurePlayerVisibilityOfRuledSystem(galaxy.Game.PlayerCharacter);

            // Besides the player character's own ruled system, each system ruled by a character
            // the player character knows is made visible.
            foreach (var character in galaxy.Game.PlayerCharacter.KnownCharacterList)
            {
                galaxy.Game.Domains.Get<VisibilityDom>().EnsurePlayerVisibilityOfRuledSystem(character);
            }

            galaxy.Game.Domains.Get<VisibilityDom>().EnsureCorrectPlayerFactionSystemVisibility();
        }
    }
}
