/*
 * Records which house the player controls and which star systems and factions the player can see;
 * both sets are persisted. SetHouse swaps the house, clears visibility unless told to keep it, and
 * publishes a change event with the old and new current heads. The add and query methods let other
 * code fill and test the sets.
 */
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Core.Events;
using System.Collections.Generic;
using log4net;


namespace Telmetra.StarDynasties.Engine
{
    internal class Player : IPersistable, IInitializable
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(Player));

        [PersistableProperty]
        public House House { get; private set; }

        [PersistableField]
        PersistableHashSet<StarSystem> VisibleSystemSet;

        [PersistableField]
        PersistableHashSet<Faction> VisibleFactionSet;

        /// <summary>
        /// Not persisted; Initialize resolves it from the game's domains.
        /// </summary>
        CoreDom CoreDom;
        
        internal Player(Game game)
        {
            // Runs before the sets are created, which is fine because Initialize touches only
            // CoreDom.
            this.Initialize(game);

            VisibleSystemSet = new PersistableHashSet<StarSystem>();
            VisibleFactionSet = new PersistableHashSet<Faction>();
        }

        public void Initialize(Game game)
        {            
            this.CoreDom = game.Domains.Get<CoreDom>();
        }

        internal void SetHouse(House house, bool inheritVisibility = false)
        {
            Log.Info("Setting the player's house to " + house + " (inheritVisibility = "+ inheritVisibility +")");

            House previousHouse = this.House;

            this.House = house;

            if (!inheritVisibility)
            {
                ClearVisibleSystems();
                ClearVisibleFactions();
            }
            else if (Log.IsDebugEnabled)
            {
                Log.Debug("  - Visible Factions:");
                foreach (Faction faction in VisibleFactionSet)
                {
                    Log.Debug("    - " + faction);
                }
            }
            // Both heads come from GetCurrentHead, so an acting head is reported when one exists.
            // A null house on either side becomes a null head.
            CoreDom.PlayerManagement.PlayerCharacterChangedEvent.Publish(new PlayerCharacterChangedEventArgs(previousHouse == null ? null : previousHouse.GetCurrentHead(), house == null ? null : house.GetCurrentHead()));
        }

        internal void ClearVisibleSystems()
        {
            VisibleSystemSet.Clear();
        }

        /// <summary>
        /// Returns false when the system was already visible.
        /// </summary>
        internal bool AddVisibleSystem(StarSystem starSystem)
        {
            return VisibleSystemSet.Add(starSystem);
        }

        internal bool IsVisible(StarSystem starSystem)
        {
            return VisibleSystemSet.Contains(starSystem);
        }

        internal void ClearVisibleFactions()
        {
            VisibleFactionSet.Clear();
        }

        internal bool AddVisibleFaction(Faction faction)
        {
            return VisibleFactionSet.Add(faction);
        }

        internal bool IsVisible(Faction faction)
        {
            return VisibleFactionSet.Contains(faction);
        }

        /// <summary>
        /// Appends to the caller's list without clearing it, in the set's enumeration order.
        /// </summary>
        internal void GetVisibleSystems(IList<StarSystem> systemList)
        {
            foreach (StarSystem system in VisibleSystemSet)
            {
                systemList.Add(system);
            }
        }

        internal void GetVisibleFactions(List<Faction> factionList)
        {
            factionList.AddRange(VisibleFactionSet);
        }
    }
}
