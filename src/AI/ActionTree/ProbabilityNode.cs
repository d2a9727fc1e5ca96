using System;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.AI.ActionTree
{
    /// <summary>
    /// A probability node applies a random probability check to the one child node.
    /// If the check succeeds the child node is executed.
    /// Given the probability that the child node is executed is equal to the utility value of the node,
    /// the result of this node is random (somewhat) independent of the result the child's execution.
    /// The analysis looks at the child outcomes given the assumption that the probability check will succeed,
    /// and adjusts the likelihood that the outcome applies given the likelihood that the check succeeds.
    /// As such,
    /// - if the child succeeds the one result: Success if prob check succeeds, Failure if prob check fails
    /// - if the child fails the only result is failure
    /// - in all other cases the outcome is indeterminate, with the calculated probability being adjusted by the utility value 
    /// </summary>
    internal class ProbabilityNode : ActionTreeNode
    {
        /// <summary>
        /// This is the result returned when the random check does not pass. The shorter
        /// constructors default it to Success.
        /// </summary>
        private readonly ExecutionState FailedCheckReturn;

        public ProbabilityNode(Game game, LazyText name, ICalculationNode utility, IActionTreeNode childNode, ExecutionState failedCheckReturn)
            : base(game, name, utility)
        {
            FailedCheckReturn = failedCheckReturn;
            if (childNode != null)
            {
                AddChildNode(childNode);
            }
        }

        public ProbabilityNode(Game game, ICalculationNode utility, IActionTreeNode childNode)
            : this(game, null, utility, childNode, ExecutionState.Success)
        {
        }

        public ProbabilityNode(Game game, IActionTreeNode childNode, ExecutionState failedCheckReturn = ExecutionState.Success)
            : this(game, null, null, childNode, failedCheckReturn)
        {
        }

        public ProbabilityNode(Game game, IActionTreeNode childNode = null)
            : this(game, null, null, childNode, ExecutionState.Success)
        {
        }

        public override LazyText GetName(Dictionary<string, object> context)
        {
            if (GetType() == typeof(ProbabilityNode))
            {
                LazyText result = LazyText.Get(base.GetName(context));
                if (ChildList.Count > 0)
                {
                    result.Append(" (");
                    result.Append(ChildList[0].GetName(GetModifiedContext(context)));
                    result.Append(")");
                }
                result.Append(" (FailCheck=" + FailedCheckReturn.ToString() + ")");
                return result;
            }
            else
            {
                return LazyText.Get(base.GetName(context), " (FailCheck=" + FailedCheckReturn.ToString() + ")");
            }
        }

        protected override void ResetSpecific()
        {
            if (Utility == null)
            {
                Utility = ChildList[0].Utility;
            }
        }

        protected override ExecutionState SelectSpecific(Dictionary<string, object> context, out ICharacterAction chosenAction)
        {
            // Reselect last child if still executing
            if (LastExecutionState == ExecutionState.Executing)
            {
                return SelectChild(0, "Continuing Execution", context, false, out chosenAction);
            }

            // Check if probability succeeds
            float probability = ChildList[0].Utility.GetValue(context);
            if (Game.Random.NextFloat() < probability)
            {
                // When logging is off, the child is selected directly, which skips building the
                // analysis text.
                return IsLogging ? SelectChild(0, "Prob Check Against [" + GetAnalysis(context) + "] PASSED", context, true, out chosenAction) : ChildList[0].Select(context, out chosenAction);
            }
            else
            {
                LogMessage(context, IsLogging ? "Prob Check Against [" + GetAnalysis(context) + "] FAILED" : "", ChildList[0].Utility);
                chosenAction = null;
                return FailedCheckReturn;
            }
        }

        protected override ExpectedState AnalyzeSpecific(Dictionary<string, object> context, float branchProb, IList<ICharacterAction> actionList, IList<float> actionProbList)
        {
            // Turns the failed-check result into the expected-state scale, so the child outcome
            // can be compared with it.
            ExpectedState failedCheckState = (FailedCheckReturn == ExecutionState.Success) ? ExpectedState.Success : ExpectedState.Failure;

            float utilityValue = ChildList[0].Utility.GetValue(context);
            if (utilityValue > 0)
            {
                // The branch probability is scaled by the chance of passing. For example, 0.5
                // times 0.2 gives 0.1.
                ExpectedState childState = ChildList[0].Analyze(context, branchProb * utilityValue, actionList, actionProbList);

                // If an Action Node, we can't know what it will eventually return
                if (ChildList[0] is ActionNode)
                {
                    return ExpectedState.Indeterminate;
                }

                // If child fails and failureResult is becomes failure, or on success/success
                if (childState == failedCheckState)
                {
                    return childState;
                }

                return ExpectedState.Indeterminate;
            }
            else
            {
                // The probability check always fails
                if (FailedCheckReturn == ExecutionState.Success)
                {
                    return ExpectedState.Success;
                }
                else
                {
                    return ExpectedState.Failure;
                }
            }
        }

        protected override void AppendAllPossibleSpecific(Dictionary<string, object> context, IList<ICharacterAction> actionList)
        {
            ChildList[0].AppendAll(context, actionList);
        }

        protected override IEnumerable<NextActionTreeNode> GetNextNodesSpecific(Dictionary<string, object> context)
        {
            return new NextActionTreeNode(ChildList[0], context, GetAnalysis(context)).Yield();
        }

        /// <summary>
        /// Builds the inspection text, for example 0.004 becomes "0.40% (250)".
        /// </summary>
        private string GetAnalysis(Dictionary<string, object> context)
        {
            float value = (ChildList[0].Utility == null) ? 0 : ChildList[0].Utility.GetValue(context);
            // Rounds 1/value to a whole "one in N". A value of 0 is caught by the check at the
            // end, before oneIn is shown.
            int oneIn = (int)Math.Round(1 / value);

            // These run from largest to smallest, trimming N to about two significant digits. For
            // example, 123456 becomes 120000.
            if (oneIn > 10000000) { oneIn = (oneIn / 1000000) * 1000000; }
            if (oneIn > 1000000) { oneIn = (oneIn / 100000) * 100000; }
            if (oneIn > 100000) { oneIn = (oneIn / 10000) * 10000; }
            if (oneIn > 10000) { oneIn = (oneIn / 1000) * 1000; }
            if (oneIn > 1000) { oneIn = (oneIn / 100) * 100; }
            if (oneIn > 100) { oneIn = (oneIn / 10) * 10; }

            string oneInString = oneIn.ToString("n0");
            // The "~" marks where rounding or trimming changed N from the exact value of 1/value.
            if (oneIn != 1 / value) oneInString = "~" + oneInString;
            return (value == 0) ? "never" : (value * 100).ToString("n2") + "% (" + oneInString + ")";
        }
    }
}
