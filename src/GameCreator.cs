using System;
using System.Linq;
using Telmetra.StarDynasties.Engine.Simulation.Initialisation;
using log4net;

namespace Telmetra.StarDynasties.Engine {
	internal class GameCreator {
		private static readonly ILog Log = LogManager.GetLogger(typeof(GameCreator));

		private readonly GameConfig Config;
		private readonly EventHandler<GameCreatedEventArgs> CreatedCallback;
		private readonly EventHandler<GameCreationProgressedEventArgs> ProgressedCallback;

		private Game Game;
		private GameStartingState GameState;

		public GameCreator(GameConfig config, EventHandler<GameCreatedEventArgs> createdCallback,
		                   EventHandler<GameCreationProgressedEventArgs> progressedCallback = null) {
			if (config == null) {
				throw new ArgumentNullException("config");
			} else if (createdCallback == null) {
				throw new ArgumentNullException("createdCallback");
			}
			this.Config = config;
			this.CreatedCallback = createdCallback;
			this.ProgressedCallback = progressedCallback;
		}

		/// <summary>
		/// Builds games until one reaches the set galaxy age and a player house can be placed. Each
		/// failed attempt reseeds and tries again, so this may never return if placement always
		/// fails. Locking Config keeps two creators from using the same config at once.
		/// </summary>
		public Game CreateAndInitializeSimulationThread() {
			lock (Config) {
				if (this.Game != null) {
					throw new InvalidOperationException("An instance of GameCreator can only be used to create one game. Use a new instance to create another game.");
				}
				//used in first attempt if game has been constructed with seed
				int seed = Config.Seed;

				do {
					Log.Debug("Creating a new game with seed: " + seed);
					// Game_GameTickStarting moves the state from Starting to a finished state, and
					// it does so on the simulation thread.
					GameState = GameStartingState.Starting;
					try {
						Game = new Game(seed, Config.Difficulty, Config.ValidateMap, Config.ShowTutorial);
					} catch (Exception e) {
						Log.Debug("Game creation failed", e);
						GameState = GameStartingState.FinishedFailure;
					}

					if (GameState != GameStartingState.FinishedFailure) {
						Game.Debug.IsDebugMode = Config.StartInDebugMode;

						//This starts the game in the tutorial-complete state.
						Game.Domains.Get<Simulation.AdvisorTutorial.TutorialDom>().Skip();

						// The handler is attached before Start so that no tick runs without it
						// checking the galaxy age.
						Game.StartThread(this.Game, null);
						Log.Debug("Game instantiated, aging as required");

						Game.GameTickStarting += Game_GameTickStarting;
						Game.Start();

						//wait until game sim has fed back round to this point
						while (GameState == GameStartingState.Starting) {
							System.Threading.Thread.Sleep(10);
						}
						Game.GameTickStarting -= Game_GameTickStarting;
					}
					if (GameState == GameStartingState.FinishedFailure) {
						Log.Debug("Game instance is invalid, restarting game creation");
						//change seed as we are restarting creation process
						//we are generating a second random number from the first
						//the first random number is used to randomise the starting
						//state of the game (or not in the case of the initial
						//setting of the seed). This number is then used iteratively
						//to generate other random seeds should the starting state
						//not conform to our startingposition preferences (e.g.
						//if the game has started with an average start position when
						//strong/weak was specified).
						seed = (new Random(seed)).Next();

						// Game is still null when the constructor threw, and then there is nothing
						// to stop.
						if (Game != null) {
							//stop current game to release threads if we have created it
							Game.Stop();
							Game = null;
						}
					}
				} while (GameState != GameStartingState.FinishedSuccessfully);
				Log.Debug("Game created successfully");
				return Game;
			}
		}

		private void Game_GameTickStarting(object sender, GameTickStartingEventArgs e) {
			// Once the galaxy has aged enough, player placement is tried exactly once. Failure
			// ends this attempt instead of waiting for later ticks.
			if (TimeDom.YearsToTicks(Config.AgeOfGalaxyInYears) <= Game.Galaxy.CurrentTime.Tick) {
				if(Game.Domains.Get<InitialisationDom>().TrySetPlayerHouseAndReportSuccessRevised(Config)) {
					//tell the game domains to begin player character tracking
					//and release threads on game that are awaiting this point
					if (Config.StartInStoryMode) {
						Game.SwitchToStoryMode();
					}
					Game.AwaitStart();
					if (ProgressedCallback != null) {
						ProgressedCallback.Invoke(this, new GameCreationProgressedEventArgs(Config, 100));
					}

					CreatedCallback.Invoke(this, new GameCreatedEventArgs(Game));
					GameState = GameStartingState.FinishedSuccessfully;
					return;
				} else {
					//exit loop to try again with new seed
					GameState = GameStartingState.FinishedFailure;
					return;
				}
			} else {
				// Capped at 99 so that 100 is only reported on success. For example, a 20-year
				// galaxy that is halfway through its ticks reports 50.
				float progress = Math.Min(99, (Game.Galaxy.CurrentTime.Tick * 100f) / TimeDom.YearsToTicks(Config.AgeOfGalaxyInYears));
				if (ProgressedCallback != null) {
					ProgressedCallback.Invoke(this, new GameCreationProgressedEventArgs(Config, progress));
				}
			}
		}

		private enum GameStartingState {
			FinishedSuccessfully,
			FinishedFailure,
			Starting
		}
	}
}
