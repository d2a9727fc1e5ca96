/*
 * Manages which house the player controls and broadcasts changes through five event objects owned
 * here. SetPlayerHouse switches the house through the galaxy and publishes the same change both on
 * the galaxy's event and on this class's event. CheckSwitchPlayerHouse moves the player when their
 * own house is the source and files a story update naming the new house. CheckForGameOver shows
 * defeat once the player house is no longer leading.
 */
using log4net;
using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Simulation.Core.Components;
using Telmetra.StarDynasties.Engine.Simulation.Core.Events;

namespace Telmetra.StarDynasties.Engine.Simulation.Core
{
    internal class PlayerManagement
    {
        #region Fields

        private static readonly ILog Log = LogManager.GetLogger(typeof(PlayerManagement));

        private Game Game;

        #endregion

        /// <summary>
        /// The event objects are only assigned in the constructor, so subscribers attach to the
        /// same instances for the object's lifetime.
        /// </summary>
        public PlayerCharacterChangedEvent PlayerCharacterChangedEvent { get; private set; }

        public PlayerHouseChangedEvent PlayerHouseChangedEvent { get; private set; }

        public PlayerHomeSystemChangedEvent PlayerHomeSystemChangedEvent { get; private set; }

        public PlayerFactionChangedEvent PlayerFactionChangedEvent { get; private set; }

        public PlayerLeagueChangedEvent PlayerLeagueChangedEvent { get; private set; }

        #region Constructors

        public PlayerManagement(Game game)
        {
            Game = game;

            PlayerCharacterChangedEvent = new PlayerCharacterChangedEvent();
            PlayerHouseChangedEvent = new PlayerHouseChangedEvent();
            PlayerHomeSystemChangedEvent = new PlayerHomeSystemChangedEvent();
            PlayerFactionChangedEvent = new PlayerFactionChangedEvent();
            PlayerLeagueChangedEvent = new PlayerLeagueChangedEvent();
        }

        #endregion

        public void CheckForGameOver()
        {
            var playerHouse = Game.PlayerHouse;

            // Check player defeat
            if (playerHouse != null && !playerHouse.IsLeading())
            {
                Error.Assert(Game.PlayerCharacter != null, "Cannot call game over if there is no player character");

                Game.Galaxy.Get<VictoryTracker>().ShowDefeat();
            }
        }

        public void CheckSwitchPlayerHouse(House sourceHouse, House targetHouse)
        {
            // Does nothing unless the source is the player house. The switch passes
            // inheritVisibility as true.
            if (sourceHouse.IsPlayerHouse())
            {
                SetPlayerHouse(targetHouse, inheritVisibility: true);

                // The update is opened, given its location, the new head and the House parameter,
                // and then closed; CloseUpdate must follow OpenUpdate.
                var report = Game.Events.OpenUpdate("SwitchedPlayerHouseUpdate",
                                                    ContextWhileOpen.Normal,
                                                    StoryAbstraction.TightDependent);
                report.SetLocation(targetHouse.HomeSystem);
                report.AddRelatedCharacter(targetHouse.GetCurrentHead(),
                                           MinimumImportance.PlayerOnly);
                report.SetParameter("House", targetHouse);

                Game.Events.CloseUpdate(report);
            }
        }

        public void SetPlayerHouse(House targetHouse, bool inheritVisibility = false)
        {
            House currentPlayerHouse = Game.Galaxy.Player.House;

            // Setting the current house again does nothing, so no events are published.
            if (currentPlayerHouse != targetHouse)
            {
                Game.Galaxy.SetPlayerHouse(targetHouse, inheritVisibility);

                Log.Info(targetHouse + " is now the player house");

                // The same args, holding the previous and the new house, go first to the
                // galaxy-level event and then to this object's event.
                var houseChangedEventArgs = new PlayerHouseChangedEventArgs(currentPlayerHouse, targetHouse);
                Game.Galaxy.Get<PlayerHouseChangedEvent>().Publish(houseChangedEventArgs);
                PlayerHouseChangedEvent.Publish(houseChangedEventArgs);
            }
        }
    }
}
