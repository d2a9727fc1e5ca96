/*
 * Runs the single child for each element and continues only while each run returns Success. The
 * first Failure or Executing is returned at once. Success is returned when all elements succeed,
 * and also when there are none. While the child is Executing, ConsideredElements is kept between
 * calls. After a resumed Success, the loop therefore carries on with the elements not yet run,
 * rather than starting over.
 */
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.AI.ActionTree
{
    /// <summary>
    /// A node class that loops over a set of elements
    /// </summary>
    abstract class ForEachSequenceNode<T> : ForEachNode<T>
    {
        public ForEachSequenceNode(Game game, LazyText name, ICalculationNode utility, string elementToScopeName, IActionTreeNode childNode)
            : base(game, name, utility, elementToScopeName, childNode)
        {
        }

        public ForEachSequenceNode(Game game, ICalculationNode utility, string elementToScopeName, IActionTreeNode childNode)
            : this(game, (LazyText)null, utility, elementToScopeName, childNode)
        { }

        public ForEachSequenceNode(Game game, string elementToScopeName, IActionTreeNode childNode)
            : this(game, (LazyText)null, (ICalculationNode)null, elementToScopeName, childNode)
        { }

        protected override ExecutionState SelectSpecific(System.Collections.Generic.Dictionary<string, object> context, out ICharacterAction chosenAction)
        {
            // Resume previous action
            if (LastExecutionState != ExecutionState.Executing)
                ConsideredElements = new HashSet<T>();
            else
            {
                ModifyContextForSpecificElement(context, LastSelectedElement);
                ExecutionState state = SelectChild(0, "Continuing Execution", context, /* trackutility= */false, out chosenAction);
                // Success moves on to the next element. Failure or Executing is passed up. A
                // Failure is also stored in LastExecutionState, so the next Select starts a fresh
                // pass.
                if (state != ExecutionState.Success)
                    return state;
            }
            // Example: elements A, B, C where A succeeds and B returns Executing. The node returns
            // Executing. On the next call B is resumed, and if it succeeds the loop skips A and B
            // and runs only C.
            foreach (T t in GetElements(context))
            {
                if (!ConsideredElements.Contains(t))
                {
                    ConsideredElements.Add(t);
                    LastSelectedElement = t;
                    ModifyContextForSpecificElement(context, LastSelectedElement);
                    ExecutionState state = SelectChild(0, "Next element in sequence", context, /* trackutility= */false, out chosenAction);
                    if (state != ExecutionState.Success)
                        return state;
                }
            }

            chosenAction = null;
            // An empty element set counts as Success.
            return ExecutionState.Success;
        }

        protected override ExpectedState AnalyzeSpecific(System.Collections.Generic.Dictionary<string, object> context, float branchProb, IList<ICharacterAction> actionList, IList<float> actionProbList)
        {
            foreach (T t in GetElements(context))
            {
                ModifyContextForSpecificElement(context, t);
                // Only Failure stops the analysis, so Indeterminate results are treated like
                // Success. For example, Success, Indeterminate gives Success.
                if (ChildList[0].Analyze(context, branchProb, actionList, actionProbList)
                    == ExpectedState.Failure)
                    return ExpectedState.Failure;
            }

            return ExpectedState.Success;
        }

        protected override void AppendAllPossibleSpecific(System.Collections.Generic.Dictionary<string, object> context, IList<ICharacterAction> actionList)
        {
            foreach (T t in GetElements(context))
            {
                ModifyContextForSpecificElement(context, t);
                // Collects the possible actions of the child for every element.
                ChildList[0].AppendAll(context, actionList);
            }
        }

        protected override IEnumerable<NextActionTreeNode> GetNextNodesSpecific(System.Collections.Generic.Dictionary<string, object> context)
        {
            List<NextActionTreeNode> nextNodes = new List<NextActionTreeNode>();
            foreach (T t in GetElements(context))
            {
                // Each element gets its own copy of the context because the NextActionTreeNode
                // keeps it.
                System.Collections.Generic.Dictionary<string, object> newContext = new System.Collections.Generic.Dictionary<string, object>(context);
                ModifyContextForSpecificElement(newContext, t);
                nextNodes.Add(new NextActionTreeNode(ChildList[0], newContext, null));
            }
            return nextNodes;
        }
    }
}
