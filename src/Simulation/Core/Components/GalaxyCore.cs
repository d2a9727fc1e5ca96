/*
 * Holds galaxy-level values marked as persistable properties (a league, a faction and three
 * integer importance modifiers) and supplies the debug console with its galaxy-wide entries.
 * GetDebugActions and GetDebugGetDatas are lazy iterators. The game state they test (debug mode,
 * AI logging, player turn, player character, telemetry sources) is therefore read each time the
 * console enumerates them, not once at creation. Each entry pairs a label and a DebugVisibility
 * level with a delegate that runs only when the entry is triggered.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.DomainComponentModel;
using Telmetra.StarDynasties.Engine.Persistence;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.RevisedTutorial;
using System;
using Telmetra.StarDynasties.Engine.Data.Entities;

namespace Telmetra.StarDynasties.Engine.Simulation.Core.Components
{
    /// <summary>
    /// Basic, galaxy-wide persistable states
    /// </summary>
    [AttachOnCreate(typeof(Galaxy), true)]
    class GalaxyCore : GalaxyComponent, IDebugActionFactory, IDebugGetDataFactory, IPersistable
    {
        [PersistableProperty]
        public League MaskingDummyLeague { get; set; }

        [PersistableProperty]
        public Faction MaskingDummyFaction { get; set; }

        /// <summary>
        /// The three modifiers are plain ints with no range check here, so any value, including a
        /// negative one, is stored as set.
        /// </summary>
        [PersistableProperty]
        public int OverallImportanceModifier { get; set; }

        [PersistableProperty]
        public int HouseMembersImportanceModifier { get; set; }

        [PersistableProperty]
        public int KinImportanceModifier { get; set; }

        IEnumerable<DebugAction> IDebugActionFactory.GetDebugActions()
        {
            // The label is built when the list is enumerated, so it shows the state at that
            // moment. For example, while debug mode is false it reads "Switch ON (currently OFF)".
            // The delegate flips whatever the flag holds at click time.
            yield return new DebugAction("Debug Mode - Switch " + (Game.Debug.IsDebugMode ? "OFF" : "ON") + " (currently " + (Game.Debug.IsDebugMode ? "ON" : "OFF") + ")", DebugVisibility.Public, delegate
            {
                Game.Debug.IsDebugMode = !Game.Debug.IsDebugMode;
            });

            // Uses the same toggle-and-label pattern as debug mode, but with Internal visibility.
            yield return new DebugAction("AI Logging - Switch " + (Game.AI.IsLogging ? "OFF" : "ON") + " (currently " + (Game.AI.IsLogging ? "ON" : "OFF") + ")", DebugVisibility.Internal, delegate
            {
                Game.AI.IsLogging = !Game.AI.IsLogging;
            });

            // Listed only if it is the player's turn at the moment the list is enumerated.
            if (Game.IsInPlayerTurn)
            {
                yield return new DebugAction("Play Player Turn Automatically", DebugVisibility.Public, delegate
                {
                    Game.PlayPlayerTurnUsingAI();
                });
            }

            // Both visibility actions are listed only when a player character exists.
            if (Game.PlayerCharacter != null)
            {
                yield return new DebugAction("Give Visibility of Full Map", DebugVisibility.Public, delegate
                {
                    // Walks every star system and makes it known, then its faction, then that
                    // faction's league. The null checks skip unowned systems and factions outside
                    // a league, so a system with no faction adds only itself.
                    VisibilityDom visibilityDom = Game.Domains.Get<VisibilityDom>();
                    foreach (StarSystem system in Galaxy.AllStarSystemList)
                    {
                        visibilityDom.EnsureAwarenessOf(system);
                        if (system.Faction != null)
                        {
                            visibilityDom.EnsureAwarenessOf(system.Faction);
                            if (system.Faction.League != null)
                            {
                                visibilityDom.EnsureAwarenessOf(system.Faction.League);
                            }
                        }
                    }
                });

                yield return new DebugAction("Give Visibility of All Colonized Systems", DebugVisibility.Public, delegate
                {
                    VisibilityDom visibilityDom = Game.Domains.Get<VisibilityDom>();
                    foreach (StarSystem system in Galaxy.AllStarSystemList)
                    {
                        // Unlike the full-map action, unpopulated systems are skipped entirely,
                        // together with any faction they have.
                        if (system.IsPopulated())
                        {
                            visibilityDom.EnsureAwarenessOf(system);
                            if (system.Faction != null)
                            {
                                visibilityDom.EnsureAwarenessOf(system.Faction);
                                if (system.Faction.League != null)
                                {
                                    visibilityDom.EnsureAwarenessOf(system.Faction.League);
                                }
                            }
                        }
                    }
                });
            }
            // These two actions are always listed, whatever the player state.
            yield return new DebugAction("Reset Tutorial", DebugVisibility.Internal, delegate
            {
                Game.TutorialStateManager.Reset();
            });
            yield return new DebugAction("Clear Event History", DebugVisibility.Internal, delegate
            {
                Game.UpdateHistory.Clear();
            });
        }

        /// <summary>
        /// Wraps the telemetry report in LazyText so the method can serve directly as the delegate
        /// of the Show Telemetry Report entry.
        /// </summary>
        private LazyText GetPerformanceTelemetry()
        {
            return LazyText.Get(Game.Telemetry.GetPerformanceTelemetry());
        }

        IEnumerable<DebugGetData> IDebugGetDataFactory.GetDebugGetDatas()
        {
            // Returns fixed help text and reads no game state.
            yield return new DebugGetData(" Read Me", DebugVisibility.Public,  delegate
            {
                return LazyText.Get("This interface will allow you to examine and manipulate the game state.  It's entirely possible to render your game unplayable, so use at your own risk." + Environment.NewLine + Environment.NewLine
                + "Click on an entity while playing the game and the left and right panels in the console will provide;" + Environment.NewLine
                + "- A set of debug actions you can trigger on that entity" + Environment.NewLine
                + "- A set of story event triggers for that entity" + Environment.NewLine
                + "- For characters, you will be able to force them to take a particular action" + Environment.NewLine + Environment.NewLine
                + "The left panel will show you debug actions related to the currently focused entity. The right panel will show you debug actions related to an entity in your quickbar (the numbers at the top allow you to switch between slots)." + Environment.NewLine + Environment.NewLine
                + "Important Notes" + Environment.NewLine
                + "- When an event is in progress, clicking a console action will queue that action until the event is completed. You cannot trigger console actions mid-event." + Environment.NewLine
                + "- If nothing happens when you try to trigger a story event, it's because the game could not match its context (i.e. some event-specific rule isn't met).  You can find out why by looking inside the log file located at logs\\log.txt" + Environment.NewLine
                + "- In Debug mode, Shift+click on an unknown object will give your character awareness of that object (click again normally to focus on it)" + Environment.NewLine
                + "- Some actions are not always available in the list of actions you can force a character to take, for obscure internal reasons, sorry!" + Environment.NewLine
                + "- Some story events have a (PRIME) tag. These are story events that you cannot trigger from the console because they chain off another event. Priming an event will guarantee it's execution when it could next trigger for that entity.");
            });
            // Passes the private method as the data delegate, so the report is fetched fresh each
            // time it is requested.
            yield return new DebugGetData("Show Telemetry Report", DebugVisibility.Internal, GetPerformanceTelemetry);
            foreach (ITelemetryReportSource source in Game.Telemetry.SourceList)
            {
                // Adds one entry per source present when the list is enumerated, labelled with the
                // source's runtime type name. The foreach variable is scoped per iteration, so
                // each delegate reports its own source rather than the last one.
                yield return new DebugGetData("Telemetry - " + source.GetType().Name, DebugVisibility.Internal, delegate
                {
                    return source.GetTelemetryReport();
                });
            }
            yield return new DebugGetData("Get tutorial counters state", DebugVisibility.Internal, delegate
            {
                LazyText text = LazyText.Get();
                // Enumerates every TutorialCounter value and appends "Name: value" for each. Every
                // line is prefixed with a newline, so the text starts with a line break.
                foreach (TutorialCounter counter in Enum.GetValues(typeof(TutorialCounter)))
                {
                    text.Append(Environment.NewLine + counter.ToString() + ": " + Game.TutorialStateManager.GetValue(counter));
                }
                return text;
            });
        }
    }
}
