/*
 * Runs the single child for each element in GetElements order and returns the first result that is
 * not Failure. It returns Failure when every element fails or when there are none. A child that
 * returns Executing is resumed with the same element on the next Select; if it then fails, the
 * loop goes on over elements not yet in ConsideredElements. Analyze, AppendAll and GetNextNodes
 * visit every element without that bookkeeping.
 */
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.AI.ActionTree
{
    /// <summary>
    /// A node class that loops over a set of elements, selecting the first one that does not fail
    /// </summary>
    abstract class ForEachSelectorNode<T> : ForEachNode<T>
    {
        float LocalProb;

        public ForEachSelectorNode(Game game, LazyText name, ICalculationNode utility, string elementToScopeName, IActionTreeNode childNode)
            : base(game, name, utility, elementToScopeName, childNode)
        {
        }

        public ForEachSelectorNode(Game game, ICalculationNode utility, string elementToScopeName, IActionTreeNode childNode)
            : this(game, (LazyText)null, utility, elementToScopeName, childNode)
        { }

        public ForEachSelectorNode(Game game, string elementToScopeName, IActionTreeNode childNode)
            : this(game, (LazyText)null, (ICalculationNode)null, elementToScopeName, childNode)
        { }

        protected override ExecutionState SelectSpecific(System.Collections.Generic.Dictionary<string, object> context, out ICharacterAction chosenAction)
        {
            // Resume previous action
            if (LastExecutionState != ExecutionState.Executing)
                ConsideredElements = new HashSet<T>();
            else
            {
                // The remembered element is put back into the context before the child runs again.
                // Success or Executing from the resumed child is passed straight up.
                ModifyContextForSpecificElement(context, LastSelectedElement);
                ExecutionState state = SelectChild(0, "Continuing Execution", context, /* trackutility= */false, out chosenAction);
                if (state != ExecutionState.Failure)
                    return state;
            }
            // GetElements is enumerated again, so newly appearing elements can be tried while
            // already tried ones are skipped. Matching relies on the equality of T.
            foreach (T t in GetElements(context))
            {
                if (!ConsideredElements.Contains(t))
                {
                    // The element is recorded before the child runs. If the child returns
                    // Executing and later fails, that element is not tried again in this run.
                    ConsideredElements.Add(t);
                    LastSelectedElement = t;
                    ModifyContextForSpecificElement(context, LastSelectedElement);
                    ExecutionState state = SelectChild(0, "Next element in sequence", context, /* trackutility= */false, out chosenAction);
                    if (state != ExecutionState.Failure)
                        return state;
                }
            }

            // Also reached when GetElements yields nothing.
            chosenAction = null;
            return ExecutionState.Failure;
        }

        /// <summary>
        /// Success as soon as any element is sure to succeed. Otherwise an Indeterminate result from
        /// any element makes the result Indeterminate. All elements are evaluated with the unscaled
        /// branchProb.
        /// </summary>
        protected override ExpectedState AnalyzeSpecific(System.Collections.Generic.Dictionary<string, object> context, float branchProb, IList<ICharacterAction> actionList, IList<float> actionProbList)
        {
            bool someIndet = false;
            // Evaluation stops at the first Success, so later elements are not analysed and add
            // nothing to actionList. For example, Failure, Indeterminate, Failure gives
            // Indeterminate.
            foreach (T t in GetElements(context))
            {
                ModifyContextForSpecificElement(context, t);
                ExpectedState internalState = ChildList[0].Analyze(context, branchProb, actionList, actionProbList);

                if (internalState == ExpectedState.Success)
                    return ExpectedState.Success;

                if (internalState == ExpectedState.Indeterminate)
                    someIndet = true;
            }

            return someIndet ? ExpectedState.Indeterminate : ExpectedState.Failure;
        }

        protected override void AppendAllPossibleSpecific(System.Collections.Generic.Dictionary<string, object> context, IList<ICharacterAction> actionList)
        {
            // Collects the possible actions of the child for every element.
            foreach (T t in GetElements(context))
            {
                ModifyContextForSpecificElement(context, t);
                ChildList[0].AppendAll(context, actionList);
            }
        }

        protected override IEnumerable<NextActionTreeNode> GetNextNodesSpecific(System.Collections.Generic.Dictionary<string, object> context)
        {
            List<NextActionTreeNode> nextNodes = new List<NextActionTreeNode>();
            foreach (T t in GetElements(context))
            {
                // Each element gets its own copy of the context because the NextActionTreeNode
                // keeps it. A shared dictionary would leave every entry holding the last element.
                // No analysis text is set.
                System.Collections.Generic.Dictionary<string, object> newContext = new System.Collections.Generic.Dictionary<string, object>(context);
                ModifyContextForSpecificElement(newContext, t);
                nextNodes.Add(new NextActionTreeNode(ChildList[0], newContext, null));
            }
            return nextNodes;
        }
    }
}
