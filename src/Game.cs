using log4net;
using Telmetra.StarDynasties.Engine.AI;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Creator;
using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Evaluator;
using Telmetra.StarDynasties.Engine.Memory.Collections;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.RevisedTutorial;
using Telmetra.StarDynasties.Engine.Simulation;
using Telmetra.StarDynasties.Engine.Simulation.AdvisorTutorial;
using Telmetra.StarDynasties.Engine.Simulation.Map;
using Telmetra.StarDynasties.Engine.Steam;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Text.Parsing;
using Telmetra.StarDynasties.Engine.UI;
using Telmetra.StarDynasties.Engine.Views;
using Telmetra.StarDynasties.Engine.Views.Views;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace Telmetra.StarDynasties.Engine
{
    public class Game : IPersistable
    {
        private const int EntityEventHandlerBufferSize = 32;
        private const int MaxExpectedEventHandlerPerEntity = 64;

        public static string Version { get { return Assembly.GetExecutingAssembly().GetName().Version.ToString(); } }

        /// <summary>
        /// Used exclusively to aid in debugging purposes.  Gives each simulation thread a unique id.
        /// </summary>
        private static int NextThreadID;

        private static readonly ILog Log = LogManager.GetLogger(typeof(Game));

        public enum GameState { Unstarted, Starting, Simulating, Finishing }
        /// <summary>
        /// How many root objects of a save to read: the summary is the first root, the game the
        /// second.
        /// </summary>
        public enum PersistAttributeGroups { GameSummary = 1, Full = 2 }
        public delegate void IntegrityCheckFailedEventHandler(Game game, IntegrityReport integrityReport);

        private Thread SimulationThread;
        private object StateChangeLock;
        private ICharacterAction NextPlayerCharacterAction;
        private bool IsPlayerChosenStarSystemSet;
        private bool UseAIThisPlayerTurn;
        private List<Entity> EntityList;
        private GalaxyView _GalaxyView;
        private ModSetup _ModSetup;

        internal enum TickState { PreTick, PreTurnNonCharacter, CharacterTurn, PostTick }

        static List<Game> ActiveGameList = new List<Game>();

        public static void OnMainStop()
        {
            lock (ActiveGameList)
            {
                if (Log.IsDebugEnabled)
                    Log.Debug("Engine stopped, terminating active simulations");
                for (var i = 0; i < ActiveGameList.Count; ++i)
                    ActiveGameList[i].Stop();
            }
        }

        private static bool OnSimulationStart(Game game)
        {
            lock (ActiveGameList)
            {
                if (Main.IsActive)
                {
                    ActiveGameList.Add(game);
                    return true;
                }
                return false;
            }
        }

        private static void OnSimulationEnd(Game game)
        {
            lock (ActiveGameList)
            {
                ActiveGameList.Remove(game);
            }
        }

        [PersistableField]
        private int NextUniqueID;

        internal Random Random { get; private set; }

        public string ObjectID { get; private set; }

        [PersistableProperty]
        public string ID { get; private set; }
        [PersistableProperty]
        public int Seed { get; private set; }
        [PersistableProperty]
        [ModifyInNextMajorRelease]
        public bool IsShowingTutorial { get; set; }
        [PersistableProperty]
        public Difficulty Difficulty { get; internal set; }
        [PersistableProperty("0.9.9.0d6")]
        public TutorialStateManager TutorialStateManager { get; private set; }
        [PersistableProperty]
        private int RandomSeed
        {
            get
            {
                // Reading the seed for saving reseeds Random with that same value, so the saved
                // game and the running game carry on with the same sequence. Every read therefore
                // advances the generator by one draw.
                var seed = Random.Next();
                Random = new Random(seed);
                return seed;
            }
            set
            {
                // On load, Random is rebuilt from the saved seed. This leaves the Probability
                // created afterwards in InstantiatedDeserialized drawing from the same generator.
                Random = new Random(value);
            }
        }
        [PersistableProperty]
        internal TickState CurrentTickState { get; private set; }
        [PersistableProperty]
        internal Galaxy Galaxy { get; private set; }
        [PersistableProperty]
        private IEnumerable<Entity> EntityPersistence
        {
            get { return EntityList; }
            // The sequence is copied into a new list so that entities created after loading can be
            // added to it.
            set { EntityList = value.ToList(); }
        }
        internal GameState State { get; private set; }
        internal EventEvaluator Events { get; private set; }

        [PersistableProperty]
        internal UpdateHistory UpdateHistory { get; private set; }
        [PersistableProperty]
        internal EventUpdateMemoryManager UpdateMemoryManager { get; private set; }

        public GalaxyView GalaxyView
        {
            get
            {
                if (_GalaxyView == null)
                    _GalaxyView = ViewManager.GetView<GalaxyView>(Galaxy);
                return _GalaxyView;
            }
        }

        /// <summary>
        /// Provides access to the AI.
        /// </summary>
        public AIDom AI { get; private set; }

        public bool IsStatic { get; private set; }
        public bool IsInPlayerTurn { get; private set; }
        public UIManager UIManager { get; private set; }
        internal ViewManager ViewManager { get; private set; }
        public DebugManager Debug { get; private set; }
        internal Probability Probability { get; private set; }
        internal VisibleUpdate CurrentPlayerUpdate { get; private set; }
        internal DecisionView CurrentPlayerDecision { get; private set; }
        public TelemetryManager Telemetry { get; private set; }
        internal IntegrityChecker IntegrityChecker { get; private set; }
        internal DomainEngine Domains { get; private set; }
        public bool IsIntegrityChecking { get { return IntegrityChecker.IsEnabled; } set { IntegrityChecker.IsEnabled = value; } }
        internal Character PlayerCharacter { get { return PlayerHouse.GetCurrentHead(); } }
        internal House PlayerHouse { get { return Galaxy.Player.House; } }
        internal ComponentLibrary ComponentLibrary { get; private set; }
        internal ParsingManager ParsingManager { get; private set; }
        public UnityProfiling Profiling { get; private set; }
        internal StarSystem PlayerChosenStarSystem { get; private set; }
        public IEnumerable<MapModeView> MapModes { get { return Domains.Get<MapDom>().MapModes.Select(m => new MapModeView(m)); } }

        /// <summary>
        /// The mods this game uses, so far the core mod alone from the mod library; loaded on
        /// first use.
        /// </summary>
        internal ModSetup ModSetup
        {
            get
            {
                if (_ModSetup == null)
                {
                    _ModSetup = new ModSetup();
                    _ModSetup.LoadMods();
                }
                return _ModSetup;
            }
        }

        [PersistableProperty]
        public bool IsInStoryMode { get; private set; }

        public event EventHandler<PlayerUpdateSetEventArgs> PlayerUpdateSet;
        public event EventHandler<PlayerDecisionSetEventArgs> PlayerDecisionSet;
        public event EventHandler<PlayerChooseStarSystemRequestEventArgs> PlayerChooseStarSystemRequested;
        public event EventHandler<PlayerTurnStartedEventArgs> PlayerTurnStarted;
        public event EventHandler<PlayerActionCompletedEventArgs> PlayerActionCompleted;
        public event EventHandler<GameTickStartingEventArgs> GameTickStarting;
        internal event EventHandler<GameStartingEventArgs> GameStarting;
        public event EventHandler<GameEndingEventArgs> GameEnding;
        public event IntegrityCheckFailedEventHandler IntegrityCheckFailed;

        internal bool IsGeneratingNewGame { get; private set; }
        public bool IsNoLongerWinnable { get; internal set; }
        internal Character CurrentCharacterInTurn { get; private set; }
        internal event Action MarkedNonStatic;

        internal Game(int seed, Difficulty difficulty, Func<IList<StarSystemView>, bool> mapValidator, bool isUsingTutorial)
        {
            // Initialization of data

            ID = System.Guid.NewGuid().ToString();
            Seed = seed;
            Difficulty = difficulty;
            // A negative seed, such as int.MinValue from the parameterless constructor, means pick
            // a random seed. The chosen value is stored in Seed so it is still logged and saved.
            if (Seed < 0)
                Seed = new System.Random().Next();
            Random = new System.Random(Seed);
            Log.Info("Instantiation with Seed: " + Seed);
            UpdateHistory = new UpdateHistory(this);
            UpdateMemoryManager = new EventUpdateMemoryManager(this);
            EntityList = new List<Entity>();
            TutorialStateManager = new TutorialStateManager(this, isUsingTutorial);

            // Initialize component by component.  Other objects will just initialize themselves when created
            InstantiatedDeserialized(null);
            Telemetry.RegisterTelemetrySource(UpdateMemoryManager);

            Galaxy = new Galaxy(this);
            // The galaxy registers itself first. EntityCreated forwards to Galaxy, so Galaxy must
            // already be assigned when it is called.
            EntityCreated(Galaxy);
            Galaxy.Enable();

            // Before generating a new game (which uses the map), look for a custom map validator.
            // Note that not all games have a map validator, but some do.  If it is set, we want to use it.
            if (mapValidator != null)
                Domains.Get<MapDom>().MapValidator = mapValidator;

            // Ask every domain to generate a new game.  If we know the seed is not forcing a new game, but it is just being loaded,
            // this allows some domains to forgo the process of generating a new game
            IsGeneratingNewGame = true;
            Domains.GenerateNewGame();
            IsGeneratingNewGame = false;
            Domains.Start();
            AI.InitialReset();
            // NewGameGenerated handlers run only after every domain has generated and started.
            // Only entities that are enabled at that point get them.
            for (var i = 0; i < EntityList.Count; ++i)
            {
                if (EntityList[i].IsEnabled)
                    DoAllNewGameGeneratedHandlers(EntityList[i]);
            }
        }

        internal Game()
            : this(int.MinValue, Difficulty.Medium, null, false)
        {
        }

        internal IEnumerable<Entity> Entities
        {
            get { return EntityList; }
        }

        internal static Thread StartThread(Game game, Action callback = null)
        {
            // Exceptions thrown by Simulate are routed through the engine's error reporting unless
            // a debugger is attached.
            ThreadStart threadStart = delegate
            {
                Telmetra.StarDynasties.Engine.Diagnostics.Error.RaiseUnhandledExceptionsAsErrorsIfNoDebuggerAttached(game.Simulate);
            };
            if (callback != null)
                threadStart += () => callback();

            var thread = new Thread(threadStart);
            // Interlocked keeps thread names unique when several games start threads at once. The
            // first thread is named "Simulation #1".
            var nextThreadID = Interlocked.Increment(ref NextThreadID);
            thread.Name = "Simulation #" + nextThreadID;
            // A background thread does not keep the process alive on exit.
            thread.IsBackground = true;

            // The thread is recorded before it starts. ShowCurrentUpdate and ShowCharacterDecision
            // compare against it to tell whether they are running on the simulation thread.
            game.SimulationThread = thread;
            thread.Start();
            return thread;
        }

        /// <summary>
        /// Currently, Save is locked out when in the middle of a player action or player decision to ensure that
        /// we can run a successful integrity check on the save / load process.  Ideally this would be resolved
        /// and save / load would work fine, but as long as the integrity check is in effect we have to wait.
        /// </summary>
        public bool CanSave()
        {
            // && binds tighter than ||, so saving is allowed in two cases. The first is the
            // player's turn with no event running and no update pending. The second is any time
            // the pending decision is a ChooseYourNextActionDecision.
            return !Events.IsEventInProgress && CurrentPlayerUpdate == null && IsInPlayerTurn ||
                 CurrentPlayerDecision != null && CurrentPlayerDecision.Decision is ChooseYourNextActionDecision;
        }

        public void Save(string filename)
        {
            if (CanSave())
                ForceSave(filename);
        }

        internal void ForceSave(string filename)
        {
            // Trimming before persisting keeps pruned list data out of the save file.
            Trim();
            // The summary is written ahead of the game itself. This lets a loader read it without
            // restoring the whole session.
            Serializer.Persist(filename, Main.Version, new IPersistable[] { new GameLoader.SavedGameSummary(this), this });
        }

        public LazyText GetText(string key, object val0, object val1 = null, object val2 = null, object val3 = null, object val4 = null)
        {
            // Views are unwrapped to their models before the text is built, so text parameters
            // always receive entities rather than views.
            if (val0 is EntityView)
                val0 = (val0 as EntityView).Model;
            if (val1 is EntityView)
                val1 = (val1 as EntityView).Model;
            if (val2 is EntityView)
                val2 = (val2 as EntityView).Model;
            if (val3 is EntityView)
                val3 = (val3 as EntityView).Model;
            if (val4 is EntityView)
                val4 = (val4 as EntityView).Model;
            // The keyed script is disposed once LazyText.Get returns. The text object must not
            // depend on it afterwards.
            using (var kbe = ParamedKeyedScript.Get(this, key, val0, val1, val2, val3, val4))
                return LazyText.Get(kbe);
        }

        public void AppendText(string key, Dictionary<string, object> textDict, LazyText text)
        {
            ParsingManager.AppendParsedTextByKey(key, textDict, text);
        }

        /// <summary>
        /// Each value is named by the string before it, e.g. GetText(key, "House", house) fills
        /// {House}; pairs with a null name are left out.
        /// </summary>
        internal LazyText GetText(string key, string name0, object val0, string name1 = null, object val1 = null, string name2 = null, object val2 = null, string name3 = null, object val3 = null, string name4 = null, object val4 = null, string name5 = null, object val5 = null, string name6 = null, object val6 = null, string name7 = null, object val7 = null)
        {
            var textDict = new Dictionary<string, object>();
            var names = new[] { name0, name1, name2, name3, name4, name5, name6, name7 };
            var values = new[] { val0, val1, val2, val3, val4, val5, val6, val7 };
            for (var i = 0; i < names.Length; ++i)
            {
                if (names[i] != null)
                    textDict[names[i]] = values[i];
            }
            using (var kbe = ParamedKeyedScriptNamed.Get(this, key, textDict))
                return LazyText.Get(kbe);
        }

        /// <summary>
        /// Parses the text at once instead of keeping a keyed script; the values are named "0" to
        /// "6".
        /// </summary>
        internal LazyText GetTextSimple(string key, object val0, object val1 = null, object val2 = null, object val3 = null, object val4 = null, object val5 = null, object val6 = null)
        {
            return ParsingManager.AppendParsedTextByKey(key, new Dictionary<string, object> { { "0", val0 }, { "1", val1 }, { "2", val2 }, { "3", val3 }, { "4", val4 }, { "5", val5 }, { "6", val6 } });
        }

        /// <summary>
        /// Goes through the host's Steam wrapper, as the victory stats do.
        /// </summary>
        internal void UnlockAchievement(SteamAchievementKey key)
        {
            Main.SteamWrapper.UnlockAchievement(key);
        }

        internal void InstantiatedDeserialized(List<object> allDeserializedObjectList)
        {
            ObjectID = System.Guid.NewGuid().ToString();
            Log.Info("Instantiated / Deserialized with Seed: " + Seed);

            State = GameState.Unstarted;
            StateChangeLock = new object();
            // Saves that predate the TutorialStateManager property deserialize it as null and get
            // one with the tutorial off.
            if (TutorialStateManager == null)
                TutorialStateManager = new TutorialStateManager(this, false);
            Profiling = new UnityProfiling();
            Probability = new Probability(Random);
            Domains = new DomainEngine(this);
            ComponentLibrary = new ComponentLibrary(this);
            ViewManager = new ViewManager(this);
            UIManager = new UIManager(this);
            Telemetry = new TelemetryManager(this);
            IntegrityChecker = new IntegrityChecker(this);
            // Subscribing here means every checker instance, new or loaded, forwards failures to
            // IntegrityCheckFailed.
            IntegrityChecker.IntegrityCheckFailed += OnIntegrityCheckFailed;
            Events = new EventEvaluator(this);
            AI = new AIDom(this);
            Debug = new DebugManager(this);
            ParsingManager = new ParsingManager(this);
            TurnEventsView = UpdateHistoryView.Get(this);

            // Initialize all simple properties within the translated list. The translated list may contain references to entities
            // which are not themselves *fully initialized* until the next section of code, so this code will not rely on fully initialized entities
            if (allDeserializedObjectList != null)
            {
                foreach (var o in allDeserializedObjectList)
                {
                    var initializable = o as IInitializable;
                    if (initializable != null)
                        initializable.Initialize(this);
                }
            }

            // Entities are initialized only after every deserialized object has had Initialize
            // called, so entities may rely on the simple objects they reference.
            for (var i = 0; i < EntityList.Count; ++i)
                EntityList[i].Initialize(this);
            // Domains wake only after every entity is initialized.
            Domains.Awake();
        }

        /// <summary>
        /// This should be called after a Game object has been fully loaded from saved data.  Since we know we're loading and not generating
        /// saved data, we don't generate any new information, so unlike the instantiation code path we skip the code related to those AND
        /// we don't have to do any special integrity assertions.
        /// </summary>
        internal void FinishGameLoading(List<object> allDeserializedObjectList)
        {
            InstantiatedDeserialized(allDeserializedObjectList);
            // Load steps run in separate passes over all entities: Loaded, component attach,
            // OnAttach, then OnStart. Each pass sees every entity already through the pass before
            // it.
            for (var i = 0; i < EntityList.Count; ++i)
                EntityList[i].Loaded();
            for (var i = 0; i < EntityList.Count; ++i)
                ComponentLibrary.AttachOnLoad(EntityList[i]);
            for (var i = 0; i < EntityList.Count; ++i)
                EntityList[i].ExecuteSafelyForAll<Component>(c => c.OnAttach());
            for (var i = 0; i < EntityList.Count; ++i)
            {
                // OnStart runs only when both the entity and the component are enabled. OnAttach
                // runs for all of them.
                if (EntityList[i].IsEnabled)
                    EntityList[i].ExecuteSafelyForAll<Component>(c => { if (c.IsEnabled) c.OnStart(); });
            }
            Domains.FinishGameLoading();
            // Domains start after their own FinishGameLoading and after all components have
            // started. AI reset comes last, once the world is complete.
            Domains.Start();
            AI.InitialReset();
        }

        private void Trim()
        {
            for (var i = 0; i < EntityList.Count; i++)
                EntityList[i].TrimAll();
            Galaxy.TrimLists();
            UpdateMemoryManager.Trim();
        }

        internal void EntityCreated(Entity entity)
        {
            Error.Assert(entity != null);
            if (Log.IsDebugEnabled)
                Log.Debug("A new entity of type " + entity.GetType().Name + " has been created: " + entity);
            EntityList.Add(entity);
            Galaxy.EntityCreated(entity);
            ComponentLibrary.AttachOnCreate(entity);
            entity.ExecuteSafelyForAll<Component>(c => c.OnAttach());
            entity.ExecuteSafelyForAll<Component>(c => c.OnCreate());
        }

        internal void EntityEnabled(Entity entity)
        {
            Galaxy.EntityEnabled(entity);
        }

        internal int GetNextUniqueID()
        {
            // Post-increment returns the current value. A fresh game's first ID is 0, and the
            // counter is persisted so IDs stay unique across a load.
            return NextUniqueID++;
        }

        UpdateHistoryView TurnEventsView;
        public IList<VisibleUpdate> GetTurnSummary()
        {
            // Tick 0 within the current tick selects the current turn's updates. For example, at
            // tick 12 this uses WorldTime(12, 0).
            TurnEventsView.UpdateByTimePeriod(new WorldTime(Galaxy.CurrentTime.Tick, 0));
            return TurnEventsView.UpdateList;
        }

        internal void ShowCurrentUpdate(VisibleUpdate playerUpdate)
        {
            // Pausing the running stopwatch stops time spent waiting on the player from being
            // counted as simulation time.
            var wasPaused = Telemetry.Stopwatches.PauseLast();
            // The update is published only on the simulation thread and only when someone listens.
            // Otherwise CurrentPlayerUpdate stays as it was, and the wait below passes straight
            // through if it is null.
            if (PlayerUpdateSet != null && SimulationThread == Thread.CurrentThread)
            {
                MarkStatic();
                CurrentPlayerUpdate = playerUpdate;
                PlayerUpdateSet(this, new PlayerUpdateSetEventArgs(CurrentPlayerUpdate));
            }

            // Wait for player to no longer be looking at current update
            while ((State == GameState.Simulating || State == GameState.Starting) && CurrentPlayerUpdate != null)
                Thread.Sleep(1);
            Log.Debug("Update shown [" + playerUpdate + "], State=[" + State + "],_CurrentPlayerUpdate=[" + (CurrentPlayerUpdate == null ? null : CurrentPlayerUpdate) + "]");
            if (wasPaused)
                Telemetry.Stopwatches.StartLast();
        }

        public void CurrentUpdateOrDecisionSeen()
        {
            Error.Assert(CurrentPlayerUpdate != null, "Invalid operation: There is no update or decision waiting to be consumed");
            // Clearing this field is the signal the simulation thread polls for. The thread
            // resumes once NoLongerStatic runs.
            CurrentPlayerUpdate = null;
            NoLongerStatic();
        }

        internal void ShowCharacterDecision(Decision decision, VisibleUpdate playerUpdate)
        {
            if (PlayerDecisionSet != null && SimulationThread == Thread.CurrentThread)
            {
                // Both the update and the decision are set before MarkStatic and the event. This
                // way CanSave and the action guards already see the pending decision when the UI
                // reacts.
                CurrentPlayerUpdate = playerUpdate;
                CurrentPlayerDecision = new DecisionView(this, decision);
                MarkStatic();
                PlayerDecisionSet(this, new PlayerDecisionSetEventArgs(CurrentPlayerUpdate, new DecisionView(this, decision)));
                while ((State == GameState.Simulating || State == GameState.Starting) && CurrentPlayerUpdate != null)
                    Thread.Sleep(1);
                // The decision is cleared only after the UI releases the update, not when the
                // choice is made.
                CurrentPlayerDecision = null;
            }

            // If there is no listener, the wait ended on stop, or the player picked nothing, the
            // AI fills in the choice. This guarantees every decision leaves here with a choice.
            if (decision.Choice == null)
            {
                var choice = AI.MakeDecision(decision);
                decision.SetChoice(choice);
            }
        }

        internal StarSystem ShowChooseStarSystemRequest(bool canCancel, IList<StarSystem> candidateList, LazyText text, Action<StarSystem, LazyText> appendInfoDelegate = null, Func<StarSystem, bool> isValidDelegate = null)
        {
            if (PlayerChooseStarSystemRequested != null)
            {
                PlayerChosenStarSystem = null;
                // The set flag is separate from the chosen value, because a null choice, meaning
                // cancel, is a valid answer.
                IsPlayerChosenStarSystemSet = false;
                MarkStatic();
                PlayerChooseStarSystemRequested(this, new PlayerChooseStarSystemRequestEventArgs(this, canCancel, candidateList, text, appendInfoDelegate, isValidDelegate));
                while ((State == GameState.Simulating || State == GameState.Starting) && IsPlayerChosenStarSystemSet == false)
                    Thread.Sleep(1);
                NoLongerStatic();
            }
            else
                PlayerChosenStarSystem = candidateList[Random.Next(candidateList.Count)];
            // If the game stops while waiting, this returns null or the value from an earlier
            // pick.
            return PlayerChosenStarSystem;
        }

        public void SetPlayerStarSystemChoice(StarSystemView starSystem)
        {
            // A choice is accepted only while the simulation thread is parked in a static state.
            if (IsStatic == false) throw new InvalidOperationException("Simulation thread is not in static state");
            if (starSystem != null)
                PlayerChosenStarSystem = starSystem.Model as StarSystem;
            else
                PlayerChosenStarSystem = null;
            IsPlayerChosenStarSystemSet = true;
        }

        public void Start()
        {
            lock (StateChangeLock)
            {
                // Start only moves Unstarted to Starting. Calls in any other state just clear
                // IsStatic.
                IsStatic = false;
                if (State == GameState.Unstarted)
                    State = GameState.Starting;
            }
        }

        // The Main Thread should override any state transitions calls it makes with AwaitStart to make sure
        // the game thread has not marked itself as static prior to the start of the simulation
        //
        // Example 1: GameMode calls game.InstantiateNew, this creates a game object in the Unstarted state
        // Example 2: GameMode calls game.AwaitStart, nothing has happened to the state of the game object
        //            because nothing has subsequently done state transitions after object instantiation
        //
        // After the Unstarted state, the game thread can start transitioning states (e.g. Debug.MarkStatic)
        // so if we don't put AwaitStart in these cases the main thread would not have control of the game state
        internal void AwaitStart()
        {
            lock (StateChangeLock)
            {
                // Resets to Unstarted under the lock, undoing any state changes the simulation
                // thread made since creation. GameStarting listeners run while the lock is held.
                IsStatic = true;
                if (GameStarting != null)
                    GameStarting(this, new GameStartingEventArgs());
                State = GameState.Unstarted;
            }
        }

        internal void MarkStatic()
        {
            lock (StateChangeLock)
            {
                IsStatic = true;
            }
        }

        internal void NoLongerStatic()
        {
            lock (StateChangeLock)
            {
                IsStatic = false;
                // MarkedNonStatic handlers run inside the state lock and must not block on another
                // thread that needs it.
                if (MarkedNonStatic != null)
                    MarkedNonStatic();
            }
        }

        /// <summary>
        /// The flag is polled every 50 ms. Finishing also ends the wait, so Stop always unblocks
        /// it. The caller must re-check the condition afterwards.
        /// </summary>
        internal void BlockUntil(ref bool isTrue, string debugLogText)
        {
            MarkStatic();
            if (Log.IsDebugEnabled)
                Log.Debug("Blocking until " + debugLogText);
            while (!isTrue && State != GameState.Finishing)
                Thread.Sleep(50);
            NoLongerStatic();
        }

        /// <summary>
        /// Same as the ref overload, but the condition is a delegate evaluated on each 50 ms poll.
        /// </summary>
        internal void BlockUntil(Func<bool> isTrue, string debugLogText)
        {
            MarkStatic();
            if (Log.IsDebugEnabled)
                Log.Debug("Blocking until " + debugLogText);
            while (!isTrue() && State != GameState.Finishing)
                Thread.Sleep(50);
            NoLongerStatic();
        }

        public void SwitchToStoryMode()
        {
            lock (StateChangeLock)
            {
                IsInStoryMode = true;
            }
        }

        public void SwitchToStrategyMode()
        {
            lock (StateChangeLock)
            {
                IsInStoryMode = false;
            }
        }

        public void StartStoryModeTurn()
        {
            lock (StateChangeLock)
            {
                // Clearing IsInPlayerTurn releases the first wait loop in
                // HandleStoryModePlayerActions, which then starts the story turn.
                if (IsInStoryMode && IsInPlayerTurn)
                    IsInPlayerTurn = false;
                Log.Debug("IsStatic=" + IsStatic + ", IsInStoryMode=" + IsInStoryMode + ", State=" + State);
            }
        }

        private void Simulate()
        {
            // Once Main is inactive, no new game is registered. This keeps OnMainStop from missing
            // a simulation that started after it ran.
            if (OnSimulationStart(this) == false)
            {
                Log.Info("Asked to start game simulation, but Main is inactive, terminating immediately");
                return;
            }

            Log.Info("Simulation Started");
            // The thread starts out static. This lets the main thread interact with it before
            // Start is called.
            MarkStatic();
            while (State != GameState.Finishing)
                SimulationTick();
            Domains.Stop();
            // Deregistration comes after domains stop. OnMainStop may still call Stop on this game
            // until then, which is harmless.
            OnSimulationEnd(this);
            Log.Info("Simulation Terminated");
        }

        protected void SimulationTick()
        {
            if (GameTickStarting != null)
                GameTickStarting(this, new GameTickStartingEventArgs(Galaxy.CurrentTime.Tick + 1));
            // Spins until Start moves the game out of Unstarted. GameTickStarting has already
            // fired for the upcoming tick.
            while (State == GameState.Unstarted)
                Thread.Sleep(1);

            if (State == GameState.Finishing)
                return;

            // Some aspects of PreTick events and PreTurn events are dependent on active player actions
            // like if a roll for success/failure occurs, and then some post success/failure event occurs
            // at least in one edge case this was causing a exception in which a spy mission expired in the same
            // tick a player was resolving a decision about it.  Over time just remember to be careful about
            // not running these if we are already in the process has started due to a player action
            if (State == GameState.Simulating || Galaxy.CurrentTime.IsTheSameAs(WorldTime.StartTime))
            {
                CurrentTickState = TickState.PreTick;
                Telemetry.Stopwatches.Start("PreTick");

                // Reset tree in between turns, this is an artifact of the previous simulation tick order where
                // AI's would run prior to certain parts of end of turn simulation tick.  Now the only thing between
                // PreTick and prior to the first AI character action is DebugSystemRevealEvents, but we will still
                // leave this in to ensure correctness / consistency.
                AI.ActionTreeLogger.PreTickUpdate();
                // Entities added during this pass are visited, because Count is read on each
                // iteration.
                for (var i = 0; i < EntityList.Count; ++i)
                {
                    if (EntityList[i].IsEnabled)
                        DoAllPreTickEventHandlers(EntityList[i]);
                }

                Telemetry.Stopwatches.Stop("PreTick");
                Telemetry.Stopwatches.Start("PreTurn");

                CurrentTickState = TickState.PreTurnNonCharacter;
                for (var i = 0; i < EntityList.Count; ++i)
                {
                    // Characters are skipped here. They get their pre-turn work during the
                    // character turn below.
                    if (EntityList[i] is Character)
                        continue;
                    if (EntityList[i].IsEnabled)
                        DoAllPreTurnEventHandlers(EntityList[i]);
                    if (EntityList[i].IsEnabled)
                        DoAllPreTurnHandlers(EntityList[i]);
                    // The disabled-state hook runs whether or not the entity is enabled.
                    DoAllPreTurnEventAlsoWhenDisabled(EntityList[i]);
                }
                Telemetry.Stopwatches.Stop("PreTurn");
            }

            // This will be done initially for characters including Player upon game startup
            // See example in Spy Mission World Gen about waiting for the Player as a Diplomatic Envoy
            // To understand need for entire body of this if(), not just the contained for loop
            //
            // The logic for this is included here despite some overlaps with GameState.Startup because characters
            // will be the most involved class hierarchy / and what starts on game start as the first thing will need
            // to stop and revisit this logic
            if (State == GameState.Simulating)
            {
                CurrentTickState = TickState.CharacterTurn;
                var charList = Galaxy.CharacterList;
                // The player character is remembered, so it is skipped during the AI loop and gets
                // its pre-turn after the other characters.
                var prevCharPlayerCoreFirst = PlayerCharacter;
                for (var i = 0; i < charList.Count; ++i)
                {
                    CurrentCharacterInTurn = charList[i];
                    if (charList[i].IsEnabled)
                    {
                        if (charList[i] != prevCharPlayerCoreFirst)
                        {
                            Telemetry.Stopwatches.Start("CharacterPreTurn");
                            DoAllPreTurnEventHandlers(charList[i]);
                            // Enabled is checked again, because a pre-turn event can disable the
                            // character.
                            if (charList[i].IsEnabled)
                                DoAllPreTurnHandlers(charList[i]);
                            Telemetry.Stopwatches.Stop("CharacterPreTurn");

                            // Only adult characters act
                            var isAdult = charList[i].IsAdult();
                            if (isAdult)
                            {
                                // And also prior to acting, update the "player" view because the cycling of the character
                                // did not occur last time
                                if (prevCharPlayerCoreFirst != PlayerCharacter)
                                    prevCharPlayerCoreFirst = PlayerCharacter;
                                if (charList[i] != prevCharPlayerCoreFirst)
                                {
                                    Telemetry.Stopwatches.Start("NPCActing");
                                    AI.Act(charList[i]);
                                    Telemetry.Stopwatches.Stop("NPCActing");
                                    Debug.CheckDoDebugEvents();
                                }
                            }
                        }
                    }
                    else
                    {
                        Telemetry.Stopwatches.Start("CharacterPreTurnDisabled");
                        DoAllPreTurnEventAlsoWhenDisabled(charList[i]);
                        Telemetry.Stopwatches.Stop("CharacterPreTurnDisabled");
                    }
                }

                // Run PreTurn for Character, but with a CurrentTickState as if it's just PreTurn, not character's turn,
                // just prior to his turn which will occur on the next tick
                if (PlayerCharacter != null)
                {
                    CurrentCharacterInTurn = PlayerCharacter;
                    Telemetry.Stopwatches.Start("PlayerPreTurn");
                    prevCharPlayerCoreFirst = PlayerCharacter;
                    DoAllPreTurnEventHandlers(prevCharPlayerCoreFirst);
                    DoAllPreTurnHandlers(prevCharPlayerCoreFirst);
                    Telemetry.Stopwatches.Stop("PlayerPreTurn");
                }
            }
            else
            {
                // The first tick after Start only moves Starting to Simulating under the lock. No
                // characters act on that tick, and an exhaustive check runs once.
                lock (StateChangeLock)
                {
                    if (State == GameState.Starting)
                    {
                        State = GameState.Simulating;
                        IntegrityChecker.DoCheck(IntegrityLevel.Exhaustive);
                    }
                }
                // Tutorial steps are only shown on this startup path, before the first player
                // turn.
                if (IsShowingTutorial && PlayerCharacter != null)
                    Events.ResolveEvent(Domains.Get<TutorialDom>().ShowNext);
            }

            // During the player turn, turn counting treats the player as the character in turn.
            CurrentCharacterInTurn = PlayerCharacter;
            if (PlayerTurnStarted != null)
            {
                IsInPlayerTurn = true;
                MarkStatic();
                PlayerTurnStarted(this, new PlayerTurnStartedEventArgs());
                // Story mode is checked again after it runs. Leaving story mode falls through to
                // normal action handling in the same turn.
                if (IsInStoryMode)
                    HandleStoryModePlayerActions();
                if (IsInStoryMode == false)
                {
                    MarkStatic();
                    HandlePlayerActions();
                }
            }
            else
                UseAIThisPlayerTurn = true;

            if (UseAIThisPlayerTurn)
            {
                if (PlayerCharacter != null)
                {
                    AI.Act(PlayerCharacter);
                    Debug.CheckDoDebugEvents();
                }
                UseAIThisPlayerTurn = false;
            }

            CurrentCharacterInTurn = null;
            // Post-tick runs only while Simulating, so a game that is stopping skips it. The
            // integrity check and trim below still run.
            if (State == GameState.Simulating)
            {
                Telemetry.Stopwatches.Start("PostTick");
                CurrentTickState = TickState.PostTick;
                for (var i = 0; i < EntityList.Count; ++i)
                {
                    if (EntityList[i].IsEnabled)
                        DoAllPostTickEventHandlers(EntityList[i]);
                }
                Telemetry.Stopwatches.Stop("PostTick");
            }
            Telemetry.Stopwatches.Start("IntegrityCheck");
            IntegrityChecker.DoCheck(IntegrityLevel.Exhaustive);
            Telemetry.Stopwatches.Stop("IntegrityCheck");
            Telemetry.Stopwatches.Start("Trim");
            Trim();
            Telemetry.Stopwatches.Stop("Trim");
        }

        private void HandlePlayerActions()
        {
            while (IsInPlayerTurn && State == GameState.Simulating && PlayerCharacter != null)
            {
                // The swap takes a queued action exactly once, even if the UI thread sets a new
                // one at the same moment.
                var action = System.Threading.Interlocked.Exchange(ref NextPlayerCharacterAction, null);
                // An action that has turned invalid is dropped without paying its cost.
                if (action != null && action.IsValid())
                {
                    PlayerCharacter.Get<CharacterActionHistory>().TrackActionTaken(action);
                    // The sequence matters: record the action, pay its cost, then resolve it.
                    action.Cost.Pay(PlayerCharacter);
                    Events.ResolveAction(action);
                    MarkStatic();
                    if (PlayerActionCompleted != null)
                        PlayerActionCompleted(this, new PlayerActionCompletedEventArgs());
                }
                Debug.CheckDoDebugEvents();
                // When the turn ends, the loop exits without a final sleep.
                if (IsInPlayerTurn)
                    Thread.Sleep(1);
            }
        }

        private void HandleStoryModePlayerActions()
        {
            // Waits for StartStoryModeTurn to clear IsInPlayerTurn, then takes the turn back.
            while (IsInStoryMode && State == GameState.Simulating && PlayerCharacter != null && IsInPlayerTurn)
                Thread.Sleep(1);
            
            bool playerEndedTurn = false;
            IsInPlayerTurn = true;
            while (IsInStoryMode && State == GameState.Simulating && PlayerCharacter != null && !playerEndedTurn)
            {
                NoLongerStatic();
                // Each story decision runs inside the event evaluator. Do returns true once the
                // player has ended the turn.
                Events.ResolveEvent(() =>
                {
                    playerEndedTurn = AI.StoryModeDecision.Do();
                });
                MarkStatic();
                // A debug event restarts the wait for the next story turn, with listeners told
                // again that a turn has started.
                if (Debug.CheckDoDebugEvents())
                {
                    if (PlayerTurnStarted != null)
                        PlayerTurnStarted(this, new PlayerTurnStartedEventArgs());
                    while (IsInStoryMode && State == GameState.Simulating && PlayerCharacter != null && IsInPlayerTurn)
                        Thread.Sleep(1);
                    IsInPlayerTurn = true;
                }
            }
            NoLongerStatic();
        }

        /// <summary>
        /// To prevent actions that currently cannot be serialized from being taken, double-check that currently
        /// there are no update or decisions that exist before allowing the player's next action to go through.
        /// </summary>
        public void SetNextPlayerAction(Telmetra.StarDynasties.Engine.Actions.CharacterActionView actionView)
        {
            Error.Assert(actionView != null, "Invalid operation: No action specified");
            Error.Assert(IsInPlayerTurn, "Invalid operation: Currently not in player turn");
            Error.Assert(CurrentPlayerDecision == null, "Invalid operation: There is a decision that must be taken first");
            Error.Assert(CurrentPlayerUpdate == null, "Invalid operation: There is an update that must be seen first");

            // Do not enforce CanSave here, the client's can prefer to stop save for 'any' sort of stop point
            SetNextPlayerAction(actionView.EntityAction);
        }

        /// <summary>
        /// Similar to SetNextPlayerAction, but is performed much closer to real-time (normally we queue it up to happen at the start of
        /// the simulation loop.  To improve user experience, we allow events that are just the result of a single player event to be completed
        /// during the same cross thread call, and to do so we have to disable the queueing method.
        /// 
        /// Specific test case for why we need this: Engineers seizing a control case... in this case each person wants to see between steps
        /// and each stage needs immediate completion.
        /// </summary>
        /// <param name="actionView"></param>
        public void DoNextPlayerActionOnCurrentThread(Telmetra.StarDynasties.Engine.Actions.CharacterActionView actionView)
        {
            Error.Assert(actionView != null, "Invalid operation: No action specified");
            Error.Assert(IsInPlayerTurn, "Invalid operation: Currently not in player turn");
            Error.Assert(CurrentPlayerDecision == null, "Invalid operation: There is a decision that must be taken first");
            Error.Assert(CurrentPlayerUpdate == null, "Invalid operation: There is an update that must be seen first");
            // A null or invalid action is ignored silently. A valid one resolves on the caller's
            // thread, not the simulation thread.
            if (actionView.EntityAction != null && actionView.EntityAction.IsValid())
            {
                PlayerCharacter.Get<CharacterActionHistory>().TrackActionTaken(actionView.EntityAction);
                actionView.EntityAction.Cost.Pay(PlayerCharacter);
                Events.ResolveAction(actionView.EntityAction);
                MarkStatic();
                if (PlayerActionCompleted != null)
                    PlayerActionCompleted(this, new PlayerActionCompletedEventArgs());
            }
        }

        internal void SetNextPlayerAction(ICharacterAction action)
        {
            NextPlayerCharacterAction = action;
            // A null action ends the player turn, just as EndPlayerTurn does.
            if (action == null)
                IsInPlayerTurn = false;
            NoLongerStatic();
        }

        public void PlayPlayerTurnUsingAI()
        {
            // The flag is set before the turn ends. The simulation thread reads it only after
            // HandlePlayerActions sees the turn has ended.
            UseAIThisPlayerTurn = true;
            EndPlayerTurn();
        }

        public void EndPlayerTurn()
        {
            Error.Assert(IsInPlayerTurn, "Invalid operation: Currently not in player turn");
            Error.Assert(CurrentPlayerDecision == null, "Invalid operation: There is a decision that must be taken first");
            Error.Assert(CurrentPlayerUpdate == null, "Invalid operation: There is an update that must be seen first");
            // Any queued action not yet taken is discarded.
            NextPlayerCharacterAction = null;
            IsInPlayerTurn = false;
            NoLongerStatic();
        }

        public void Stop()
        {
            lock (StateChangeLock)
            {
                // Finishing ends every wait loop and the simulation loop. The thread exits after
                // the current tick finishes.
                State = GameState.Finishing;
            }
        }

        private void OnIntegrityCheckFailed(IntegrityReport integrityReport)
        {
            if (IntegrityCheckFailed != null)
                IntegrityCheckFailed(this, integrityReport);
        }

        internal void EndGame()
        {
            if (GameEnding != null)
                GameEnding(this, new GameEndingEventArgs());
        }

        internal int GetNumTurnsPerCharacterSince(int startTick, Character startCharacterInTurn)
        {
            // Used to turn an elapsed tick count into turns taken per character, given who was
            // acting at the start. For example, starting at tick 10 and now at tick 13 gives 3, or
            // 2 when the current character is not later in turn order than the starting one.
            var numTicks = Galaxy.CurrentTime.Tick - startTick;

            // Interchangeability of Total # Turns Per Character and Number of Ticks - I'm pretty sure this is right.  The very first
            // tick any game has, super special case, but otherwise dependent on the roll of index of the first AI character and the index of the Player,
            // while numCharacters game ticks happen during a given set of character turns.  During the very first character turn the timeQuantity technically
            // wouldn't happen until their next turn which would advance a tick when the index of character 0 < index of first character in turn, or will happen immediately
            // non-zero chance because if some character's index < index of the player and its their first turn they can immediately advance, and the player
            // will immediately advance the time quantity during their first character turn, or in the case of the edge cases the prior will happen
            // on the very first character in the turn.
            if (startCharacterInTurn == null) return numTicks; // Handle the case of lost spies with an initial start tick of 0, and startCharacterInTurn == null specified
            // Outside any character's turn, the current tick's turn has not happened yet.
            if (CurrentCharacterInTurn == null) return numTicks - 1;
            if (startCharacterInTurn == CurrentCharacterInTurn) return numTicks; // If we are acting with the same character, of course there is one additional tick
            if (startCharacterInTurn.IsPlayerCharacter()) return numTicks - 1;
            if (CurrentCharacterInTurn.IsPlayerCharacter()) return numTicks;
            // An ID at or before the starting character's means this character's turn in the
            // current tick is not yet counted.
            if (CurrentCharacterInTurn.ID <= startCharacterInTurn.ID) return numTicks - 1;
            return numTicks;
        }

        private void DoAllNewGameGeneratedHandlers(Entity entity)
        {
            // Pooled lists avoid allocating per entity per tick. The pool is returned when the
            // using block ends.
            using (var pool = PooledList<INewGameGeneratedHandler>.Get(MaxExpectedEventHandlerPerEntity))
            {
                entity.AppendAll(pool);
                for (var i = 0; i < pool.Count; ++i)
                {
                    var eventHandler = pool[i];
                    if (eventHandler.IsEnabled)
                        eventHandler.NewGameGenerated();
                    // Stops at the first handler that disables its entity, so later handlers never
                    // run on a disabled entity.
                    if (entity.IsEnabled == false)
                        break;
                }
            }
        }

        private void DoAllPreTickEventHandlers(Entity entity)
        {
            using (var pool = PooledList<IPreTickEventHandler>.Get(MaxExpectedEventHandlerPerEntity))
            {
                entity.AppendAll(pool);
                for (var i = 0; i < pool.Count; ++i)
                {
                    var eventHandler = pool[i];
                    if (eventHandler.IsEnabled)
                        Events.ResolveEvent(eventHandler.PreTickEvent);
                    if (entity.IsEnabled == false)
                        break;
                }
            }
        }

        private void DoAllPreTurnEventHandlers(Entity entity)
        {
            using (var pool = PooledList<IPreTurnEventHandler>.Get(MaxExpectedEventHandlerPerEntity))
            {
                entity.AppendAll(pool);
                for (var i = 0; i < pool.Count; ++i)
                {
                    var eventHandler = pool[i];
                    if (eventHandler.IsEnabled)
                        Events.ResolveEvent(eventHandler.PreTurnEvent);
                    if (entity.IsEnabled == false)
                        break;
                }
            }
        }

        private void DoAllPreTurnHandlers(Entity entity)
        {
            using (var pool = PooledList<IPreTurnHandler>.Get(MaxExpectedEventHandlerPerEntity))
            {
                entity.AppendAll(pool);
                for (var i = 0; i < pool. Count; ++i)
                {
                    var eventHandler = pool[i];
                    if (eventHandler.IsEnabled)
                        eventHandler.PreTurn();
                    if (entity.IsEnabled == false)
                        break;
                }
            }
        }

        private void DoAllPreTurnEventAlsoWhenDisabled(Entity entity)
        {
            using (var pool = PooledList<IPreTurnEventAlsoWhenDisabled>.Get(MaxExpectedEventHandlerPerEntity))
            {
                entity.AppendAll(pool);
                // These handlers run regardless of whether the entity or the handler is enabled.
                for (var i = 0; i < pool.Count; ++i)
                    Events.ResolveEvent(pool[i].PreTurnEvent);
            }
        }

        private void DoAllPostTickEventHandlers(Entity entity)
        {
            using (var pool = PooledList<IPostTickEventHandler>.Get(MaxExpectedEventHandlerPerEntity))
            {
                entity.AppendAll(pool);
                for (var i = 0; i < pool.Count; ++i)
                {
                    var eventHandler = pool[i];
                    if (eventHandler.IsEnabled)
                        Events.ResolveEvent(eventHandler.PostTickEvent);
                    if (entity.IsEnabled == false)
                        break;
                }
            }
        }
    }
}
