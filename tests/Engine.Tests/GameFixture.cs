using System;
using System.IO;
using System.Linq;
using System.Threading;
using Telmetra.StarDynasties.Engine;
using Telmetra.StarDynasties.Engine.OpinionSys;
using Telmetra.StarDynasties.Engine.Simulation.Appearance;
using Telmetra.StarDynasties.Engine.Simulation.Flags;
using Telmetra.StarDynasties.Engine.Utility;
using Telmetra.StarDynasties.Engine.Views;
using Xunit;
// The engine keeps static state (traversers, pools), so two games must not be built at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Engine.Tests
{
    /// <summary>
    /// Plays the front end's part for one game: it answers what the simulation asks, as the host does.
    /// </summary>
    public class Player
    {
        public enum Prompt { None, Turn, Update, Decision, StarSystem, ActionCompleted, DebugDone }

        static readonly TimeSpan Timeout = TimeSpan.FromMinutes(3);

        public readonly Game Game;
        public volatile Prompt Pending;
        public DecisionView Decision;
        public PlayerChooseStarSystemRequestEventArgs StarSystemRequest;
        public volatile bool IsEnding;
        readonly ManualResetEventSlim Prompted = new ManualResetEventSlim(false);

        public Player(Game game)
        {
            Game = game;
            game.PlayerTurnStarted += (s, e) => Signal(Prompt.Turn);
            game.PlayerUpdateSet += (s, e) => Signal(Prompt.Update);
            game.PlayerDecisionSet += (s, e) => { Decision = e.Decision; Signal(Prompt.Decision); };
            game.PlayerChooseStarSystemRequested += (s, e) => { StarSystemRequest = e; Signal(Prompt.StarSystem); };
            game.PlayerActionCompleted += (s, e) => Signal(Prompt.ActionCompleted);
            game.GameEnding += (s, e) => IsEnding = true;
            game.Debug.DebugEventTriggered += () => Signal(Prompt.DebugDone);
        }

        void Signal(Prompt prompt)
        {
            Pending = prompt;
            Prompted.Set();
        }

        /// <summary>Hands control to the simulation and waits until it asks the host something again.</summary>
        public void Resume(Action action)
        {
            Prompted.Reset();
            Pending = Prompt.None;
            action();
            Assert.True(Prompted.Wait(Timeout), "The engine asked nothing within " + Timeout);
        }

        /// <summary>Answers a pending update, decision (first choice that can be taken) or star-system request.</summary>
        public void Answer()
        {
            switch (Pending)
            {
                case Prompt.Decision:
                    var choice = Decision.GetChoices().FirstOrDefault(c => !c.IsDisabled && c.CanPayCost);
                    if (choice != null)
                        Decision.SetChoice(choice);
                    Resume(Game.CurrentUpdateOrDecisionSeen);
                    break;
                case Prompt.Update:
                    Resume(Game.CurrentUpdateOrDecisionSeen);
                    break;
                case Prompt.StarSystem:
                    var system = StarSystemRequest.CandidateList.FirstOrDefault(StarSystemRequest.IsValid);
                    Resume(() => Game.SetPlayerStarSystemChoice(system));
                    break;
                default:
                    throw new InvalidOperationException("Nothing to answer while " + Pending);
            }
        }

        /// <summary>Answers prompts until the player may act again.</summary>
        public void ToPlayerTurn()
        {
            while (Pending != Prompt.Turn && Pending != Prompt.ActionCompleted)
                Answer();
        }

        /// <summary>Queues debug or AI actions and answers what they ask until they have run; the player turn goes on.</summary>
        public void RunQueued(Action queue)
        {
            Resume(queue);
            while (Pending != Prompt.DebugDone)
                Answer();
            Pending = Prompt.Turn;
        }

        public void StartAndPlay()
        {
            Resume(Game.Start);
            ToPlayerTurn();
        }

        public void EndTurn()
        {
            Resume(Game.EndPlayerTurn);
            while (Pending != Prompt.Turn)
                Answer();
        }
    }

    /// <summary>
    /// Starts the engine and creates one game, which all tests of the "Game" collection share; each
    /// test leaves it in the player's turn. A copy saved and loaded back is made once, on first use.
    /// </summary>
    public class GameFixture : IDisposable
    {
        public const int Seed = 7;
        public const string CharacterName = "Ada Vance";

        readonly Lazy<Player> _Player = new Lazy<Player>(() => Create(Seed));
        readonly Lazy<Player> _Loaded;
        public static float LastProgress;
        public int SavedTurn;
        public string SavedName;
        public int SavedOpinions;
        public int SavedFlags;
        public static string CreatedName;
        public static BiologicalSex CreatedSex;

        public GameFixture()
        {
            _Loaded = new Lazy<Player>(SaveAndLoad);
        }

        /// <summary>Creates and starts a game of the given seed; a test that changes a game for good makes its own.</summary>
        public static Player Create(int seed)
        {
            Main.Start();
            var config = new GameConfig
            {
                Seed = seed,
                AgeOfGalaxyInYears = 1,
                CharacterName = CharacterName,
                PlayerPortrait = new DynamicPortrait { Sex = BiologicalSex.Female },
                LeaderSex = BiologicalSex.Female,
                Flag = new HouseFlag(RGBColors.Red, 0)
            };
            config.ChosenStartingTraitList.Add(GameConfig.StartingTraitList[0]);
            Game game = null;
            var created = new ManualResetEventSlim(false);
            var loader = new GameLoader();
            loader.GameCreationProgressed += (s, e) => LastProgress = e.PercentComplete;
            loader.GameCreated += (s, e) => { game = e.Game; created.Set(); };
            loader.CreateGame(config);
            Assert.True(created.Wait(TimeSpan.FromMinutes(30)), "No game created");
            var player = new Player(game);
            player.StartAndPlay();
            CreatedName = game.GalaxyView.PlayerCharacter.GetName();
            CreatedSex = game.GalaxyView.PlayerCharacter.Sex;
            return player;
        }

        /// <summary>The shared game, created on first use and left in its player turn by every test.</summary>
        public Player Player { get { return _Player.Value; } }

        public Game Game { get { return Player.Game; } }

        /// <summary>The shared game saved during its player turn and loaded back, started and in its player turn.</summary>
        public Player Loaded { get { return _Loaded.Value; } }

        public string SaveFile { get { return Path.Combine(Path.GetTempPath(), "engine-tests-" + Seed + ".sav"); } }

        Player SaveAndLoad()
        {
            Assert.True(Game.CanSave());
            SavedTurn = Game.GalaxyView.Turn;
            SavedName = Game.GalaxyView.PlayerCharacter.GetName();
            Game.Save(SaveFile);
            // Counted after the save, which trims faded opinions before it writes the game.
            SavedOpinions = CountOpinions(Game);
            SavedFlags = CountCharacterFlags(Game);
            Game game = null;
            string failure = null;
            var done = new ManualResetEventSlim(false);
            var loader = new GameLoader();
            loader.GameLoaded += (s, e) => { game = e.Game; done.Set(); };
            loader.GameLoadFailed += (s, e) => { failure = e.Message + " " + e.Exception; done.Set(); };
            loader.LoadGame(SaveFile);
            Assert.True(done.Wait(TimeSpan.FromMinutes(3)), "No game loaded");
            Assert.True(failure == null, failure);
            var player = new Player(game);
            player.StartAndPlay();
            return player;
        }

        /// <summary>The opinions the characters hold and the flags they carry, which a save must keep.</summary>
        public static int CountOpinions(Game game)
        {
            return game.Galaxy.AllCharacterList.Sum(c => c.Get<CharacterOpinion>()?.OpinionList.Count ?? 0);
        }

        public static int CountCharacterFlags(Game game)
        {
            return game.Galaxy.AllCharacterList.Sum(c => c.Get<EntityFlags>().GetFlagList().Count);
        }

        public void Dispose()
        {
            if (_Player.IsValueCreated)
                Game.Stop();
            if (_Loaded.IsValueCreated)
                _Loaded.Value.Game.Stop();
        }
    }

    [CollectionDefinition("Game")]
    public class GameCollection : ICollectionFixture<GameFixture>
    {
    }
}
