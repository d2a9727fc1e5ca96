/*
 * Records how the AI walks its action trees, as per-character trees of log nodes kept for the last
 * few ticks. TrackExecutionStart opens a root entry and sets a cursor made of the current log node
 * and the action node expected to report next; SelectChild moves down, LogMessage adds leaves, and
 * SelectionReturns records the outcome and moves back up one level. These tracking calls do
 * nothing unless IsLogging is set and the calling node matches the cursor, while AddDecisionLog
 * always records a separate tree of the options weighed and the choice made.
 * GetCalculationAsTextTree renders utility calculations recursively, and PreTickUpdate prunes old
 * entries.
 */
using log4net;
using Telmetra.StarDynasties.Engine.AI.ActionTree;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Utility;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Telmetra.StarDynasties.Engine.AI
{
    class ActionTreeLogger : IActionTreeLogger
    {
        static ILog Log = LogManager.GetLogger(typeof(ActionTreeLogger));
        internal static readonly RGBColor LogMsgColor = RGBColors.Silver;
        internal static readonly RGBColor LogAnalysisColor = RGBColors.Aqua;
        internal static readonly RGBColor LogStateColor = RGBColors.Lime;

        /// <summary>
        /// Gates only the execution-tracking calls; AddDecisionLog records whether or not this is
        /// set.
        /// </summary>
        public bool IsLogging = false;
        Game Game;

        /// <summary>
        /// Holds entries in the order they were added, which GetExecutionLogs reverses to list the
        /// newest first.
        /// </summary>
        List<AILog> LogList = new List<AILog>();
        /// <summary>
        /// Log entry that new child entries attach to while an execution is being tracked.
        /// </summary>
        AILogNode CurrentLogNode;
        /// <summary>
        /// Action node whose calls are currently accepted; calls from any other node are ignored.
        /// </summary>
        IActionTreeNode CurrentActionTreeNode;

        public ActionTreeLogger(Game game)
        {
            Game = game;
        }


        /// <summary>
        /// A null fromTime means no lower bound, so every entry for the character is returned; the
        /// query runs only when the result is enumerated.
        /// </summary>
        public IEnumerable<AILogNode> GetExecutionLogs(Character character, WorldTime fromTime = null)
        {
            if (fromTime == null) { fromTime = WorldTime.MinValue; }
            return LogList.Where(l => l.Character == character && l.StartedTime.IsLaterThanOrTheSame(fromTime)).Select(l => l.RootNode).Reverse();
        }


        /// <summary>
        /// Keeps entries started within two ticks of now: at tick 10, entries from ticks 8 to 10
        /// stay and those from tick 7 or earlier are removed.
        /// </summary>
        public void PreTickUpdate()
        {
            // Remove any logs older than recent
            LogList.RemoveAll(l => l.StartedTime.Tick < Game.Galaxy.CurrentTime.Tick - 2);
        }


        /// <summary>
        /// Builds a three-level tree: a root headed with the decision summary, a "Considering
        /// options" entry with one child per option, then a "Choice Made" entry; choiceMade must
        /// not be null, and the tracking cursor is left untouched.
        /// </summary>
        public void AddDecisionLog(Character character, Dictionary<string, object> context, EventUpdate decisionUpdate, IActionTreeNode decisionNode, DecisionChoice choiceMade)
        {
            var decisionDescription = LazyText.Get()
                .AppendInColor(LogMsgColor, "Decision Made (")
                ;

            if (decisionUpdate != null)
            {
                decisionDescription.Append(decisionUpdate.GetSummary(true));
            }

            decisionDescription.AppendInColor(LogMsgColor, ")");

            var logNode = new AILogNode(null, decisionNode, null, decisionDescription, Game.Galaxy.CurrentTime.ToString());

            LogList.Add(new AILog(character, Game.Galaxy.CurrentTime, logNode));

            var choicesContext = new AILogNode(logNode, decisionNode, context, LazyText.Get("Considering options"));
            logNode.AddChild(choicesContext);

            foreach (var optionNode in decisionNode.GetNextNodes(context))
            {
                // Each option's utility is evaluated against that option's modified context rather
                // than the shared one.
                var optionLogNode = new AILogNode(choicesContext, optionNode.Node, context, null, optionNode.Analysis, GetCalculationAsTextTree(optionNode.Node.Utility, optionNode.ModifiedContext));
                choicesContext.AddChild(optionLogNode);
            }

            var choiceMadeText = LazyText.Get().AppendInColor(LogMsgColor, "Choice Made: ").Append(choiceMade.GetTitle(true));

            logNode.AddChild(new AILogNode(logNode, decisionNode, context, choiceMadeText));
        }


        public void TrackExecutionStart(Character character, IActionTreeNode rootAINode)
        {
            if (IsLogging)
            {
                CurrentLogNode = new AILogNode(null, null, null, LazyText.Get().AppendInColor(LogMsgColor, "Action Tree Execution"), Game.Galaxy.CurrentTime.ToString());
                CurrentActionTreeNode = rootAINode;
                LogList.Add(new AILog(character, Game.Galaxy.CurrentTime, CurrentLogNode));
            }
        }


        /// <summary>
        /// Adds a "Selecting Child" entry, makes it the current log node and hands the cursor to
        /// childNode, so later calls from childNode nest under this entry.
        /// </summary>
        public void SelectChild(IActionTreeNode node, IActionTreeNode childNode, Dictionary<string, object> context, string analysis, CalculationTree.ICalculationNode utility)
        {
            if (IsLogging && CurrentActionTreeNode == node)
            {
                var log = new AILogNode(CurrentLogNode, node, context, LazyText.Get().AppendInColor(LogMsgColor, "Selecting Child"), analysis, utility == null ? null : GetCalculationAsTextTree(utility, context));
                CurrentLogNode.AddChild(log);
                CurrentLogNode = log;

                CurrentActionTreeNode = childNode;
            }
        }


        public void LogMessage(IActionTreeNode node, Dictionary<string, object> context, string msg, CalculationTree.ICalculationNode utility)
        {
            if (IsLogging && CurrentActionTreeNode == node)
            {
                var lazyMsg = LazyText.Get().AppendInColor(LogMsgColor, msg);
                CurrentLogNode.AddChild(new AILogNode(CurrentLogNode, node, context, lazyMsg, null, utility == null ? null : GetCalculationAsTextTree(utility, context)));
            }
        }


        /// <summary>
        /// Records the outcome of the cursor node, then steps the cursor back up one level so the
        /// parent can report again.
        /// </summary>
        public void SelectionReturns(IActionTreeNode node, Dictionary<string, object> context, ExecutionState LastExecutionState)
        {
            if (IsLogging && CurrentActionTreeNode == node)
            {
                var lazyMsg = LazyText.Get();
                if (LastExecutionState == ExecutionState.Success)
                {
                    lazyMsg.AppendInColor(LogStateColor, "Success");
                }
                else if (LastExecutionState == ExecutionState.Failure)
                {
                    lazyMsg.AppendInColor(LogStateColor, "Failure");
                    // Only failures are reported to telemetry, and only while logging is on.
                    Game.AI.Telemetry.TrackFailedNode(node);
                }
                else
                {
                    lazyMsg.AppendInColor(LogStateColor, "Executing Action");
                }

                var childLog = new AILogNode(CurrentLogNode, node, context, lazyMsg);
                CurrentLogNode.AddChild(childLog);

                // At the root entry there is no parent, so the cursor stays where it is.
                if (CurrentLogNode.ParentNode != null)
                {
                    // Takes the action node stored on the current log node as the new expected
                    // reporter before moving to the parent log node.
                    CurrentActionTreeNode = CurrentLogNode.ActionTreeNode;
                    CurrentLogNode = CurrentLogNode.ParentNode;
                }
            }
        }



        private ITextTreeNode GetCalculationAsTextTree(CalculationTree.ICalculationNode utility, Dictionary<string, object> context)
        {
            // Value is formatted with two decimals and padded to ten characters, so 3.5 appears as
            // "      3.50" before the name, which keeps the numbers lined up.
            var lazyMsg = LazyText.Get().AppendInColor(LogAnalysisColor, utility.GetValue(context).ToString("n2").PadLeft(10) + " ").Append(utility.GetName(context));

            // Parameters follow as "(a=1.00, b=2.00)"; the flag places a comma before every
            // parameter except the first.
            if (utility.Params.Any())
            {
                lazyMsg.Append(" (");
                bool isFirst = true;
                foreach (var p in utility.Params)
                {
                    if (isFirst == false)
                    {
                        lazyMsg.Append(", ");
                    }

                    lazyMsg
                        .AppendInColor(LogMsgColor, p.Name, "=")
                        .AppendInColor(LogAnalysisColor, p.Value.ToString("n2"));

                    isFirst = false;
                }

                lazyMsg.Append(")");
            }

            var ret = new TextTreeNode(lazyMsg);

            // Recurses into each child calculation, giving a text tree with the same shape as the
            // calculation tree.
            foreach (var child in utility.GetChildren())
            {
                ret.AddChild(GetCalculationAsTextTree(child, context));
            }

            return ret;
        }



        /// <summary>
        /// Links one logged tree to its character and start time for filtering and pruning.
        /// </summary>
        class AILog
        {
            public readonly Character Character;
            public readonly WorldTime StartedTime;
            public readonly AILogNode RootNode;

            public AILog(Character character, WorldTime startedTime, AILogNode rootNode)
            {
                Character = character;
                StartedTime = startedTime;
                RootNode = rootNode;
            }
        }

    }



}
