/*
 * Runs its children in order and moves on only while each one succeeds, so the sequence succeeds
 * once every child has succeeded. CurrentChildIndex lets a later call resume the child that
 * reported Executing instead of restarting. Analysis reports Failure as soon as any child is
 * certain to fail.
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
    internal class SequenceNode : ActionTreeNode
    {
        /// <summary>
        /// Index of the child being run; it is reset to 0 on any call that is not a continuation.
        /// </summary>
        private int CurrentChildIndex;

        public SequenceNode(Game game, LazyText name, ICalculationNode utility)
            : base(game, name, utility)
        { }

        public SequenceNode(Game game, ICalculationNode utility = null)
            : this(game, null, utility)
        { }

        protected override ExecutionState SelectSpecific(Dictionary<string, object> context, out ICharacterAction chosenAction)
        {
            string currentInSequence;
            if (LastExecutionState != ExecutionState.Executing)
            {
                CurrentChildIndex = 0;
                currentInSequence = "First In Sequence";
            }
            else
            {
                // Reselect last child which returned Running
                currentInSequence = "Continuing Execution";
            }

            while (CurrentChildIndex < ChildList.Count)
            {
                ExecutionState result = SelectChild(CurrentChildIndex, currentInSequence, context, false, out chosenAction);

                // Failure or Executing stops the sequence; Executing keeps CurrentChildIndex here
                // so the next call resumes this child.
                if (result != ExecutionState.Success)
                {
                    return result;
                }

                currentInSequence = "Next In Sequence";
                CurrentChildIndex++;
            }
            // Reached once every child succeeded; an empty sequence succeeds at once.
            chosenAction = null;
            return ExecutionState.Success;
        }

        protected override ExpectedState AnalyzeSpecific(Dictionary<string, object> context, float branchProb, IList<ICharacterAction> actionList, IList<float> actionProbList)
        {
            for (int i = 0; i < ChildList.Count; i++)
            {
                // Indeterminate children do not stop the walk, so Success, Indeterminate, Success
                // is reported as Success; only a certain Failure changes the result.
                ExpectedState childResult = ChildList[i].Analyze(context, branchProb, actionList, actionProbList);
                if (childResult == ExpectedState.Failure)
                {
                    return ExpectedState.Failure;
                }
            }
            return ExpectedState.Success;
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
            // Every child is offered in list order under the same context.
            return ChildList.Select(n => new NextActionTreeNode(n, context));
        }
    }
}
