/*
 * Collects AI counters during play and turns them into a text report for the game's telemetry
 * system, with which the constructor registers itself. The Track methods, called as AI trees run,
 * update per-root-node AIData: execution counts, per-action counts and AP sums, plus a separate
 * count of failing nodes. GetTelemetryReport builds five sections at call time. These are
 * execution and action frequencies, a census of living characters by class and visibility tier,
 * parameters changed from their initial values in the five AI trees, failed nodes, and average AP
 * use.
 */
using System;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.AI.ActionTree;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Diagnostics;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Utility;
using System.Linq;
using Telmetra.StarDynasties.Engine.Actions;

namespace Telmetra.StarDynasties.Engine.AI
{
    class AITelemetry : ITelemetryReportSource
    {
        readonly Game Game;

        /// <summary>
        /// Keyed by node instance; the report labels and sorts entries only by type name.
        /// </summary>
        readonly Dictionary<IActionTreeNode, AIData> AIDataMap = new Dictionary<IActionTreeNode, AIData>();
        /// <summary>
        /// Failure count per node; filled only by TrackFailedNode.
        /// </summary>
        readonly Dictionary<IActionTreeNode, int> FailingNodeCount = new Dictionary<IActionTreeNode, int>();

        public AITelemetry(Game game)
        {
            this.Game = game;
            this.Game.Telemetry.RegisterTelemetrySource(this);
        }

        public LazyText GetTelemetryReport()
        {
            // Each section starts with its own newline, so concatenating them keeps sections
            // separated.
            return LazyText.Get(string.Empty + GetAIExecutionReport() + GetCharacterBreakdownReport() + GetChangedParamsReport() + GetFailedNodesReport() + GetAPReport());
        }

        public void TrackAIExecution(IActionTreeNode ai)
        {
            GetAIData(ai).NumExecutions++;
        }

        /// <summary>
        /// Actions are counted by Name, so different action objects with equal names share one
        /// count.
        /// </summary>
        public void TrackActionTaken(ICharacterAction action, IActionTreeNode ai)
        {
            var data = GetAIData(ai);
            int actionCount;
            // TryGetValue leaves 0 when the name is missing, so the first occurrence stores 1.
            data.ActionCounts.TryGetValue(action.Name, out actionCount);
            actionCount++;
            data.ActionCounts[action.Name] = actionCount;
        }

        public void TrackFailedNode(IActionTreeNode node)
        {
            int count;
            if (FailingNodeCount.TryGetValue(node, out count))
            {
                FailingNodeCount[node] = count + 1;
            }
            else
            {
                FailingNodeCount[node] = 1;
            }
        }

        /// <summary>
        /// NumEndExecutions is counted apart from NumExecutions because the AP averages divide by
        /// the number of finished runs.
        /// </summary>
        class AIData
        {
            public int NumExecutions;
            public Dictionary<string, int> ActionCounts = new Dictionary<string, int>();

            public float SumUsedAP;
            public float SumRemainingAP;
            public int NumEndExecutions;
        }

        /// <summary>
        /// Example: initialAP 10 and finalAP 3 add 7 to SumUsedAP and 3 to SumRemainingAP.
        /// </summary>
        internal void TrackAIExecutionEnd(IActionTreeNode ai, int initialAP, int finalAP)
        {
            var data = GetAIData(ai);
            data.NumEndExecutions++;
            data.SumRemainingAP += finalAP;
            data.SumUsedAP += (initialAP - finalAP);
        }

        /// <summary>
        /// Creates an entry on first use, so any Track call registers the node.
        /// </summary>
        AIData GetAIData(IActionTreeNode ai)
        {
            AIData data;
            if (!AIDataMap.TryGetValue(ai, out data))
            {
                data = new AIData();
                AIDataMap[ai] = data;
            }
            return data;
        }

        string GetAIExecutionReport()
        {
            string report = string.Empty;
            report += Environment.NewLine;
            foreach (var kvp in AIDataMap.OrderBy(k => k.Key.GetType().Name))
            {
                report += Environment.NewLine + "AI: " + kvp.Key.GetType().Name + " executed " + kvp.Value.NumExecutions + " times";
                report += Environment.NewLine + "----------------------------------------------------------------------";
                foreach (var action in kvp.Value.ActionCounts.OrderBy(k => k.Key))
                {
                    // Example: 25 occurrences over 200 executions gives 12.5%, and 100 / 12.5 = 8
                    // gives "1 in ~8".
                    var percentTaken = (action.Value * 100f / kvp.Value.NumExecutions);
                    var oneInX = ((int)Math.Round(100 / percentTaken)).RoundToSignificantDigits(2);
                    report += Environment.NewLine + action.Key + ": " + action.Value + " (" + percentTaken.ToString("n2") + "% / 1 in ~" + oneInX + ")";
                }
                report += Environment.NewLine;
            }
            return report;
        }

        string GetCharacterBreakdownReport()
        {
            string report = string.Empty;
            report += Environment.NewLine;
            report += Environment.NewLine + "Breakdown of character class and visibility tiers in snapshot";
            report += Environment.NewLine + "----------------------------------------------------------------------";

            // Rows are indexed by the integer value of CharacterClass and columns by
            // VisibilityTier, which assumes both enums run 0, 1, 2... without gaps, matching the
            // order rows and columns are added.
            var table = new List<List<int>>();
            foreach (CharacterClass charClass in Enum.GetValues(typeof(CharacterClass)))
            {
                table.Add(new List<int>());
                foreach (VisibilityTier visTier in Enum.GetValues(typeof(VisibilityTier)))
                {
                    table[(int)charClass].Add(0);
                }
            }

            // Only living characters are counted, and each must carry a CharacterAI component.
            foreach (var character in this.Game.Galaxy.CharacterList.Where(c => c.IsAlive()))
            {
                var ai = character.Get<CharacterAI>();
                var row = table[(int)ai.CharacterClass];
                var visTierIndex = (int)ai.VisibilityTier;
                var value = row[visTierIndex];
                row[visTierIndex] = value + 1;
            }

            foreach (CharacterClass charClass in Enum.GetValues(typeof(CharacterClass)))
            {
                report += Environment.NewLine + charClass.ToSafeString() + ": ";
                foreach (VisibilityTier visTier in Enum.GetValues(typeof(VisibilityTier)))
                { 
                    report += visTier.ToSafeString() + " (" + table[(int)charClass][(int)visTier] + ")     ";
                 }
            }

            return report;
        }

