/*
 * Times how long each utility calculation node takes to evaluate for one character's next-action
 * tree and reports the average per node path. GetReport clears NodeCost, takes NextNode from the
 * character's AI visualization and walks the action tree recursively. For every action node that
 * has a Utility, it then walks that calculation tree, choosing only the reached branch of each
 * IfThenElse. Measure runs GetValue a fixed number of times per node, builds a path key and adds
 * the elapsed ticks into NodeCost. GetReport then formats the totals in key order. NodeCost and
 * the single Stopwatch are shared instance state, so report calls must not overlap.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Telmetra.StarDynasties.Engine.AI;
using Telmetra.StarDynasties.Engine.AI.ActionTree;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.AI
{
    class AIPerformanceAnalyzer
    {
        const int TestsPerMeasurement = 100;
        readonly Game Game;
        readonly Stopwatch Stopwatch = new Stopwatch();
        /// <summary>
        /// Path key to accumulated timing; GetReport replaces it, so each report covers only that
        /// call's walk.
        /// </summary>
        Dictionary<string, PerfCounter> NodeCost;

        class PerfCounter
        {
            public long TotalElapsedTicks;
            public int NumMeasurements;

            public PerfCounter(long totalElapsedTicks = 0, int numMeasurements = 0)
            {
                this.TotalElapsedTicks = totalElapsedTicks;
                this.NumMeasurements = numMeasurements;
            }
        }

        public AIPerformanceAnalyzer(Game game)
        {
            this.Game = game;
        }

        public string GetReport(Character character)
        {
            NodeCost = new Dictionary<string, PerfCounter>();

            // Each action node's ModifiedContext becomes the context passed to GetValue for its
            // utility calculations.
            var nextNode = this.Game.AI.GetAIVisualization(character).NextNode;
            MeasureUtilityCalculations(nextNode);

            var report = string.Empty;

            foreach (var kvp in NodeCost.OrderBy(v => v.Key))
            {
                // Average milliseconds per GetValue call: e.g. 50,000 ticks over 100 calls at a
                // Frequency of 10,000,000 gives 50,000 * 1000 / (100 * 10,000,000) = 0.05 ms.
                var avgTime = kvp.Value.TotalElapsedTicks * 1000d / (kvp.Value.NumMeasurements * (double)Stopwatch.Frequency);
                // A zero average would divide by zero, so it yields an empty estimate; otherwise
                // 1000 / 0.05 = 20,000 calls per second before rounding to two significant digits.
                var itersPerSecondMeasure = avgTime == 0 ? "" : (((int)Math.Round(1000 / avgTime)).
                    RoundToSignificantDigits(2)).ToString();
                report += Environment.NewLine + kvp.Key + ":  avg " +
                          avgTime.ToString("n3") + "ms over " +
                          kvp.Value.NumMeasurements.ToString() + " iters (could do ~" + itersPerSecondMeasure + " per second)";
            }

            return report;
        }

        void MeasureUtilityCalculations(NextActionTreeNode rootNode)
        {
            MeasureUtilityCalculations(rootNode, rootNode.Node.Yield());
        }

        /// <summary>
        /// actionStack is the path from the root to this node; children come from GetNextNodes with
        /// this node's ModifiedContext, so only reachable actions are measured.
        /// </summary>
        void MeasureUtilityCalculations(NextActionTreeNode node, IEnumerable<IActionTreeNode> actionStack)
        {
            if (node.Node.Utility != null)
            {
                MeasureEachNode(actionStack, node.Node.Utility.Yield(), node.ModifiedContext);
            }
            foreach (var child in node.Node.GetNextNodes(node.ModifiedContext))
            {
                MeasureUtilityCalculations(child, actionStack.Concat(child.Node.Yield()));
            }
        }

        void MeasureEachNode(IEnumerable<IActionTreeNode> actionStack, IEnumerable<ICalculationNode> calcStack, Dictionary<string, object> context)
        {
            var node = calcStack.Last();
            // Inner nodes are timed as well as leaves, each under its own key.
            Measure(actionStack, calcStack, context);
            // Of a condition, only the branch that this context reaches is measured; the other
            // may need keys that the context lacks.
            var ifThenElse = node as IfThenElse;
            foreach (var child in ifThenElse != null ? ifThenElse.GetChosenChild(context).Yield() : node.GetChildren())
            {
                MeasureEachNode(actionStack, calcStack.Concat(child.Yield()), context);
            }
        }

        void Measure(IEnumerable<IActionTreeNode> actionStack, IEnumerable<ICalculationNode> calcStack, Dictionary<string, object> context)
        {
            var node = calcStack.Last();
            // Reset before Start so the elapsed ticks cover only this node's loop.
            Stopwatch.Reset();
            Stopwatch.Start();
            for (int i = 0; i < TestsPerMeasurement; i++)
            {
                node.GetValue(context);
            }
            Stopwatch.Stop();

            var key = string.Empty;
            var actionList = actionStack.ToList();
            for (int i = 0; i < actionList.Count; i++)
            {
                // The root gets index 0; every later node is located in its predecessor's
                // Children, which requires that predecessor to be an IActionTreeNodeContainer.
                var indexInParent = i == 0 ? 0 : (actionList[i - 1] as IActionTreeNodeContainer).Children.ToList().IndexOf(actionList[i]);
                key += actionList[i].GetType().Name + "[" + indexInParent + "]" + ((i == actionList.Count - 1) ? "" : ":");
            }
            // Keys look like "A[0]:B[2]--C[0]:D[1]": the action path, then "--", then the
            // calculation path, each entry being a type name and child index.
            key += "--";
            var calcList = calcStack.ToList();
            for (int i = 0; i < calcList.Count; i++)
            {
                var indexInParent = i == 0 ? 0 : calcList[i - 1].GetChildren().ToList().IndexOf(calcList[i]);
                key += calcList[i].GetType().Name + "[" + indexInParent + "]" + ((i == calcList.Count - 1) ? "" : ":");
            }

            PerfCounter prevResult;
            // The same path reached again adds to the existing counter instead of creating a new
            // one.
            if (!NodeCost.TryGetValue(key, out prevResult))
            {
                prevResult = new PerfCounter();
                NodeCost.Add(key, prevResult);
            }

            // Counts individual GetValue calls rather than Measure calls, so the average in
            // GetReport is per evaluation.
            prevResult.NumMeasurements += TestsPerMeasurement;
            prevResult.TotalElapsedTicks += Stopwatch.ElapsedTicks;
        }
    }
}
