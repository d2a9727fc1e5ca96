/*
 * Drives the game engine from a line-based console: Main reads commands from standard input, Run
 * dispatches each one to an engine call, and the results are printed. Calls that hand control to
 * the simulation go through Resume, which clears the Prompted event, starts the call and blocks
 * until a handler subscribed in Attach calls Prompt, so the loop reads the next command only once
 * the engine is waiting on the host again. Those handlers also store what the engine is asking for
 * (a decision, a star-system request, a buildup, a round, a tactic list, the next combat step) in
 * static fields that later commands read and clear. Entity and Sys turn short text specs into
 * views, and the Print helpers format them. Listings printed with indices are kept so a following
 * command can pick an entry by that index.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Telmetra.StarDynasties.Engine;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Creator;
using Telmetra.StarDynasties.Engine.Creator.Editor;
using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.RevisedTutorial;
using Telmetra.StarDynasties.Engine.Simulation.Appearance;
using Telmetra.StarDynasties.Engine.Simulation.Combat.Buildup;
using Telmetra.StarDynasties.Engine.Simulation.Combat.CombatResolution;
using Telmetra.StarDynasties.Engine.Simulation.Combat.CombatResolution.Round;
using Telmetra.StarDynasties.Engine.Simulation.Core.Components;
using Telmetra.StarDynasties.Engine.Simulation.Military;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.UI;
using Telmetra.StarDynasties.Engine.Utility;
using Telmetra.StarDynasties.Engine.Views;
using Telmetra.StarDynasties.Engine.Views.Views;
using EngineMain = Telmetra.StarDynasties.Engine.Main;

namespace Host
{
    /// <summary>
    /// Does the front end's part: reads one command per line from standard input, calls the engine's
    /// public surface and prints what comes back. "help" lists the commands.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// Null until 'new' or 'load' finishes, and set back to null before either one starts
        /// another game.
        /// </summary>
        static Game Game;
        // Set by every event handler that parks the simulation until the host answers.
        static readonly ManualResetEventSlim Prompted = new ManualResetEventSlim(false);
        /// <summary>
        /// The decision the engine last asked for; 'choose' clears it before resuming, so the guard
        /// in Run rejects a second answer to the same decision.
        /// </summary>
        static DecisionView Decision;
        /// <summary>
        /// The pending star-system request, stored by its handler and cleared by 'pick' before
        /// resuming.
        /// </summary>
        static PlayerChooseStarSystemRequestEventArgs SystemRequest;
        /// <summary>
        /// Set when a buildup starts and cleared by that buildup's BuildupEnded handler;
        /// PlayerFleet and the buildup commands read it.
        /// </summary>
        static CombatBuildupController Buildup;
        /// <summary>
        /// Set at CombatStarted and cleared when the combat finishes, so afterwards 'predict' falls
        /// back to the buildup fleets or reports that nothing waits.
        /// </summary>
        static Combat Combat;
        /// <summary>
        /// The latest round of the current combat; 'tactic' answers through it.
        /// </summary>
        static CombatRound Round;
        /// <summary>
        /// Non-null only while a tactic choice is pending; 'tactic' nulls it before resuming.
        /// </summary>
        static IList<Tactic> MyTactics;
        /// <summary>
        /// The next combat step the engine is waiting for, run by 'fight'; each combat handler in
        /// Attach replaces it with the step that follows.
        /// </summary>
        static Action Continue;
        /// <summary>
        /// Holds the last 'actions' listing so 'do &lt;n&gt;' picks by the same index; the indices
        /// refer to that listing, not to the current state.
        /// </summary>
        static List<CharacterActionView> Actions = new List<CharacterActionView>();
        /// <summary>
        /// Debug actions, debug data and AI actions follow the same pattern: listed with indices,
        /// then picked by index in a later command.
        /// </summary>
        static List<DebugAction> DebugActions = new List<DebugAction>();
        static List<DebugGetData> DebugDatas = new List<DebugGetData>();
        static List<CharacterView.ActionStub> AIActions = new List<CharacterView.ActionStub>();
        /// <summary>
        /// The creator pack the 'pack' subcommands work on; only 'pack new' and 'pack load' set it.
        /// </summary>
        static ICreatorPack Pack;

        /// <summary>
        /// Registers ConsoleSteam with the engine, routes fatal errors and log messages to the
        /// console, then runs the read loop until end of input or 'quit', and stops the game and
        /// the engine on the way out.
        /// </summary>
        static void Main()
        {
            // The engine reads config/, Core/, Mods/ and tmp/ relative to the working directory.
            Directory.SetCurrentDirectory(AppContext.BaseDirectory);
            // The Steam implementation is handed over before any command can start the engine.
            EngineMain.SetRef(new ConsoleSteam());
            Error.FatalError += (s, e) => Console.WriteLine("[fatal] " + e.Message);
            Error.ExternalLogMessage += (s, e) => Console.WriteLine("[log] " + e.Message);
            Console.WriteLine("Host ready, engine " + EngineMain.Version + ". Type 'help'.");
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                // Splitting on spaces with empty entries removed tolerates extra spaces between
                // words; no single argument can contain a space, which is why 'name=' takes
                // underscores.
                var args = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
                // Blank lines and lines starting with '#' are skipped without echo, so command
                // scripts can carry their own comments.
                if (args.Length == 0 || args[0].StartsWith("#")) continue;
                // Echoing each command keeps a piped transcript readable next to the engine's
                // output.
                Console.WriteLine("> " + line.Trim());
                if (args[0] == "quit") break;
                // Any exception from a command, such as a bad index or an unparsable number, is
                // reported and the loop goes on; GetBaseException names the innermost cause, and
                // setting HOST_TRACE also prints the full exception.
                try { Run(args); }
                catch (Exception e)
                {
                    var inner = e.GetBaseException();
                    Console.WriteLine("[error] " + inner.GetType().Name + ": " + inner.Message);
                    if (Environment.GetEnvironmentVariable("HOST_TRACE") != null) Console.WriteLine(e);
                }
            }
            // The game is stopped before the engine, the same order the 'stop' command uses.
            if (Game != null) Game.Stop();
            EngineMain.Stop();
        }

        /// <summary>
        /// Called from engine event handlers: prints the question, then releases whichever Resume
        /// is waiting.
        /// </summary>
        static void Prompt(string text)
        {
            Console.WriteLine(text);
            Prompted.Set();
        }

        /// <summary>Hands control to the simulation and waits until it asks the host something again.</summary>
        static void Resume(Action action, int seconds = 600)
        {
            // The reset must come before the action runs: a handler that prompts during the action
            // would otherwise have its signal cleared, and Resume would sit out the whole timeout.
            Prompted.Reset();
            action();
            // Queued debug and AI actions that are no longer valid are dropped without an answer.
            if (!Prompted.Wait(TimeSpan.FromSeconds(seconds)))
                Console.WriteLine("(no prompt from the engine within " + seconds + " s)");
        }

        /// <summary>
        /// Shorthand for the tag-stripping text conversion used throughout the output.
        /// </summary>
        static string S(object text) { return ConsoleControl.Plain(text); }
        /// <summary>
        /// Reads argument i as an int, or def when the line has too few arguments; a non-number
        /// throws a FormatException, which Main reports. For "do 3", N(a, 1) is 3; for "do", it is
        /// 0.
        /// </summary>
        static int N(string[] a, int i, int def = 0) { return a.Length > i ? int.Parse(a[i]) : def; }
        /// <summary>
        /// Rejoins the arguments from index i on with single spaces, so "modname 2 My Mod" gives
        /// "My Mod" for i = 2.
        /// </summary>
        static string Rest(string[] a, int i) { return string.Join(" ", a.Skip(i)); }
        /// <summary>
        /// Picks the side whose leader is the player character; whenever the attacker's leader is
        /// not the player the defending fleet is returned, and Buildup must be set.
        /// </summary>
        static FleetView PlayerFleet() { return Buildup.AttackingFleetView.Leader.IsPlayerCharacter ? Buildup.AttackingFleetView : Buildup.DefendingFleetView; }

        /// <summary>
        /// Refuses commands whose pending engine request is missing, then dispatches on the first
        /// word; any argument index read below throws when absent, and Main turns that into an
        /// error line.
        /// </summary>
        static void Run(string[] a)
        {
            // Read once per command; null when no game exists.
            var gv = Game == null ? null : Game.GalaxyView;
            // A buildup move given while the engine asks none would not be answered.
            if (new[] { "join", "joininfo", "merccost", "mercs", "retreat", "launch" }.Contains(a[0]) && (Buildup == null || !Buildup.IsWaitingForPlayerAction)) { Console.WriteLine("No buildup move waits"); return; }
            // Decision and star-system commands need the request that Attach's handlers stored;
            // without one there is nothing to answer.
            if (new[] { "choices", "choose", "decisionai" }.Contains(a[0]) && Decision == null) { Console.WriteLine("No decision waits"); return; }
            if (new[] { "candidates", "pick" }.Contains(a[0]) && SystemRequest == null) { Console.WriteLine("No star-system request waits"); return; }
            if (new[] { "me", "fleets", "text" }.Contains(a[0]) && Game == null) { Console.WriteLine("No game is loaded; 'new' or 'load' first"); return; }
            switch (a[0])
            {
                case "help": Console.WriteLine(Help); break;
                // 1. engine, version, settings
                case "start": EngineMain.Start(); Console.WriteLine("Main.IsActive = " + EngineMain.IsActive); break;
                case "stop": if (Game != null) Game.Stop(); EngineMain.Stop(); Console.WriteLine("Main.IsActive = " + EngineMain.IsActive); break;
                case "version": Console.WriteLine("Main.Version " + EngineMain.Version + ", Game.Version " + Game.Version); break;
                // Reads one engine setting by key; a missing key argument throws.
                case "param": Console.WriteLine(a[1] + " = " + Parameters.GetString(a[1])); break;
                // 2. new game
                case "traits":
                    // The indices printed here are the ones 'new trait=i,j' expects.
                    for (int i = 0; i < GameConfig.StartingTraitList.Count; i++)
                    {
                        var t = GameConfig.StartingTraitList[i];
                        Console.WriteLine(i + ": " + t.Name + " - " + S(t.Title) + " (score " + t.Score + (t.IsInMandatoryGroup ? ", mandatory group" : "") + ")");
                    }
                    break;
                case "new": NewGame(a); break;
                // 3. the player's turn
                case "play": Resume(() => Game.Start()); break;
                // Without an entity argument the engine is asked for actions with a null target;
                // the listing is kept in Actions for 'do'.
                case "actions":
                    Actions = gv.GetActions(a.Length > 1 ? Entity(a[1]) : null).ToList();
                    for (int i = 0; i < Actions.Count; i++)
                        Console.WriteLine(i + ": " + S(Actions[i].Title) + " [" + S(Actions[i].Cost) + "]" + (Actions[i].IsValid ? "" : " INVALID: " + S(Actions[i].Tooltip)) + (Actions[i].CanPayCost ? "" : " (cannot pay)"));
                    break;
                case "do":
                    // ElementAtOrDefault gives null for an index past the list, which is reported
                    // instead of thrown.
                    var action = Actions.ElementAtOrDefault(N(a, 1));
                    if (action == null) { Console.WriteLine("No action " + a[1] + "; 'actions' lists them"); break; }
                    // The engine runs a queued action that is valid whether or not it can be paid for; the tooltip gives its answer to both.
                    if (!action.IsValid || !action.CanPayCost) { Console.WriteLine("Not valid: " + S(action.Tooltip)); break; }
                    // A queued player action gets a 60-second wait; a handler such as
                    // PlayerActionCompleted prompts when it has run.
                    Resume(() => Game.SetNextPlayerAction(action), 60);
                    break;
                // Ending the turn or handing it to the AI lets the simulation run until some
                // handler asks the host again, up to the default 600 seconds.
                case "end": Resume(() => Game.EndPlayerTurn()); break;
                case "ai": Resume(() => Game.PlayPlayerTurnUsingAI()); break;
                // 4. updates, decisions, star-system requests
                case "ok": Resume(() => Game.CurrentUpdateOrDecisionSeen()); break;
                case "choices": PrintChoices(); break;
                case "choose":
                    // The choice is taken from the engine's own list by index; an index past the
                    // end throws from ElementAt before anything is cleared.
                    var choice = Decision.GetChoices().ElementAt(N(a, 1));
                    Decision.SetChoice(choice);
                    // Decision is cleared before resuming, because a new decision handler may set
                    // it again while the simulation runs; clearing after Resume would erase that
                    // new decision.
                    Decision = null;
                    Resume(() => Game.CurrentUpdateOrDecisionSeen());
                    break;
                // The AI tree depth defaults to 2 levels below the root.
                case "decisionai": PrintNode(Decision.GetDecisionAI(), 0, N(a, 1, 2)); break;
                case "candidates":
                    foreach (var s in SystemRequest.CandidateList)
                        Console.WriteLine(s.ID + ": " + s.GetName() + (SystemRequest.IsValid(s) ? "" : " (not valid)"));
                    break;
                case "pick":
                    // "none" answers with null, meaning no system, which the prompt offers only
                    // when CanCancel; an ID not among the candidates makes First throw.
                    var picked = a[1] == "none" ? null : SystemRequest.CandidateList.First(s => s.ID == int.Parse(a[1]));
                    // Cleared before resuming for the same reason as Decision: the next request
                    // can arrive during Resume.
                    SystemRequest = null;
                    Resume(() => Game.SetPlayerStarSystemChoice(picked));
                    break;
                // 5. turn summary; the update history is the History sub-panel ("history")
                case "summary":
                    foreach (var u in Game.GetTurnSummary().ToList())
                        Console.WriteLine("- " + S(u.Title) + ": " + S(u.Summary));
                    break;
                // 6. story mode
                case "story": Game.SwitchToStoryMode(); Console.WriteLine("IsInStoryMode = " + Game.IsInStoryMode); break;
                case "strategy": Game.SwitchToStrategyMode(); Console.WriteLine("IsInStoryMode = " + Game.IsInStoryMode); break;
                case "storyturn":
                    // Outside story mode the engine ignores the call and asks nothing.
                    if (!Game.IsInStoryMode) { Console.WriteLine("Not in story mode; 'story' first"); break; }
                    Resume(() => Game.StartStoryModeTurn());
                    break;
                // 7. combat
                case "fight":
                    // Continue is taken and cleared before it runs, because the step's own
                    // handlers set the following step during Resume; clearing afterwards would
                    // erase it.
                    var next = Continue;
                    Continue = null;
                    if (next == null) Console.WriteLine("No combat step waits");
                    else Resume(next);
                    break;
                case "joininfo":
                    var mine = PlayerFleet();
                    // With no system argument, lists every relevant home system and whether it
                    // already takes part or could join.
                    if (a.Length == 1)
                    {
                        // The home-system collection is disposed by the using block once the loop
                        // ends.
                        using (var homes = mine.GetAllRelevantHomeSystems())
                            foreach (var s in homes)
                                Console.WriteLine(s.ID + ": " + s.GetName() + (mine.IsParticipant(s) ? " (participant)" : mine.IsPossibleMember(s) ? " (can join)" : ""));
                        break;
                    }
                    // Both text buffers are disposed at the end of the block; text collects the
                    // message and tip the tooltip part.
                    using (var text = LazyText.Get())
                    using (var tip = LazyText.Get())
                    {
                        // For a system that cannot join now, IsPossibleEventualMember is called
                        // for the explanation it writes into text; its return value is not used.
                        if (!mine.IsPossibleMember(Sys(a[1]))) { mine.IsPossibleEventualMember(Sys(a[1]), text); Console.WriteLine("Cannot join now. " + S(text)); break; }
                        Buildup.GetJoinText(Sys(a[1]), text, tip);
                        // With attacker surprise, a discovery prediction follows in the same text
                        // after a " / " separator, and its tooltip goes into tip.
                        if (Buildup.HasAttackerSurprise) Buildup.GetDiscoveryPrediction(Sys(a[1]), text.Append(" / "), tip);
                        Console.WriteLine(S(text) + " (" + S(tip) + ")");
                    }
                    break;
                case "join":
                    // The engine throws at a system that cannot join now; 'joininfo' answers it.
                    if (!PlayerFleet().IsPossibleMember(Sys(a[1]))) goto case "joininfo";
                    // The engine throws at a call or an ask it cannot charge; joining with the player's own house is free.
                    if (!Buildup.PlayerCanRequest && Sys(a[1]).RulingHouse != gv.PlayerHouse) { Console.WriteLine("Cannot pay for the request, AP left " + gv.PlayerCharacter.ActionPoints); break; }
                    // Reached only after both checks above pass; Sys looks the system up again on
                    // each use.
                    Resume(() => Buildup.JoinRequest(Sys(a[1])));
                    break;
                // Shows the cost of hiring n units as summarised for the player; with no number it
                // asks for 0 units.
                case "merccost": Console.WriteLine(S(Buildup.GetMercCost(N(a, 1)).GetSummary(gv.PlayerCharacter))); break;
                case "mercs":
                    // The engine throws at a hire of 0 or less units.
                    if (N(a, 1) < 1) { Console.WriteLine("Cannot hire less than 1 unit"); break; }
                    var mercCost = Buildup.GetMercCost(N(a, 1));
                    // The affordability check uses the same count N(a, 1) that HireMercs receives.
                    if (!mercCost.CanPay(gv.PlayerCharacter)) { Console.WriteLine("Cannot pay " + S(mercCost.GetSummary(gv.PlayerCharacter))); break; }
                    Resume(() => Buildup.HireMercs(N(a, 1)));
                    break;
                // Retreating or launching ends the player's buildup move; the simulation then runs
                // until the next prompt.
                case "retreat": Resume(() => Buildup.Retreat()); break;
                case "launch": Resume(() => Buildup.FinishBuildup()); break;
                case "tactic":
                    // The engine hands out the tactic lists only until one is chosen.
                    if (MyTactics == null) { Console.WriteLine("No tactic is asked for"); break; }
                    // An index outside the list throws before MyTactics is cleared, so the choice
                    // can be retried.
                    var tactic = MyTactics[N(a, 1)];
                    // Cleared before resuming so that a tactic request raised during the next
                    // round is not wiped out.
                    MyTactics = null;
                    Resume(() => Round.SelectPlayerTactic(tactic));
                    break;
                case "predict":
                    // During combat the live combat fleets are compared; otherwise the buildup's
                    // fleets.
                    if (Combat == null && Buildup == null) Console.WriteLine("No buildup or combat waits");
                    else if (Combat != null) PrintPrediction(Combat.AttackerFleet, Combat.DefenderFleet);
                    else PrintPrediction(Buildup.AttackingFleetView, Buildup.DefendingFleetView);
                    break;
                // 8. views and map modes
                case "galaxy":
                    Console.WriteLine("Turn " + gv.Turn + ", " + gv.DateTime + ", " + gv.StarSystems.Count() + " systems, " + gv.Factions.Count() + " factions, victory at " + GalaxyView.VictoryTarget + " systems");
                    Console.WriteLine("Player: " + gv.PlayerCharacter.GetName() + " of " + gv.PlayerHouse.GetName() + ", " + gv.PlayerFaction.GetName() + ", home " + gv.PlayerHomeSystem.GetName());
                    break;
                case "me": PrintCharacter(gv.PlayerCharacter); break;
                case "chars":
                    // The index printed is what 'char:<n>' resolves in Entity, so it holds only
                    // while the set of visible characters stays the same.
                    var chars = gv.VisibleCharacters.ToList();
                    for (int i = 0; i < chars.Count; i++)
                        Console.WriteLine(i + ": " + chars[i].GetName() + ", " + chars[i].Role + ", " + chars[i].House.GetName());
                    break;
                case "char": PrintCharacter((CharacterView)Entity("char:" + a[1])); break;
                // Without an id, Entity returns the player's house.
                case "house": PrintHouse((HouseView)Entity("house" + (a.Length > 1 ? ":" + a[1] : ""))); break;
                case "systems":
                    foreach (var s in gv.StarSystems)
                        Console.WriteLine(s.ID + ": " + s.GetName() + " (" + s.X + "," + s.Y + ") " + (s.Faction == null ? "" : s.Faction.GetName()));
                    break;
                case "system": PrintSystem(Sys(a[1])); break;
                case "factions":
                    // The faction collection is disposed once listed.
                    using (var factions = gv.GetVisibleFactions())
                        foreach (var f in factions)
                            Console.WriteLine(f.ID + ": " + f.GetName() + ", " + f.Systems.Count() + " systems, leader " + (f.CurrentLeader == null ? "-" : f.CurrentLeader.GetName()));
                    break;
                case "faction": PrintFaction((FactionView)Entity("faction" + (a.Length > 1 ? ":" + a[1] : ""))); break;
                case "league":
                    // 'league:<n>' is a position among distinct leagues, not an ID; without one
                    // the player's league is used, which may be null.
                    var league = (LeagueView)Entity("league" + (a.Length > 1 ? ":" + a[1] : ""));
                    if (league == null) { Console.WriteLine("No league"); break; }
                    Console.WriteLine(league.Name + ": master " + league.MasterFaction.GetName() + ", " + league.NumSystems + " systems, archon " + (league.CurrentArchon == null ? "-" : league.CurrentArchon.GetName()));
                    break;
                case "secrets":
                    foreach (var s in gv.KnownSecrets)
                        Console.WriteLine("- " + S(s.Summary) + " (" + S(s.ChanceText) + ")");
                    break;
                case "relations":
                    // Defaults to the player character when no index is given.
                    var who = a.Length > 1 ? (CharacterView)Entity("char:" + a[1]) : gv.PlayerCharacter;
                    foreach (var r in who.Relationships)
                        Console.WriteLine("- " + r.TargetCharacter.GetName() + ": approval " + r.Approval + ", contact " + r.ContactLevel + (r.AreKinRelated ? ", " + r.KinshipVerbalised : ""));
                    break;
                case "wars":
                    // Visits each unordered pair once, since j starts after i: with factions A, B
                    // and C it checks A-B, A-C and B-C, calling AtWarWith only in that direction.
                    var all = gv.Factions.ToList();
                    for (int i = 0; i < all.Count; i++)
                        for (int j = i + 1; j < all.Count; j++)
                            if (all[i].AtWarWith(all[j]))
                                Console.WriteLine(all[i].GetName() + " at war with " + all[j].GetName());
                    break;
                case "fleets":
                    foreach (var h in gv.PlayerFaction.RulingHouses)
                        Console.WriteLine(h.GetName() + ": strength " + h.MilitaryStrength + " of " + h.MaxMilitaryStrength + ", +" + h.MilitaryIncreaseNextTick + " next turn");
                    // Fleet lines appear only while a buildup is active.
                    if (Buildup != null) { PrintFleet("attacker", Buildup.AttackingFleetView); PrintFleet("defender", Buildup.DefendingFleetView); }
                    break;
                case "stats":
                    // The name must match a ProgressStatType member; Enum.Parse throws otherwise.
                    var type = (ProgressStatType)Enum.Parse(typeof(ProgressStatType), a[1]);
                    using (var stats = gv.GetStats(type))
                        Console.WriteLine(type + ": " + string.Join(", ", stats));
                    break;
                case "suggestions":
                    foreach (var s in gv.Suggestions)
                        Console.WriteLine("- " + (s.Icon == null ? "" : s.Icon.Text) + " " + string.Join(", ", s.SuggestedInfos.Select(i => i.EntityView == null ? "" : i.EntityView.GetName())));
                    break;
                case "mapmodes":
                    // The indices printed here are what 'map <n>' takes.
                    var modes = Game.MapModes.ToList();
                    for (int i = 0; i < modes.Count; i++)
                        Console.WriteLine(i + ": " + (modes[i].Icon == null ? "" : modes[i].Icon.Text));
                    break;
                case "map":
                    var mode = Game.MapModes.ElementAt(N(a, 1));
                    foreach (var s in gv.StarSystems)
                    {
                        RGBColor color, contrast;
                        // Both colours come back through out parameters; null is passed for the
                        // last argument, as it is to GetText below.
                        mode.GetColors(s, out color, out contrast, null);
                        Console.WriteLine(s.ID + " " + s.GetName() + ": " + color + " / " + contrast + " " + S(mode.GetText(s, null)));
                    }
                    break;
                // 9. entity sub-panels
                case "panels":
                    // Only factories valid for the entity are listed, in the UIManager's order;
                    // 'panel' filters the same way, so the indices line up.
                    var focus = Entity(a[1]);
                    var factories = Game.UIManager.OrderedSubPanelFactoryList.Where(f => f.IsValid(focus)).ToList();
                    for (int i = 0; i < factories.Count; i++)
                        Console.WriteLine(i + ": " + factories[i].ButtonName + " (" + factories[i].PanelType.Name + ")");
                    break;
                case "panel":
                case "history":
                    var entity = Entity(a[1]);
                    var valid = Game.UIManager.OrderedSubPanelFactoryList.Where(f => f.IsValid(entity));
                    // 'history' takes the first valid factory whose panel type name contains
                    // "History"; 'panel' takes the n-th valid one.
                    var factory = a[0] == "history" ? valid.First(f => f.PanelType.Name.Contains("History")) : valid.ElementAt(N(a, 2));
                    // The root console panel is 316 by 316 at depth 0; the factory builds its
                    // sub-panel into it, then Initialize sizes it and Update fills it from the
                    // entity, which prints the whole tree.
                    var sub = factory.Create(new ConsolePanel(0, new UIRect(0, 0, 316, 316), Game.UIManager));
                    sub.Initialize(new UISize(316, 316));
                    sub.Update(entity);
                    break;
                // 10. save and load
                case "save":
                    // CanSave is read before saving; only when it was true is the file's size read
                    // and printed.
                    var canSave = Game.CanSave();
                    Game.Save(a[1]);
                    Console.WriteLine(canSave ? "Saved " + a[1] + " (" + new FileInfo(a[1]).Length + " bytes)" : "Not saved: CanSave() is false");
                    break;
                case "header":
                    // Reads only the save's summary without loading the game; null means none was
                    // found in the file.
                    var summary = GameLoader.GetSaveSummary(a[1]);
                    if (summary == null) Console.WriteLine("No save summary in " + a[1]);
                    else Console.WriteLine(summary.CharacterName + " of " + summary.FactionName + ", capital " + summary.CapitalSystemName + ", " + summary.WorldTime + ", saved " + summary.SaveTime + ", version " + summary.Version + (summary.IsStoryMode ? ", story mode" : ""));
                    break;
                case "load": LoadGame(a[1]); break;
                // 11. mods and creator packs
                case "mods":
                    Console.WriteLine("Core: " + ModLibrary.GetMod("Core").Name + " at " + ModLibrary.GetMod("Core").Path);
                    using (var mods = ModLibrary.GetMods())
                        foreach (var m in mods)
                            Console.WriteLine(m.StagingID + ": " + m.Name + (m.IsValid ? "" : " (invalid)") + (m.IsMatchingVersion ? "" : " (other version " + m.SavedOnGameVersion + ")") + " at " + m.Path);
                    break;
                // Nothing reloads now; the library reloads on its next read.
                case "modreload": ModLibrary.ReloadLibraryLazy(); Console.WriteLine("Mod library will reload on next read"); break;
                case "modname":
                    var mod = ModLibrary.GetMod(a[1]);
                    if (mod == null) { Console.WriteLine("No mod " + a[1]); break; }
                    // The new name is the rest of the line, so unlike other arguments it may
                    // contain spaces.
                    mod.SetName(Rest(a, 2));
                    Console.WriteLine("Renamed to " + mod.Name);
                    break;
                case "modsetup":
                    // Builds a setup from the given mod IDs in order, then reports the names it
                    // kept, its validity and whether it uses more than Core.
                    var setup = new ModSetup();
                    foreach (var id in a.Skip(1))
                    {
                        if (ModLibrary.GetMod(id) == null) Console.WriteLine("No mod " + id + ": ModSetup.Add leaves it out");
                        setup.Add(ModLibrary.GetMod(id));
                    }
                    var names = new List<string>();
                    setup.AppendModNames(names);
                    Console.WriteLine("ModSetup: " + string.Join(", ", names) + "; IsValid " + setup.IsValid + ", IsUsingMoreThanCore " + setup.IsUsingMoreThanCore);
                    break;
                case "pack": RunPack(a); break;
                // 12. text
                case "text":
                    // Game.GetText needs a value; a key without one is parsed through AppendText.
                    if (a.Length == 2) { var keyText = LazyText.Get(); Game.AppendText(a[1], new Dictionary<string, object>(), keyText); Console.WriteLine(S(keyText)); break; }
                    // Up to two arguments follow the key; ElementAtOrDefault passes null for any
                    // that are missing.
                    Console.WriteLine(S(Game.GetText(a[1], a.ElementAtOrDefault(2), a.ElementAtOrDefault(3))));
                    break;
                case "textfiles":
                    int filtered;
                    // Gathers the Core mod's texts under config/; filtered counts the texts left
                    // out of the result.
                    var pairs = TextFileHelper.GetText("Core", "config/", out filtered);
                    Console.WriteLine(pairs.Count + " texts, " + filtered + " filtered");
                    break;
                case "wordcount": TextFileHelper.GenerateWordCountReport("Core", "config/"); Console.WriteLine("Wrote wordcount.txt"); break;
                case "similar": TextFileHelper.GenerateCloseMatchesReport("Core"); Console.WriteLine("Wrote similarkeys.txt"); break;
                // 13. debug and AI
                case "debugmode": Game.Debug.IsDebugMode = a[1] == "on"; Console.WriteLine("IsDebugMode = " + Game.Debug.IsDebugMode); break;
                case "debug":
                    // Without an entity, debug actions come from the galaxy view.
                    DebugActions = (a.Length > 1 ? Entity(a[1]) : gv).GetDebugActions().ToList();
                    for (int i = 0; i < DebugActions.Count; i++)
                        Console.WriteLine(i + ": " + DebugActions[i].Name);
                    break;
                // The wait is capped at 10 seconds; DebugEventTriggered prompts when the action is
                // done.
                case "debugdo": var debugAction = DebugActions[N(a, 1)]; Resume(() => Game.Debug.Do(debugAction), 10); break;
                case "debugdata":
                    // Debug data getters are listed the same way and read later by index with
                    // 'debugget'.
                    DebugDatas = (a.Length > 1 ? Entity(a[1]) : gv).GetDebugGetDatas().ToList();
                    for (int i = 0; i < DebugDatas.Count; i++)
                        Console.WriteLine(i + ": " + DebugDatas[i].Name);
                    break;
                case "debugget": Console.WriteLine(S(DebugDatas[N(a, 1)].GetData())); break;
                case "aiactions":
                    // Cleared first, because AppendAllPossibleActions adds to the list rather than
                    // replacing it.
                    AIActions.Clear();
                    ((CharacterView)Entity("char:" + a[1])).AppendAllPossibleActions(AIActions);
                    for (int i = 0; i < AIActions.Count; i++)
                        Console.WriteLine(i + ": " + AIActions[i].Name);
                    break;
                // The AI action gets the same 10-second cap as debug actions.
                case "aiforce": var stub = AIActions[N(a, 1)]; Resume(() => Game.AI.ExecuteIfAction(stub), 10); break;
                case "ailogging": Game.AI.IsLogging = a[1] == "on"; Console.WriteLine("AI.IsLogging = " + Game.AI.IsLogging); break;
                case "ailog":
                    foreach (var l in ((CharacterView)Entity("char:" + a[1])).AILogs)
                        PrintLog(l, 0);
                    break;
                // The depth defaults to 2, as for 'decisionai'.
                case "ainode": PrintNode(((CharacterView)Entity("char:" + a[1])).CurrentAI, 0, N(a, 2, 2)); break;
                case "aiperf": Console.WriteLine(((CharacterView)Entity("char:" + a[1])).GetAIPerformanceReport()); break;
                // 14. tutorials
                case "tut": RunTutorial(a); break;
                case "advisor": Game.IsShowingTutorial = a[1] == "on"; Console.WriteLine("IsShowingTutorial = " + Game.IsShowingTutorial); break;
                // 15. integrity, telemetry, profiling
                case "integrity": Game.IsIntegrityChecking = a[1] == "on"; Console.WriteLine("IsIntegrityChecking = " + Game.IsIntegrityChecking); break;
                case "telemetry": Console.WriteLine(Game.Telemetry.GetPerformanceTelemetry()); break;
                case "profile":
                    // A separate profiling game is built and ticked n times, once by default; its
                    // telemetry is printed, not the loaded game's.
                    var profiling = new ProfilingGame();
                    for (int i = 0; i < N(a, 1, 1); i++)
                        profiling.Tick();
                    Console.WriteLine(profiling.Telemetry.GetPerformanceTelemetry());
                    break;
                // 16. the end is announced by GameEnding (see Attach)
                default: Console.WriteLine("Unknown command '" + a[0] + "'. Type 'help'."); break;
            }
        }

        /// <summary>
        /// Builds a GameConfig from key=value options, applied in order; an unknown option prints a
        /// message and abandons the command before any game is touched. Otherwise the current game
        /// is stopped and cleared, a loader creates the new one, and the command blocks until
        /// GameCreated has attached it.
        /// </summary>
        static void NewGame(string[] a)
        {
            // A default character name is set first; 'name=' replaces it.
            var config = new GameConfig { CharacterName = "Ada Vance" };
            var portrait = new DynamicPortrait();
            int emblem = 0;
            foreach (var arg in a.Skip(1))
            {
                var kv = arg.Split('=');
                switch (kv[0])
                {
                    case "seed": config.Seed = int.Parse(kv[1]); break;
                    case "age": config.AgeOfGalaxyInYears = int.Parse(kv[1]); break;
                    case "difficulty": config.Difficulty = (Difficulty)Enum.Parse(typeof(Difficulty), kv[1]); break;
                    case "name": config.CharacterName = kv[1].Replace('_', ' '); break;
                    // The parsed sex goes both on the portrait and on the config's leader sex.
                    case "sex": portrait.Sex = (BiologicalSex)Enum.Parse(typeof(BiologicalSex), kv[1]); config.LeaderSex = portrait.Sex; break;
                    case "emblem": emblem = int.Parse(kv[1]); break;
                    case "trait":
                        // Trait indices come from the 'traits' listing; each is appended, so a
                        // second trait= option adds more rather than replacing.
                        foreach (var i in kv[1].Split(','))
                            config.ChosenStartingTraitList.Add(GameConfig.StartingTraitList[int.Parse(i)]);
                        break;
                    case "tutorial": config.ShowTutorial = true; break;
                    case "story": config.StartInStoryMode = true; break;
                    case "debug": config.StartInDebugMode = true; break;
                    // return rather than break drops the whole command, leaving the current game
                    // running.
                    default: Console.WriteLine("Unknown option " + kv[0]); return;
                }
            }
            config.PlayerPortrait = portrait;
            // The flag colour is always red; only the emblem number varies.
            config.Flag = new HouseFlag(RGBColors.Red, emblem);
            if (Game != null) Game.Stop();
            Game = null;
            var created = new ManualResetEventSlim(false);
            var loader = new GameLoader();
            // Starts at -10 so the first progress event, at 0%, prints; after that a line appears
            // only when progress has gained 10 points over the last shown value, e.g. 0, then 12.5
            // shown as 12, then nothing until 22 or more.
            int shown = -10;
            loader.GameCreationProgressed += (s, e) => { if (e.PercentComplete >= shown + 10) { shown = (int)e.PercentComplete; Console.WriteLine("Creating game: " + shown + "%"); } };
            loader.GameCreated += (s, e) => { Attach(e.Game); created.Set(); };
            loader.CreateGame(config);
            // Blocks the command loop with no timeout; GameCreated is the only event here that
            // releases it.
            created.Wait();
            Console.WriteLine("Game " + Game.ID + " created, seed " + Game.Seed + ", " + Game.Difficulty + ". Type 'play' to start.");
        }

        /// <summary>
        /// Same shape as NewGame, except that GameLoaded or GameLoadFailed releases the wait, and
        /// Game stays null after a failed load.
        /// </summary>
        static void LoadGame(string file)
        {
            if (Game != null) Game.Stop();
            Game = null;
            var done = new ManualResetEventSlim(false);
            var loader = new GameLoader();
            loader.GameLoadingProgressed += (s, e) => Console.WriteLine("Loading " + e.Filename + ": " + e.PercentComplete + "%");
            loader.GameLoaded += (s, e) => { Attach(e.Game); done.Set(); };
            loader.GameLoadFailed += (s, e) => { Console.WriteLine("Load failed: " + e.Message + " (" + e.Exception.Message + ")"); done.Set(); };
            loader.LoadGame(file);
            done.Wait();
            // Game is null here only when the load failed.
            if (Game != null) Console.WriteLine("Game " + Game.ID + " loaded. Type 'play' to continue.");
        }

        /// <summary>Subscribes the handlers a front end gives a new or loaded game.</summary>
        static void Attach(Game game)
        {
            // Stored first so the handlers and later commands see the new game.
            Game = game;
            // Handlers that need an answer end with Prompt, which wakes the Resume in progress;
            // the turn prompt names the commands valid for the current mode.
            game.PlayerTurnStarted += (s, e) =>
                Prompt("Turn " + game.GalaxyView.Turn + " of " + game.GalaxyView.PlayerCharacter.GetName() + (game.IsInStoryMode ? ": story mode, 'storyturn' to begin" : ": 'actions', 'do <n>', 'end' or 'ai'"));
            game.PlayerUpdateSet += (s, e) =>
                Prompt("Update: " + S(e.PlayerUpdate.Title) + "\n  " + S(e.PlayerUpdate.Description) + "\n  'ok' to go on");
            game.PlayerDecisionSet += (s, e) =>
            {
                // Stored before Prompt releases the command loop, so 'choose', 'choices' and
                // 'decisionai' see it at once.
                Decision = e.Decision;
                Console.WriteLine("Decision for " + e.Decision.Actor.GetName() + ": " + S(e.DecisionUpdate.Title) + "\n  " + S(e.DecisionUpdate.Description));
                PrintChoices();
                Prompt("  'choose <n>'");
            };
            game.PlayerChooseStarSystemRequested += (s, e) =>
            {
                // Stored before Prompt, like Decision, so 'candidates' and 'pick' can use it.
                SystemRequest = e;
                Prompt("Choose a star system: " + S(e.Text) + " (" + e.CandidateList.Count + " candidates; 'candidates', 'pick <id>'" + (e.CanCancel ? " or 'pick none'" : "") + ")");
            };
            game.PlayerActionCompleted += (s, e) => Prompt("Action completed, AP left " + game.GalaxyView.PlayerCharacter.ActionPoints);
            // Views are locked while the simulation runs this handler. As a front end leaves an
            // ended game, the host stops it.
            game.GameEnding += (s, e) => { game.Stop(); Prompt("The game is ending"); };
            // Integrity failures, tutorial events and UI notices only print; they do not Prompt,
            // so they never end a Resume wait.
            game.IntegrityCheckFailed += (g, r) => Console.WriteLine("[integrity] " + r.IntegrityLevel + " check failed: " + string.Join("; ", r.Failures));
            game.TutorialStateManager.LockUnlocked += l => Console.WriteLine("[tutorial] unlocked " + l);
            game.TutorialStateManager.LockLocked += l => Console.WriteLine("[tutorial] locked " + l);
            game.TutorialStateManager.EventTriggered += t => Console.WriteLine("[tutorial] event " + t);
            // Debug actions end with this event, which is what releases 'debugdo'.
            game.Debug.DebugEventTriggered += () => Prompt("Debug action done");
            game.UIManager.ShowUpdateRequested += u => Console.WriteLine("[ui] show update " + S(u.Title));
            // Each buildup gets its own handlers; the buildup is stored, and Continue is set to
            // StartBuildup so the first 'fight' begins it.
            game.GalaxyView.CombatBuildup.CombatBuildupStarted += c =>
            {
                Buildup = c;
                c.PlayerActionRequested += () => Prompt("Buildup move: 'join <system>', 'joininfo [system]', 'merccost <n>', 'mercs <n>', " + (c.PlayerCanRetreat ? "'retreat', " : "") + "'launch', 'predict', 'fleets'");
                // Each logged event is marked consumed right after it prints.
                c.BuildupEventLogged += e => { Console.WriteLine("[buildup] " + S(e.LogText)); c.BuildupEventLogConsumed(); };
                // Clearing Buildup makes the buildup commands refuse from then on.
                c.BuildupEnded += () => { Console.WriteLine("Buildup ended"); Buildup = null; };
                Continue = c.StartBuildup;
                Prompt("Combat buildup at hand (" + c.AttackingFleetView.Leader.GetName() + " attacks " + c.DefendingFleetView.Leader.GetName() + "): 'fight' to begin, 'predict', 'fleets'");
            };
            game.GalaxyView.CombatResolution.CombatStarted += c =>
            {
                Combat = c;
                // Within a combat, Continue moves through StartCombat, StartNextRound when a round
                // is starting, FinishRound once it completes, and FinishCombat at the end; each
                // 'fight' runs the step stored last.
                c.RoundStarting += r =>
                {
                    Round = r;
                    // The player's tactics are kept for 'tactic <n>', while the enemy's possible
                    // tactics are only printed.
                    r.PlayerSelectTacticRequested += (mine, enemy) =>
                    {
                        MyTactics = mine;
                        for (int i = 0; i < mine.Count; i++)
                            Console.WriteLine(i + ": " + S(mine[i].GetTitle()));
                        Prompt("Enemy may use " + string.Join(", ", enemy.Select(t => S(t.GetTitle()))) + ". 'tactic <n>'");
                    };
                    r.RoundCompleted += () => { Continue = r.FinishRound; Prompt("Round " + r.RoundNumber + ": " + S(r.AttackerTactic.GetTitle()) + " against " + S(r.DefenderTactic.GetTitle()) + ", " + r.Result + ". 'fight' to go on"); };
                    Continue = c.StartNextRound;
                    Prompt("Round " + r.RoundNumber + " starts. 'fight', 'predict'");
                };
                // Combat is cleared here while Continue still holds FinishCombat for the last
                // 'fight'.
                c.CombatFinished += attackerWon => { Continue = c.FinishCombat; Combat = null; Prompt("Combat over, the " + (attackerWon ? "attacker" : "defender") + " won. 'fight' to go on"); };
                Continue = c.StartCombat;
                Prompt("Combat at " + c.LocationView.GetName() + ": " + c.AttackingHouseView.GetName() + " (" + c.AttackerStartingFleetStrength + ") against " + c.DefendingHouseView.GetName() + " (" + c.DefenderStartingFleetStrength + "). 'fight', 'predict'");
            };
        }

        /// <summary>me, galaxy, char:&lt;n&gt; (index in 'chars'), house[:id], system:&lt;id&gt;, faction[:id], league[:n]</summary>
        static EntityView Entity(string spec)
        {
            // Splits at ':'; the part after it must be an integer or int.Parse throws, and it is
            // an index for char and league but an ID for house, system and faction.
            var gv = Game.GalaxyView;
            var kv = spec.Split(':');
            var hasID = kv.Length > 1;
            var id = hasID ? int.Parse(kv[1]) : 0;
            switch (kv[0])
            {
                case "me": return gv.PlayerCharacter;
                case "galaxy": return gv;
                // An index into the visible characters in their current order, the same order
                // 'chars' prints.
                case "char": return gv.VisibleCharacters.ElementAt(id);
                case "system": return Sys(kv[1]);
                // A house with an ID is searched among the visible characters' houses, then among
                // the resident houses of every system; the first match wins, and First throws if
                // no house has that ID.
                case "house": return hasID ? gv.VisibleCharacters.Select(c => c.House).Concat(gv.StarSystems.SelectMany(s => s.ResidentHouses)).First(h => h != null && h.ID == id) : gv.PlayerHouse;
                case "faction": return hasID ? gv.Factions.First(f => f.ID == id) : gv.PlayerFaction;
                // Leagues are gathered from the factions, nulls dropped and duplicates removed,
                // then taken by position.
                case "league": return hasID ? gv.Factions.Select(f => f.League).Where(l => l != null).Distinct().ElementAt(id) : gv.PlayerLeague;
            }
            // Reached for any prefix not handled above.
            throw new ArgumentException("Unknown entity " + spec);
        }

        /// <summary>
        /// Looks a system up by ID, not position; First throws when no system has it.
        /// </summary>
        static StarSystemView Sys(string id) { return Game.GalaxyView.StarSystems.First(s => s.ID == int.Parse(id)); }

        static void PrintChoices()
        {
            var choices = Decision.GetChoices().ToList();
            for (int i = 0; i < choices.Count; i++)
                Console.WriteLine("  " + i + ": " + S(choices[i].Title) + (choices[i].IsFree ? "" : " [" + S(choices[i].Cost) + "]") + (choices[i].IsDisabled || !choices[i].CanPayCost ? " (unavailable)" : ""));
        }

        static void PrintCharacter(CharacterView c)
        {
            Console.WriteLine(c.GetName() + ", " + c.AgeInYears + ", " + c.Sex + ", " + c.Role + (c.IsAlive ? "" : " (dead)"));
            Console.WriteLine("  house " + (c.House == null ? "-" : c.House.GetName()) + ", faction " + (c.Faction == null ? "-" : c.Faction.GetName()) + ", at " + (c.Location == null ? "-" : c.Location.GetName()));
            Console.WriteLine("  AP " + c.ActionPoints + ", wealth " + c.Wealth + ", happiness " + c.Happiness + ", importance " + c.Importance + ", rank " + c.SocialRank);
            Console.WriteLine("  skills: " + string.Join(", ", c.VisibleSkills.Select(k => k.Name + " " + k.Level)));
            Console.WriteLine("  states: " + string.Join(", ", c.States.Select(t => t.Text)));
            // Kinship and approval toward the player are shown only for other characters.
            if (!c.IsPlayerCharacter)
                Console.WriteLine("  to you: " + c.VerbalisedKinRelationshipFromPC + ", approval " + c.ApprovalToPC);
        }

        static void PrintHouse(HouseView h)
        {
            Console.WriteLine(h.GetName() + " (" + h.HouseType + "), head " + (h.CurrentHead == null ? "-" : h.CurrentHead.GetName()) + ", home " + (h.HomeSystem == null ? "-" : h.HomeSystem.GetName()) + ", income " + h.FinalIncomeThisTick);
            Console.WriteLine("  members: " + string.Join(", ", h.Members.Select(m => m.GetName())));
            Console.WriteLine("  areas: " + string.Join(", ", h.HouseAreas.Select(x => x.Name + " " + x.Score)));
        }

        static void PrintSystem(StarSystemView s)
        {
            Console.WriteLine(s.ID + ": " + s.GetName() + " (" + s.X + "," + s.Y + "), faction " + (s.Faction == null ? "-" : s.Faction.GetName()) + ", ruler " + (s.CurrentRuler == null ? "-" : s.CurrentRuler.GetName()) + ", tax " + s.EffectiveTaxRate);
            Console.WriteLine("  houses: " + string.Join(", ", s.ResidentHouses.Select(h => h.ID + " " + h.GetName())));
            Console.WriteLine("  linked: " + string.Join(", ", s.LinkedSystems.Select(x => x.ID + " " + x.GetName())));
        }

        static void PrintFaction(FactionView f)
        {
            Console.WriteLine(f.ID + ": " + f.GetName() + ", leader " + (f.CurrentLeader == null ? "-" : f.CurrentLeader.GetName()) + ", capital " + (f.CapitalSystem == null ? "-" : f.CapitalSystem.GetName()) + ", vassals " + f.NumVassals + "/" + f.MaxVassals);
            Console.WriteLine("  systems: " + string.Join(", ", f.Systems.Select(s => s.ID + " " + s.GetName())));
            Console.WriteLine("  ruling houses: " + string.Join(", ", f.RulingHouses.Select(h => h.ID + " " + h.GetName())));
        }

        static void PrintFleet(string side, FleetView fleet)
        {
            Console.WriteLine(side + ": " + fleet.Leader.GetName() + ", commander " + (fleet.Commander == null ? "-" : fleet.Commander.GetName()) + ", strength " + fleet.Strength + ", mercenaries " + fleet.MercenaryStrength);
        }

        static void PrintPrediction(FleetView attacker, FleetView defender)
        {
            // Only the two fleet strengths feed the estimate.
            Console.WriteLine("Attacker " + attacker.Strength + " against defender " + defender.Strength + ": attacker wins with p = " + CombatPrediction.EstimateProbWinCombat(attacker.Strength, defender.Strength));
        }

        /// <summary>
        /// Prints the node, then recurses into NextNodes while depth is below maxDepth: with
        /// maxDepth 2 the root, its children and its grandchildren print, indented two spaces per
        /// level.
        /// </summary>
        static void PrintNode(Telmetra.StarDynasties.Engine.AI.ActionTree.ActionTreeNodeView node, int depth, int maxDepth)
        {
            if (node == null) { Console.WriteLine("(no AI)"); return; }
            Console.WriteLine(new string(' ', 2 * depth) + S(node.Name) + " " + node.Analysis);
            if (depth < maxDepth)
                foreach (var n in node.NextNodes)
                    PrintNode(n, depth + 1, maxDepth);
        }

        /// <summary>
        /// Walks the whole log tree with no depth limit, indenting two spaces per level.
        /// </summary>
        static void PrintLog(Telmetra.StarDynasties.Engine.AI.AILogNodeView node, int depth)
        {
            Console.WriteLine(new string(' ', 2 * depth) + S(node.Text));
            foreach (var n in node.ChildNodes)
                PrintLog(n, depth + 1);
        }

        /// <summary>tut [unlock|lock|trigger|inc|data &lt;name&gt;] [unlockall]</summary>
        static void RunTutorial(string[] a)
        {
            var t = Game.TutorialStateManager;
            // With no subcommand the state is printed; an unrecognised subcommand does nothing.
            switch (a.ElementAtOrDefault(1))
            {
                case null:
                    Console.WriteLine("IsTutorialGame " + t.IsTutorialGame + ", IsShowingTutorial " + Game.IsShowingTutorial + ", shown " + t.CurrentlyShownMessageType);
                    // Lists every TutorialLock value for which IsUnlocked is true.
                    Console.WriteLine("Unlocked: " + string.Join(", ", Enum.GetValues(typeof(TutorialLock)).Cast<TutorialLock>().Where(t.IsUnlocked)));
                    break;
                case "unlock": t.Unlock((TutorialLock)Enum.Parse(typeof(TutorialLock), a[2])); break;
                case "lock": t.Lock((TutorialLock)Enum.Parse(typeof(TutorialLock), a[2])); break;
                case "unlockall": t.UnlockAll(); break;
                // A triggered event may end in a prompt; the wait is capped at 10 seconds.
                case "trigger": Resume(() => t.Trigger((TutorialEvent)Enum.Parse(typeof(TutorialEvent), a[2])), 10); break;
                case "inc":
                    var counter = (TutorialCounter)Enum.Parse(typeof(TutorialCounter), a[2]);
                    t.Increment(counter);
                    Console.WriteLine(counter + " = " + t.GetValue(counter));
                    break;
                case "data":
                    var data = t.GetTutorialData((TutorialDataKey)Enum.Parse(typeof(TutorialDataKey), a[2]));
                    Console.WriteLine(data == null ? "(none)" : data.GetName());
                    break;
            }
        }

        /// <summary>pack new|load &lt;f&gt;|import &lt;f&gt;|types|add &lt;type&gt;|show [n]|set &lt;n&gt; &lt;path&gt; &lt;value&gt;|child &lt;n&gt; &lt;path&gt; [type]|save &lt;f&gt;</summary>
        static void RunPack(string[] a)
        {
            // Subcommands ending in break go on to the pack listing below; those that return print
            // only their own result.
            switch (a[1])
            {
                case "new": Pack = CreatorHelper.CreateNew(); break;
                case "load": Pack = CreatorHelper.Load(a[2]); break;
                case "import": CreatorHelper.Import(Pack, a[2]); break;
                case "types": Console.WriteLine(string.Join(", ", Pack.GetCreateableTypes())); return;
                case "add": Console.WriteLine(Pack.CreateNew(Rest(a, 2)) == null ? "No createable type '" + Rest(a, 2) + "'" : "Added"); break;
                case "save": Pack.Save(a[2]); Console.WriteLine("Saved " + a[2]); return;
                case "show":
                    // 'show n' prints the n-th item's editor tree; plain 'show' falls through to
                    // the item listing.
                    if (a.Length > 2) { PrintEditorNode(Pack.GetCreatables()[int.Parse(a[2])], "", 0); return; }
                    break;
                case "set":
                    var node = EditorNode(a[2], a[3]);
                    string answer = null;
                    // Each editor node kind takes its value differently; string and number setters
                    // return a message, and a non-null one prints instead of "Set <name>".
                    if (node is IEditorStringPropertyNode) answer = ((IEditorStringPropertyNode)node).SetValue(Rest(a, 4));
                    else if (node is IEditorNumberPropertyNode) answer = ((IEditorNumberPropertyNode)node).SetValue(float.Parse(a[4]));
                    else if (node is IEditorCheckboxNode) ((IEditorCheckboxNode)node).IsChecked = a[4] == "on";
                    else if (node is IEditorDropdownPropertyNode) ((IEditorDropdownPropertyNode)node).SetSelectedIndex(int.Parse(a[4]));
                    else answer = "Not an editable value: " + node.GetType().Name;
                    Console.WriteLine(answer ?? "Set " + node.Name);
                    return;
                case "child":
                    // The node at the path must be a collection, or the cast throws; with a type
                    // name a child of that type is added, without one the allowed child types are
                    // listed.
                    var collection = (IEditorCollectionNode)EditorNode(a[2], a[3]);
                    if (a.Length > 4) collection.AddChild(Rest(a, 4));
                    else Console.WriteLine("Child types: " + string.Join(", ", collection.GetNodeTypes()));
                    return;
            }
            Console.WriteLine("Pack " + Pack.Name + ":");
            var items = Pack.GetCreatables();
            for (int i = 0; i < items.Count; i++)
                Console.WriteLine("  " + i + ": " + items[i].CreateableName + " " + items[i].Name + (items[i].IsValid ? "" : " (invalid)"));
        }

        /// <summary>The path is child indices joined by dots, e.g. 0.2; "-" is the item itself.</summary>
        static IEditorNode EditorNode(string item, string path)
        {
            // Starts at the item and follows each index into the current node's children: for
            // "0.2", child 0, then that child's child 2; each step must pass through a parent node
            // or the cast throws.
            IEditorNode node = Pack.GetCreatables()[int.Parse(item)];
            if (path != "-")
                foreach (var i in path.Split('.'))
                    node = ((IEditorParentNode)node).GetChild(int.Parse(i));
            return node;
        }

        static void PrintEditorNode(IEditorNode node, string path, int depth)
        {
            // The value suffix depends on the node kind; a dropdown shows its selected entry, or
            // "-" when the index is out of range, followed by all its entries.
            string value = "";
            if (node is IEditorStringPropertyNode) value = " = \"" + ((IEditorStringPropertyNode)node).GetValue() + "\"";
            else if (node is IEditorNumberPropertyNode) value = " = " + ((IEditorNumberPropertyNode)node).GetValue();
            else if (node is IEditorCheckboxNode) value = ((IEditorCheckboxNode)node).IsChecked ? " [x]" : " [ ]";
            else if (node is IEditorDropdownPropertyNode)
            {
                var state = ((IEditorDropdownPropertyNode)node).GetState();
                value = " = " + (state.SelectedIndex >= 0 && state.SelectedIndex < state.ValueArr.Length ? state.ValueArr[state.SelectedIndex] : "-") + " of " + string.Join("|", state.ValueArr);
            }
            // The paths printed here are the ones 'pack set' and 'pack child' take, with the item
            // itself shown as "-".
            Console.WriteLine(new string(' ', 2 * depth) + (path == "" ? "-" : path) + " " + node.Name + value + (node.IsValid ? "" : " (invalid)") + (node is IEditorCollectionNode ? " (collection)" : ""));
            var parent = node as IEditorParentNode;
            if (parent != null)
                for (int i = 0; i < parent.NumChildren; i++)
                    PrintEditorNode(parent.GetChild(i), path == "" ? i.ToString() : path + "." + i, depth + 1);
        }

        const string Help = @"Commands (one per line; entities are me, galaxy, char:<n>, house[:<id>], system:<id>, faction[:<id>], league[:<n>]):
 start | stop | version | param <key>                       engine, settings
 traits | new [seed=N] [age=Y] [difficulty=Easy|Medium|Hard] [name=First_Last] [sex=Male|Female] [trait=i,j] [emblem=N] [tutorial] [story] [debug]
 play                                                       start the simulation
 actions [entity] | do <n> | end | ai                       the player's turn
 ok | choices | choose <n> | decisionai | candidates | pick <id>|none
 summary | history <entity>                                 the turn summary, the update history
 story | strategy | storyturn                               story mode
 fight | join <system> | joininfo [system] | merccost <n> | mercs <n> | retreat | launch | tactic <n> | predict
 galaxy | me | chars | char <n> | house [id] | systems | system <id> | factions | faction [id] | league [n]
 secrets | relations [n] | wars | fleets | stats <Score|MilitaryPower|...> | suggestions | mapmodes | map <n>
 panels <entity> | panel <entity> <n>                       entity sub-panels (history, members, ...)
 save <file> | header <file> | load <file>
 mods | modreload | modname <id> <name> | modsetup <id...>
 pack new|load <f>|import <f>|types|add <type>|show [n]|set <n> <path> <value>|child <n> <path> [type]|save <f>
 text <key> [arg] | textfiles | wordcount | similar
 debugmode on|off | debug [entity] | debugdo <n> | debugdata [entity] | debugget <n>
 aiactions <n> | aiforce <n> | ailogging on|off | ailog <n> | ainode <n> [depth] | aiperf <n>
 tut [unlock|lock|trigger|inc|data <name>] | tut unlockall | advisor on|off
 integrity on|off | telemetry | profile <ticks>
 quit";
    }
}