        string GetChangedParamsReport()
        {
            // Walks each of the five AI roots separately; each contributes nothing if no parameter
            // in it changed.
            return string.Empty
                    + Environment.NewLine
                    + Environment.NewLine + "List of Utility Calculation Parameters that have been changed using debug tools"
                    + Environment.NewLine + "----------------------------------------------------------------------"
                    + GetChangedParamsReport(this.Game.AI.LeaderAI.Yield())
                    + GetChangedParamsReport(this.Game.AI.RulerAI.Yield())
                    + GetChangedParamsReport(this.Game.AI.RulingMemberAI.Yield())
                    + GetChangedParamsReport(this.Game.AI.NobleAI.Yield())
                    + GetChangedParamsReport(this.Game.AI.MemberAI.Yield());
        }

        /// <summary>
        /// Recurses through every child of IActionTreeNodeContainer nodes regardless of context;
        /// other nodes end the walk. At each node that has a Utility, it searches its calculation
        /// tree.
        /// </summary>
        string GetChangedParamsReport(IEnumerable<IActionTreeNode> nodeStack)
        {
            var node = nodeStack.Last();
            var report = string.Empty;

            if (node.Utility != null)
            {
                report += GetChangedParamsReport(nodeStack, node.Utility.Yield());
            }

            var nodeContainer = node as IActionTreeNodeContainer;
            if (nodeContainer != null)
            {
                foreach (var child in nodeContainer.Children)
                {
                    report += GetChangedParamsReport(nodeStack.Concat(child.Yield()));
                }
            }

            return report;
        }

        string GetChangedParamsReport(IEnumerable<IActionTreeNode> nodeStack, IEnumerable<ICalculationNode> calcStack)
        {
            var node = calcStack.Last();
            var report = string.Empty;

            foreach (var param in node.Params)
            {
                // Differences of 0.001 or less are treated as unchanged, so 1.0 to 1.0005 is not
                // listed.
                if (Math.Abs(param.Value - param.InitialValue) > .001f)
                {
                    report += Environment.NewLine;
                    var nodeList = nodeStack.ToList();
                    for (int i = 0; i < nodeList.Count; i++)
                    {
                        // Same path format as the performance analyzer's keys, with the action and
                        // calculation parts separated by a space.
                        var indexInParent = i == 0 ? 0 : (nodeList[i - 1] as IActionTreeNodeContainer).Children.ToList().IndexOf(nodeList[i]);
                        report += nodeList[i].GetType().Name + "[" + indexInParent + "]" + ((i == nodeList.Count - 1) ? "" : ":");
                    }
                    report += " ";
                    var calcList = calcStack.ToList();
                    for (int i = 0; i < calcList.Count; i++)
                    {
                        var indexInParent = i == 0 ? 0 : calcList[i - 1].GetChildren().ToList().IndexOf(calcList[i]);
                        report += calcList[i].GetType().Name + "[" + indexInParent + "]" + ((i == calcList.Count - 1) ? "" : ":");
                    }
                    report += " " +  param.Name + " (" + param.InitialValue.ToString("n2") + " -> " + param.Value.ToString("n2") + ")";
                }
            }

            // Parameters of every calculation node are checked, not only the root's.
            foreach (var child in node.GetChildren())
            {
                report += GetChangedParamsReport(nodeStack, calcStack.Concat(child.Yield()));
            }

            return report;
        }

        string GetFailedNodesReport()
        {
            string report = string.Empty;
            report += Environment.NewLine;
            report += Environment.NewLine + "Failed Nodes";
            report += Environment.NewLine + "----------------------------------------------------------------------";
            // With no failures recorded, the section prints the hint line.
            if (FailingNodeCount.Keys.Count == 0)
            {
                report += Environment.NewLine + "Turn on AI Logs to track failed nodes";
            }
            foreach (var kvp in FailingNodeCount)
            {
                report += Environment.NewLine + kvp.Key.GetType().Name + ": " + kvp.Value + " times";
            }
            report += Environment.NewLine;
            return report;
        }

        string GetAPReport()
        {
            string report = string.Empty;
            report += Environment.NewLine;
            report += Environment.NewLine + "AP Usage Report";
            report += Environment.NewLine + "----------------------------------------------------------------------";
            foreach (var kvp in AIDataMap.OrderBy(k => k.Key.GetType().Name))
            {
                // Averages are over finished runs only, so they use NumEndExecutions rather than
                // NumExecutions.
                var avgUsedAP = kvp.Value.SumUsedAP / kvp.Value.NumEndExecutions;
                var avgRemainingAP = kvp.Value.SumRemainingAP / kvp.Value.NumEndExecutions;
                report += Environment.NewLine + "AI: " + kvp.Key.GetType().Name + " Avg Used AP: " + avgUsedAP.ToString("n2") + ", Avg Remaining AP: " + avgRemainingAP.ToString("n2");
            }
            report += Environment.NewLine;
            return report;
        }
    }
}
