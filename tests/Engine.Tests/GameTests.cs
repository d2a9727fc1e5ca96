/*
 * Runs the engine end to end on the game that the "Game" collection fixture creates, calling it
 * the way the front end does. xUnit runs the tests of one collection one after another, so each
 * test sees the state the earlier ones left: turns already ended, points spent, modes switched.
 * Several tests therefore end a turn before measuring anything, or restore settings in a finally
 * block. Tests drive play through the fixture's Player, resuming the simulation with a call and
 * then reading or answering the prompt it is left waiting on (Turn, Decision or DebugDone). Tests
 * that create their own game stop it themselves. TestWidget implements the host control interfaces
 * with members that do nothing, so sub-panels and list cells can be built and updated without a
 * real UI; it records only a panel's title.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Telmetra.StarDynasties.Engine;
using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.ProximitySys;
using Telmetra.StarDynasties.Engine.RevisedTutorial;
using Telmetra.StarDynasties.Engine.Simulation.Combat;
using Telmetra.StarDynasties.Engine.Simulation.Combat.Buildup;
using Telmetra.StarDynasties.Engine.Simulation.Combat.CombatResolution;
using Telmetra.StarDynasties.Engine.Simulation.Core;
using Telmetra.StarDynasties.Engine.Simulation.Core.Components;
using Telmetra.StarDynasties.Engine.Simulation.Installations;
using Telmetra.StarDynasties.Engine.Simulation.Morality.Charging;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.UI;
using Telmetra.StarDynasties.Engine.UI.Interfaces;
using Telmetra.StarDynasties.Engine.Utility;
using Telmetra.StarDynasties.Engine.Views;
using Telmetra.StarDynasties.Engine.Views.Views;
using Xunit;

namespace Engine.Tests
{
    /// <summary>
    /// One test a job, calling the engine as the front end does, on the game the fixture created.
    /// </summary>
    [Collection("Game")]
    public class GameTests
    {
        /// <summary>
        /// Shared by every test in the collection; besides Player and Game it holds the saved and
        /// reloaded game that the save and win tests inspect.
        /// </summary>
        readonly GameFixture Fixture;

        public GameTests(GameFixture fixture)
        {
            Fixture = fixture;
        }

        /// <summary>
        /// Read through the fixture on each access, so every test acts on the same Player and Game
        /// instances.
        /// </summary>
        Player Player { get { return Fixture.Player; } }
        Game Game { get { return Fixture.Game; } }

        [Fact]
        public void NewGameStartsInThePlayerTurnOfTheChosenLeader()
        {
            var pc = Game.GalaxyView.PlayerCharacter;

            // The fixture's last recorded creation progress must be 100, so creation ran to its
            // end before any turn was played.
            Assert.Equal(100, GameFixture.LastProgress);
            // Both must hold: the simulation is paused and is waiting on the player, not merely
            // idle.
            Assert.True(Game.IsStatic && Game.IsInPlayerTurn);
            // Contains rather than Equal, because the created name only has to include the chosen
            // character name.
            Assert.Contains(GameFixture.CharacterName, GameFixture.CreatedName);
            Assert.Equal(BiologicalSex.Female, GameFixture.CreatedSex);
            Assert.True(pc.IsPlayerCharacter);
            Assert.Same(Game.GalaxyView.PlayerHouse, pc.House);
        }

        [Fact]
        public void AnActionIsPaidForAndTheEndedTurnComesBackAsTheNext()
        {
            // A new turn gives the points that earlier tests or the galaxy's ageing may have spent.
            Player.EndTurn();
            var turn = Game.GalaxyView.Turn;
            // Only an action that is valid, affordable and costs more than zero action points is
            // taken, so paying for it must lower the total read on the next line; First throws if
            // the fresh turn offers none.
            var action = Game.GalaxyView.GetActions(null).First(a => a.IsValid && a.CanPayCost && a.EntityAction.Cost.AP > 0);
            // Read before the action is queued, so the later comparison is against this turn's
            // starting total.
            var points = Game.GalaxyView.PlayerCharacter.ActionPoints;

            // The action is handed to the game inside Resume, and ToPlayerTurn then runs on until
            // the player's turn is reached again, by which point the cost has been deducted.
            Player.Resume(() => Game.SetNextPlayerAction(action));
            Player.ToPlayerTurn();

            Assert.True(Game.GalaxyView.PlayerCharacter.ActionPoints < points);
            Player.EndTurn();
            // Turn was read before the action, so a result of exactly turn + 1 shows that the
            // action did not end the turn itself and the EndTurn above ended exactly one.
            Assert.Equal(turn + 1, Game.GalaxyView.Turn);
        }

        [Fact]
        public void TheAIPlaysThePlayerTurnWhenAsked()
        {
            // Logging is switched on only for this test; the finally block turns it off again so
            // later tests in the shared game collect no AI logs.
            Game.AI.IsLogging = true;
            try
            {
                Player.Resume(Game.PlayPlayerTurnUsingAI);
                Player.ToPlayerTurn();
                // Logs on the player character show that the AI made the decisions for this turn.
                Assert.NotEmpty(Game.GalaxyView.PlayerCharacter.AILogs);
            }
            finally
            {
                Game.AI.IsLogging = false;
            }
        }

        [Fact]
        public void TheTurnSummaryHoldsOnlyUpdatesOfThisTurn()
        {
            // Ending a turn first means the summary covers a freshly started turn, and the tick
            // read next belongs to that turn.
            Player.EndTurn();
            var now = Game.GalaxyView.CurrentTime.Tick;
            var summary = Game.GetTurnSummary().ToList();

            Assert.NotEmpty(summary);
            // Every update must carry the current tick; a single update left over from an earlier
            // turn fails the assertion.
            Assert.All(summary, u => Assert.Equal(now, u.TimeOccurred.Tick));
        }

        [Fact]
        public void StoryModeOffersActionsAndAPassThatEndsTheTurn()
        {
            var turn = Game.GalaxyView.Turn;
            // The mode switch persists in the shared game, so the finally block below always
            // switches back to strategy mode.
            Game.SwitchToStoryMode();
            try
            {
                Player.Resume(Game.EndPlayerTurn);
                // Updates and decisions raised while the turn ends are answered one by one until
                // the game waits on its next turn.
                while (Player.Pending != Player.Prompt.Turn)
                    Player.Answer();
                // Starting a story-mode turn stops at a decision instead of the plain turn prompt.
                Player.Resume(Game.StartStoryModeTurn);

                Assert.Equal(Player.Prompt.Decision, Player.Pending);
                Assert.True(Game.CanSave());
                // The last choice is taken as the pass. Together with the EndPlayerTurn above, it
                // ends two turns in all: from turn 5, ending gives 6 and passing gives 7, hence
                // turn + 2.
                var pass = Player.Decision.GetChoices().Last();
                Player.Decision.SetChoice(pass);
                Player.Resume(Game.CurrentUpdateOrDecisionSeen);
                // Prompts raised after the pass are answered until the next turn is reached.
                while (Player.Pending != Player.Prompt.Turn)
                    Player.Answer();
                Assert.Equal(turn + 2, Game.GalaxyView.Turn);
            }
            finally
            {
                Game.SwitchToStrategyMode();
            }
            // Leaving story mode in the turn's wait hands the turn to the strategy loop.
            while (!Game.IsStatic)
                System.Threading.Thread.Sleep(1);
        }

        [Fact]
        public void ACombatOfThePlayerIsFoughtWithTheChosenTactic()
        {
            // The player's house attacks, so the attacker tactic reported for each round is the
            // one the player picked.
            var house = Game.PlayerHouse;
            // A house is attacked next door, where the player's house can join the fleet, as the attack action allows.
            var enemy = house.HomeSystem.Get<StarProximity>().NearbySystemList.Select(s => s.RulingHouse).First(h => h != null && h.GetFaction() != house.GetFaction());
            // Tactics picked by the handler below and tactics the rounds report using; equal lists
            // show that every pick was applied, in order.
            var chosen = new List<Tactic>();
            var used = new List<Tactic>();
            var finished = false;
            // Plays the host's part in combat: each round's handlers are attached inside
            // RoundStarting before that round is started, and CombatFinished is hooked before
            // StartCombat so the end is never missed.
            Action<Combat> started = c =>
            {
                c.RoundStarting += r =>
                {
                    // Always picks the last tactic offered to the player; the opponent's options
                    // are ignored.
                    r.PlayerSelectTacticRequested += (mine, theirs) => { chosen.Add(mine.Last()); r.SelectPlayerTactic(mine.Last()); };
                    // The attacker tactic is read only once the round has completed, then the
                    // round is finished.
                    r.RoundCompleted += () => { used.Add(r.AttackerTactic); r.FinishRound(); };
                    c.StartNextRound();
                };
                // Set only when the combat finishes, which the assertion below depends on.
                c.CombatFinished += attackerWon => { c.FinishCombat(); finished = true; };
                c.StartCombat();
            };
            // The host launches the attack; left to the AI, the player's fleet may retreat before any round.
            Action<CombatBuildupController> buildup = b => { b.PlayerActionRequested += b.FinishBuildup; b.StartBuildup(); };
            // Both handlers exist only for this test and are removed in the finally block, so
            // combats in later tests are not driven by them.
            Game.GalaxyView.CombatResolution.CombatStarted += started;
            Game.GalaxyView.CombatBuildup.CombatBuildupStarted += buildup;
            try
            {
                // Queued as a debug action, so DoCombat runs on the simulation thread and
                // RunQueued returns once it has been handled.
                Player.RunQueued(() => Game.Debug.Do(new DebugAction("Attack", () => Game.Domains.Get<CombatDom>().DoCombat(
                    new CombatContext(Game) { AttackingHouse = house, DefendingHouse = enemy, StarSystem = enemy.HomeSystem }))));
            }
            finally
            {
                Game.GalaxyView.CombatResolution.CombatStarted -= started;
                Game.GalaxyView.CombatBuildup.CombatBuildupStarted -= buildup;
            }

            Assert.True(finished);
            Assert.NotEmpty(chosen);
            // Assert.Equal on the two lists compares them element by element, so the order of
            // rounds counts as well.
            Assert.Equal(chosen, used);
        }

        [Fact]
        public void ViewsShowThePlayerRealmOnTheMap()
        {
            // Only the galaxy view is used, the same surface the front end draws the map from.
            var gv = Game.GalaxyView;
            var systems = gv.StarSystems.ToList();

            Assert.Contains(gv.PlayerHomeSystem, systems);
            Assert.Contains(gv.PlayerFaction, gv.Factions);
            Assert.Contains(gv.PlayerCharacter, gv.PlayerHouse.Members);
            // Both bounds are inclusive: a coordinate of exactly 0 or exactly MapWidth/MapHeight
            // passes.
            Assert.All(systems, s => Assert.True(s.X >= 0 && s.X <= GalaxyView.MapWidth && s.Y >= 0 && s.Y <= GalaxyView.MapHeight));
            Assert.Contains(gv.PlayerHomeSystem, gv.PlayerFaction.Systems);
        }

        [Fact]
        public void ThePlayerHomeSystemIsGivenInstallationsFromTheShippedPack()
        {
            // Blueprints come from the installations domain, which loads them from the shipped
            // pack.
            var blueprints = Game.Domains.Get<InstallationsDom>().Blueprints;
            var home = Game.PlayerHouse.HomeSystem.Get<StarInstallations>();

            // At least one home installation must be functional and have a blueprint ID that
            // resolves in the loaded blueprints.
            Assert.Contains(home.InstallationList, i => i.State == InstallationState.Functional && blueprints.GetBlueprint(i.BlueprintID) != null);
            // Checked separately, so the ranged installation may be a different one from the
            // functional installation above.
            Assert.Contains(home.InstallationList, i => i.IsRanged);
        }

        [Fact]
        public void EveryMapModeColoursEverySystem()
        {
            // Colours are not checked; the test only requires GetColors to run for every mode and
            // every system and GetText to return non-null text.
            var modes = Game.MapModes.ToList();

            Assert.NotEmpty(modes);
            foreach (var mode in modes)
                foreach (var system in Game.GalaxyView.StarSystems)
                {
                    RGBColor color, contrast;
                    mode.GetColors(system, out color, out contrast, null);
                    Assert.NotNull(mode.GetText(system, null));
                }
        }

        [Fact]
        public void EverySubPanelOfThePlayerIsDrawnThroughTheHostControllers()
        {
            var pc = Game.GalaxyView.PlayerCharacter;
            // Only factories that accept the player character are drawn, as the front end would
            // show for that character.
            var factories = Game.UIManager.OrderedSubPanelFactoryList.Where(f => f.IsValid(pc)).ToList();

            Assert.NotEmpty(factories);
            foreach (var factory in factories)
            {
                // A fresh widget for each factory, so the title checked below was set by that
                // panel and not by an earlier one.
                var panel = new TestWidget(Game.UIManager);
                var sub = factory.Create(panel);
                // A fixed size is passed because the sub-panel lays itself out against the size it
                // is given.
                sub.Initialize(new UISize(316, 316));
                sub.Update(pc);
                // Title is written only by SetTitle, so an empty title means the panel never
                // called it; the message names the panel type that failed.
                Assert.False(string.IsNullOrEmpty(panel.Title), factory.PanelType.Name + " set no title");
            }
        }

        [Fact]
        public void ASavedGameLoadsBackWithTheSamePlayerAndTurn()
        {
            // The reloaded game and the saved name, turn and counts all come from the fixture's
            // save-and-load run.
            var loaded = Fixture.Loaded;
            var name = Fixture.SavedName;
            // Only the header of the save file is read here, separately from the full load.
            var header = GameLoader.GetSaveSummary(Fixture.SaveFile);

            Assert.Equal(name, header.CharacterName);
            // The header records the version of the engine that saved the game, which must match
            // the running Main.Version.
            Assert.Equal(Main.Version.ToString(), header.Version);
            Assert.Equal(name, loaded.Game.GalaxyView.PlayerCharacter.GetName());
            Assert.Equal(Fixture.SavedTurn, loaded.Game.GalaxyView.Turn);
            // A file that is not a save, here a general config CSV, must give a null summary
            // rather than throw.
            Assert.Null(GameLoader.GetSaveSummary(Path.Combine("config", "General.csv")));
            // Every opinion and character flag comes back.
            Assert.Equal(Fixture.SavedOpinions, GameFixture.CountOpinions(loaded.Game));
            Assert.Equal(Fixture.SavedFlags, GameFixture.CountCharacterFlags(loaded.Game));
            // The loaded game plays on: its running assignments and flag effects tick again.
            loaded.EndTurn();
            // Ending one turn of the loaded game must advance its turn by exactly one from the
            // saved value.
            Assert.Equal(Fixture.SavedTurn + 1, loaded.Game.GalaxyView.Turn);
        }

        [Fact]
        public void TextFillsItsParametersAndTheTextFilesAreRead()
        {
            // Registers an extra text key; GetText fills {0} with the character passed to it, here
            // rendered as the character's name.
            Parameters.Add(new Dictionary<string, string> { { "Tests.Greeting", "Hello {0}." } });
            var pc = Game.GalaxyView.PlayerCharacter;

            Assert.Equal("Hello " + pc.GetName() + ".", Game.GetText("Tests.Greeting", pc).ToString());
            int filtered;
            // Reads the "Core" texts from the config directory; the trailing separator is part of
            // the path argument, and the filtered count is not checked.
            var texts = TextFileHelper.GetText("Core", "config" + Path.DirectorySeparatorChar, out filtered);
            Assert.Contains(texts, t => t.Key == "Arrest.TransferRecord");
        }

        [Fact]
        public void AQueuedDebugActionRunsOnTheSimulationThread()
        {
            // Only checks that the galaxy view offers debug actions; the action run below is built
            // here instead.
            var actions = Game.GalaxyView.GetDebugActions().ToList();
            Assert.NotEmpty(actions);
            var onSimulationThread = false;
            // The thread name is matched by its "Simulation #" prefix, so the number after it does
            // not matter; the flag stays false if the action runs on another thread or never runs.
            Player.RunQueued(() => Game.Debug.Do(new DebugAction("Test", () => onSimulationThread = System.Threading.Thread.CurrentThread.Name.StartsWith("Simulation #"))));

            Assert.True(onSimulationThread);
            // Once the queued action has been handled, the game is paused again.
            Assert.True(Game.IsStatic);
        }

        [Fact]
        public void TutorialLocksHoldOnlyInATutorialGame()
        {
            // A separate manager built for this test, so the unlocks below leave the shared game's
            // tutorial state untouched.
            var tutorial = new TutorialStateManager(Game, true);
            var unlocked = new List<TutorialLock>();
            tutorial.LockUnlocked += l => unlocked.Add(l);

            Assert.False(tutorial.IsUnlocked(TutorialLock.EndTurn));
            tutorial.Unlock(TutorialLock.EndTurn);
            // Unlocking the same lock a second time must not raise LockUnlocked again; the list
            // holds exactly one EndTurn.
            tutorial.Unlock(TutorialLock.EndTurn);
            Assert.True(tutorial.IsUnlocked(TutorialLock.EndTurn));
            Assert.Equal(new[] { TutorialLock.EndTurn }, unlocked);
            // The shared game is not a tutorial game, and there a lock such as ActionControls
            // reports unlocked without any call to Unlock.
            Assert.False(Game.TutorialStateManager.IsTutorialGame);
            Assert.True(Game.TutorialStateManager.IsUnlocked(TutorialLock.ActionControls));
        }

        [Fact]
        public void IntegrityChecksPassEachTickAndTelemetryReportsIt()
        {
            // A turn of the shared game checks after each of its thousands of events and takes
            // minutes; the first tick of a new galaxy runs the same checks.
            var game = new ProfilingGame();
            // Even when made before any other game, it has installations from the shipped pack.
            Assert.Contains(game.Galaxy.AllStarSystemList, s => s.Get<StarInstallations>().InstallationList.Any());
            // Failures from every report are collected, so one tick with several failing checks
            // shows all of them.
            var failures = new List<string>();
            game.IntegrityCheckFailed += (g, r) => failures.AddRange(r.Failures);
            game.IsIntegrityChecking = true;
            // One tick with checking on is enough to run every check once.
            game.Tick();

            Assert.Empty(failures);
            // The telemetry text must include the check's timing under the "IntegrityCheck" name.
            Assert.Contains("IntegrityCheck", game.Telemetry.GetPerformanceTelemetry());
        }

        [Fact]
        public void ChoosingToEndAWonGameEndsIt()
        {
            var loaded = Fixture.Loaded;
            var game = loaded.Game;

            // Winning through a debug action must leave the game waiting on a decision about how
            // to go on.
            loaded.Resume(() => game.Debug.Do(new DebugAction("Win", () => game.Galaxy.Get<VictoryTracker>().WinTheGame())));
            Assert.Equal(Player.Prompt.Decision, loaded.Pending);
            // The first choice is the one that ends the game.
            loaded.Decision.SetChoice(loaded.Decision.GetChoices().First());
            loaded.Resume(game.CurrentUpdateOrDecisionSeen);

            // After that choice the game stops at the end of the debug action, marked as ending
            // and no longer winnable.
            Assert.Equal(Player.Prompt.DebugDone, loaded.Pending);
            Assert.True(loaded.IsEnding);
            Assert.True(game.IsNoLongerWinnable);
        }

        [Fact]
        public void ALeaderWhoseHouseGoesToAnotherHouseIsDefeatedAndPlaysOnAsTheLeaderChosen()
        {
            // In this galaxy the death of the fourth leader killed changes the home system of the
            // player's house, which then no longer leads.
            var player = GameFixture.Create(8);
            // A separate game that this test creates itself, stopped in the finally block below.
            var game = player.Game;
            // Returns null whenever no decision is pending or no choice has the given action name,
            // so the loop below can poll it after any prompt.
            Func<string, DecisionView.ChoiceView> choice = name => player.Pending != Player.Prompt.Decision ? null
                : player.Decision.GetChoices().FirstOrDefault(c => c.Choice.ActionName == name);
            try
            {
                var deaths = 0;
                while (choice("Defeat.ContinuePlayingChoice") == null)
                {
                    // Whenever the game waits on a turn or at the end of a debug action, the
                    // current player character is killed; any other prompt is answered instead.
                    // The counter fails the test after the fourth kill if no defeat choice has
                    // appeared by then.
                    if (player.Pending == Player.Prompt.Turn || player.Pending == Player.Prompt.DebugDone)
                    {
                        Assert.True(++deaths <= 4, "No defeat after four deaths");
                        // Single throws unless exactly one debug action has that name.
                        var kill = game.GalaxyView.PlayerCharacter.GetDebugActions().Single(a => a.Name == "Core: Kill Character");
                        player.Resume(() => game.Debug.Do(kill));
                    }
                    else
                        player.Answer();
                }

                // The defeat decision offers both ending and continuing, and by then the player's
                // house has stopped leading.
                Assert.NotNull(choice("Defeat.EndGameChoice"));
                Assert.False(game.PlayerHouse.IsLeading());
                player.Decision.SetChoice(choice("Defeat.ContinuePlayingChoice"));
                player.Resume(game.CurrentUpdateOrDecisionSeen);
                // Continuing leads to a choice of a specific new leader; that choice names exactly
                // one related character, whose name is checked after the switch.
                var leader = choice("Defeat.ChooseNewLeaderSpecificChoice");
                var leaderName = leader.RelatedCharacters.Single().GetName();
                player.Decision.SetChoice(leader);
                player.Resume(game.CurrentUpdateOrDecisionSeen);
                // Prompts raised by the change of leader are answered until the debug action is
                // done.
                while (player.Pending != Player.Prompt.DebugDone)
                    player.Answer();

                Assert.Equal(leaderName, game.GalaxyView.PlayerCharacter.GetName());
                Assert.True(game.PlayerHouse.IsLeading());
                player.EndTurn();
                // Ending a turn after the switch must not end the game.
                Assert.False(player.IsEnding);
            }
            finally
            {
                // Stopped whether the test passes or fails, since this game is not the fixture's.
                game.Stop();
            }
        }

        [Fact]
        public void ARulerWhoPunishesTheirMasterByRebellionRisesAgainstThem()
        {
            var player = GameFixture.Create(GameFixture.Seed);
            var game = player.Game;
            try
            {
                var leader = game.PlayerCharacter;
                // Finds the head of a house who is a ruler but not a leader and whose master, by
                // the core traversal, is the player's leader.
                var ruler = game.Galaxy.HouseList.Select(h => h.GetCurrentHead())
                    .First(c => c != null && c.IsRuler() && !c.IsLeader() && game.Domains.Get<CoreDom>().Traversal.IsMaster(leader, c));
                // The player takes over the ruler's house, so the ruler's response to the charge
                // comes to the test as a decision.
                player.RunQueued(() => game.Debug.Do(new DebugAction("Play as ruler", () => game.Domains.Get<CoreDom>().PlayerManagement.SetPlayerHouse(ruler.House))));

                player.Resume(() => game.Debug.Do(new DebugAction("Punish", () => PlayerReactToCharge.Do(game, leader, ruler, false))));
                // The rebellion choice is selected by action name; Single throws unless it is
                // offered exactly once.
                player.Decision.SetChoice(player.Decision.GetChoices().Single(c => c.Choice.ActionName == "MoralitySys.Charging.PlayerReactToCharge.RebelChoice"));
                player.Resume(game.CurrentUpdateOrDecisionSeen);
                while (player.Pending != Player.Prompt.DebugDone)
                    player.Answer();

                // After rebelling, the ruler no longer belongs to the leader's faction.
                Assert.NotSame(leader.GetFaction(), ruler.GetFaction());
            }
            finally
            {
                game.Stop();
            }
        }
    }

    /// <summary>The host's widgets: every control is one of these; a panel keeps its title.</summary>
    class TestWidget : IEntitySubPanelController, IScrollablePanelController, ILabelController, IButtonController, IImageController,
        IToggleController, ISliderController, IListController, ICharacterCardController, IEntityCardController, ICharacterRibbonController
    {
        /// <summary>
        /// Used only by ReloadData to build list cells.
        /// </summary>
        readonly UIManager UIManager;
        /// <summary>
        /// Set only on widgets created by AddList; ReloadData reads it, so only those widgets can
        /// reload.
        /// </summary>
        readonly IListSubController List;
        /// <summary>
        /// The one piece of state the tests check: the text last passed to SetTitle.
        /// </summary>
        public string Title;

        public TestWidget(UIManager uiManager, IListSubController list = null)
        {
            UIManager = uiManager;
            List = list;
        }

        public UIRect Rect { get; set; }
        public UISize Size { get { return new UISize(Rect.Width, Rect.Height); } }
        public event EventHandler<PointerData> Clicked;
        public event EventHandler<PointerData> PointerEntered;
        public event EventHandler<PointerData> PointerExited;
        public void SetActive(bool isActive) { }
        public void Release() { }
        public void SetTitle(LazyText title, LazyText titleTooltip, string helpTopicID) { Title = title.ToString(); }
        public void SetSubTitle(LazyText subTitle) { }
        public void SetHelpText(LazyText helpText) { }
        public void SetBorder(int width, RGBColor color) { }
        public void SetBackgroundColor(RGBColor color) { }
        public void SetTooltip(IControlController control, ViewBase entity) { }
        public void SetTooltip(IControlController control, LazyText tooltipText) { }
        public void ClearTooltip(IControlController control) { }
        /// <summary>
        /// Panels get a new widget each, so a nested panel's title does not overwrite this one;
        /// cards, labels, buttons and the other controls return this widget itself.
        /// </summary>
        public IPanelController AddPanel(IPanelSubController subController, UIRect rect) { return new TestWidget(UIManager); }
        public IScrollablePanelController AddScrollablePanel(IScrollablePanelSubController subController, UIRect rect) { return new TestWidget(UIManager); }
        public ICharacterCardController AddCharacterCard(ICharacterCardSubController subController, UIRect rect) { return this; }
        public IEntityCardController AddEntityCard(IEntityCardSubController subController, UIRect rect) { return this; }
        public ICharacterRibbonController AddCharacterRibbon(ICharacterRibbonSubController subController, UIRect rect) { return this; }
        public ILabelController AddLabel(ILabelSubController subController, UIRect rect, TextType type, TextAdjustment adjustment) { return this; }
        public IImageController AddImage(IImageSubController subController, UIRect rect) { return this; }
        /// <summary>
        /// The list widget keeps its sub-controller so that ReloadData can build its cells.
        /// </summary>
        public IListController AddList(IListSubController subController, UIRect rect, float margin) { return new TestWidget(UIManager, subController); }
        public IToggleController AddToggle(IToggleSubController subController, UIRect rect) { return this; }
        public ISliderController AddSlider(ISliderSubController subController, UIRect rect) { return this; }
        public IButtonController AddButton(IButtonSubController subController, UIRect rect) { return this; }
        public void SetContentSize(UISize size) { }
        public void SetPosition(float horizontal, float vertical) { }
        public void ShowHorizontalScrollBar(bool value) { }
        public void ShowVerticalScrollBar(bool value) { }
        public bool IsUsingTruncatedLinksFix { set { } }
        public void SetText(LazyText text) { }
        public void SetMargin(float left, float top, float right, float bottom) { }
        public void SetColor(RGBColor color) { }
        /// <summary>
        /// A fixed height, so layout that measures text always gets 20.
        /// </summary>
        public float GetTextHeight() { return 20; }
        public void Set(string text) { }
        public void Set(LazyText text) { }
        public void ShowEnabled(bool enabled) { }
        public void SetImage(IImage image) { }
        public void SetImageType(ImageType type) { }
        public bool IsChecked { get; set; }
        event EventHandler<ToggleValueChangedEventArgs> IToggleController.ValueChanged { add { } remove { } }
        public bool WholeNumbers { get; set; }
        public float MaxValue { get; set; }
        public float MinValue { get; set; }
        public float Value { get; set; }
        event EventHandler<SliderValueChangedEventArgs> ISliderController.ValueChanged { add { } remove { } }
        public void SetCharacter(CharacterView character, CharacterView contrastCharacter, WorldTime atTime) { }
        public void Set(EntityView entity, CharacterView contrastCharacter, WorldTime atTime) { }
        public void ConfigureRibbon(params CharacterRibbonSection[] sections) { }
        public float GetIndexOfTopRow() { return 0; }
        public void ScrollToRow(float index) { }

        /// <summary>Builds every cell through the UIManager, as a host list does.</summary>
        public void ReloadData()
        {
            // Every item from 0 to NumItems - 1 is built once, each on a fresh widget.
            for (int i = 0; i < List.NumItems; i++)
            {
                // The sub-controller registered for the cell type is cast to
                // IListItemSubController, which is what Initialize and Update are called on.
                var cell = (IListItemSubController)UIManager.GetSubController(List.GetCellType(i), new TestWidget(UIManager));
                cell.Initialize(List.CellSize);
                cell.Update(List, i);
            }
        }
    }
}
