/*
 * Wraps one child and swaps its Success and Failure, both when selecting and when analysing, while
 * Executing or Indeterminate results pass through unchanged. The node borrows the child's utility
 * when it has none of its own, and forwards action listing and next-node lookup straight to the
 * child.
 */
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.AI.ActionTree
{
    /// <summary>
    /// An inverter node inverts the output of its child. That is, when the child succeeds the decorator fails and vice-versa.
    /// </summary>
    internal class InverterDecorator : ActionTreeNode
    {

        public InverterDecorator(Game game, IActionTreeNode childNode = null)
            : base(game, null, null)
        {
            // A node built without a child must be given one before use, since the methods below
            // other than GetName read ChildList[0] without checking.
            if (childNode != null)
            {
                AddChildNode(childNode);
            }
        }

        public override LazyText GetName(Dictionary<string, object> context)
        {
            // Only an exact InverterDecorator appends its child's name in parentheses; derived
            // types keep the plain base name.
            if (GetType() == typeof(InverterDecorator))
            {
                LazyText result = LazyText.Get(base.GetName(context));
                if (ChildList.Count > 0)
                {
                    result.Append(" (");
                    // The child name is resolved under GetModifiedContext rather than the raw
                    // context.
                    result.Append(ChildList[0].GetName(GetModifiedContext(context)));
                    result.Append(")");
                }
                return result;
            }
            else
            {
                return base.GetName(context);
            }
        }

        protected override void ResetSpecific()
        {
            if (Utility == null)
            {
                // With no utility of its own, the inverter reports its child's utility, so parents
                // weigh it as they would weigh the child.
                Utility = ChildList[0].Utility;
            }
        }

        protected override ExecutionState SelectSpecific(Dictionary<string, object> context, out ICharacterAction chosenAction)
        {
            // Reselect last child if still executing
            if (LastExecutionState == ExecutionState.Executing)
            {
                // A child still executing is reselected; its final result is inverted here as well.
                ExecutionState continued = SelectChild(0, "Continuing Execution", context, false, out chosenAction);
                return continued == ExecutionState.Failure ? ExecutionState.Success
                    : continued == ExecutionState.Success ? ExecutionState.Failure
                    : ExecutionState.Executing;
            }

            ExecutionState result = SelectChild(0, "Executing child", context, false, out chosenAction);

            // A child that fails makes the inverter succeed and the reverse; Executing is passed
            // on so the child can be continued on the next call.
            if (result == ExecutionState.Failure)
            {
                return ExecutionState.Success;
            }
            else if (result == ExecutionState.Success)
            {
                return ExecutionState.Failure;
            }
            else
            {
                return ExecutionState.Executing;
            }
        }

        protected override ExpectedState AnalyzeSpecific(Dictionary<string, object> context, float branchProb, IList<ICharacterAction> actionList, IList<float> actionProbList)
        {
            ExpectedState result = ChildList[0].Analyze(context, branchProb, actionList, actionProbList);
            if (result == ExpectedState.Success)
            {
                return ExpectedState.Failure;
            }
            else if (result == ExpectedState.Failure)
            {
                return ExpectedState.Success;
            }
            else
            {
                // Indeterminate stays indeterminate, since the inverse of an unknown outcome is
                // still unknown.
                return ExpectedState.Indeterminate;
            }
        }

        protected override void AppendAllPossibleSpecific(Dictionary<string, object> context, IList<ICharacterAction> actionList)
        {
            ChildList[0].AppendAll(context, actionList);
        }

        protected override IEnumerable<NextActionTreeNode> GetNextNodesSpecific(Dictionary<string, object> context)
        {
            // Only the child is offered as the next node, under the unchanged context.
            return new NextActionTreeNode(ChildList[0], context).Yield();
        }
    }
}
