/*
 * Tries its children in order and stops at the first one that does not fail, so it fails only when
 * every child fails. CurrentChildIndex remembers which child is running, which lets a later call
 * resume that child instead of starting again from the first. Analysis mirrors this, succeeding on
 * the first child certain to succeed.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.AI.ActionTree
{
    internal class SelectorNode : ActionTreeNode
    {
        /// <summary>
        /// Index of the child being tried; it is kept between calls and reset to 0 at the start of
        /// any call that is not a continuation.
        /// </summary>
        private int CurrentChildIndex;

        public SelectorNode(Game game, LazyText name, ICalculationNode utility)
            : base(game, name, utility)
        { }

        public SelectorNode(Game game, ICalculationNode utility = null)
            : this(game, null, utility)
        { }

        protected override ExecutionState SelectSpecific(Dictionary<string, object> context, out ICharacterAction chosenAction)
        {
            string currentAlternative;
            if (LastExecutionState != ExecutionState.Executing)
            {
                CurrentChildIndex = 0;
                currentAlternative = "First Alternative";
            }
            else
            {
                currentAlternative = "Continuing Execution";
            }

            while (CurrentChildIndex < ChildList.Count)
            {
                ExecutionState result = SelectChild(CurrentChildIndex, currentAlternative, context, false, out chosenAction);

                // Success and Executing both end the search; Executing leaves CurrentChildIndex on
                // this child for the next call.
                if (result != ExecutionState.Failure)
                {
                    return result;
                }

                currentAlternative = "Next Alternative";
                CurrentChildIndex++;
            }

            // Reached when every child failed, or straight away when there are no children.
            chosenAction = null;
            return ExecutionState.Failure;
        }

        protected override ExpectedState AnalyzeSpecific(Dictionary<string, object> context, float branchProb, IList<ICharacterAction> actionList, IList<float> actionProbList)
        {
            bool undetermined = false;
            for (int i = 0; i < ChildList.Count; i++)
            {
                // Children are analysed in order until one succeeds for certain; e.g. Failure,
                // Indeterminate, Failure gives Indeterminate, while Failure from every child gives
                // Failure.
                ExpectedState childResult = ChildList[i].Analyze(context, branchProb, actionList, actionProbList);
                if (childResult == ExpectedState.Success)
                {
                    return ExpectedState.Success;
                }
                else if (childResult == ExpectedState.Indeterminate)
                {
                    undetermined = true;
                }
            }

            if (undetermined)
            {
                // If at least one child might succeed and none succeeds for certain, the selector is
                // reported as indeterminate.
                return ExpectedState.Indeterminate;
            }
            else
            {
                return ExpectedState.Failure;
            }
        }

        protected override void AppendAllPossibleSpecific(Dictionary<string, object> context, IList<ICharacterAction> actionList)
        {
            for (int i = 0; i < ChildList.Count; i++)
            {
                ChildList[i].AppendAll(context, actionList);
            }
        }

        protected override IEnumerable<NextActionTreeNode> GetNextNodesSpecific(Dictionary<string, object> context)
        {
            // Every child is offered as a next node under the same context, in list order, with no
            // utility ranking.
            return ChildList.Select(n => new NextActionTreeNode(n, context));
        }
    }
}
