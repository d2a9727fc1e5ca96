using Telmetra.StarDynasties.Engine;
using Telmetra.StarDynasties.Engine.Simulation.Initialisation;
using Telmetra.StarDynasties.Engine.Persistence;

using System.Threading;

using log4net;

using System;
using System.Collections.Generic;

namespace Telmetra.StarDynasties.Engine {
    /// <summary>
    /// A prototype simplified API for game loading and creation.
    /// </summary>
    public static class RevisedGameLoader {
        private static ILog Log = LogManager.GetLogger(typeof(RevisedGameLoader));

        /// <summary>
        /// Asynchronously load game and provide a callback to return the game object asap.
        /// </summary>
        /// <param name="callback">Callback that handles created game (or null on failure)</param>
        /// <param name="filename"></param>
        public static void LoadGameAsync(Action<Game> callback, string filename) {
            if (!Main.IsActive) {
                throw new InvalidOperationException("Main has not been Started");
            }

            var thr = new Thread(() => {
                Game game = null;
                try {
                    Main.EnsureCreatorPackLibraryLoaded();
                    List<object> objects;
                    game = Deserializer.Retrieve(filename, out objects, (int)Game.PersistAttributeGroups.Full)[1] as Game;
                    game.FinishGameLoading(objects);
                    Game.StartThread(game, null);
                } catch(Exception e) {
                    Log.Error("LoadGameAsync() failed with exception", e);
                    game = null;
                }
                callback(game);
            });
            thr.Name = "Loading Game";
            thr.IsBackground = true;
            thr.Start();
        }

        /// <summary>
        /// Asynchronously create a debug game and pass it to the callback when done.
        /// </summary>
        /// <param name="callback">Callback that handles created game (or null on failure)</param>
        /// <param name="seed"></param>
        /// <param name="startInStoryMode"></param>
        public static void CreateDebugGameAsync(Action<Game> callback, int seed = -1, bool startInStoryMode = false) {
            if (!Main.IsActive) {
                throw new InvalidOperationException("Main has not been Started");
            }

            var thr = new Thread(() => {
                Game game = null;
                try {
                    Main.EnsureCreatorPackLibraryLoaded();
                    game = new Game(seed, Difficulty.Medium, null, false);
                    game.Debug.IsDebugMode = true;
                    game.Domains.Get<InitialisationDom>().SetPlayerHouseAtRandom();
                    game.UpdateHistory.TrimToPlayerCharacter();
                    if (startInStoryMode) {
                        game.SwitchToStoryMode();
                    }
                    Game.StartThread(game, null);
                } catch(Exception e) {
                    Log.Error("CreateDebugGameAsync() failed with exception", e);
                    game = null;
                }
                callback(game);
            });


            thr.Name = "Creating Debug Game";
            thr.IsBackground = true;
            thr.Start();
        }

        /// <summary>
        /// Same as GameLoader.GetSaveSummary, except that it also requires Main to be active.
        /// </summary>
        public static GameLoader.SavedGameSummary GetSaveSummary(string filename) {
            if (!Main.IsActive) {
                throw new InvalidOperationException("Main has not been Started");
            }

            //force check for malformed file etc
            try {
                return Deserializer.Retrieve(filename, (int)Game.PersistAttributeGroups.GameSummary)[0] as GameLoader.SavedGameSummary;
            } catch {
                return null;
            }
        }



    }
}
