/*
 * Weighted random selector. There is one candidate per element, each running child 0 with that
 * element in the context, and each of children 1..n is a candidate in its own right. Candidates
 * are drawn with Game.Probability.WeightedOutcome over their utility values and tried until one
 * does not fail. Each drawn weight is set to zero, and a draw that lands on zero weight ends with
 * Failure. The per-run fields let an Executing candidate be resumed. Analysis goes through
 * candidates in descending probability order, and GetNextNodes reports each candidate's share as a
 * percentage.
 */
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.AI.ActionTree
{
    /// <summary>
    /// A node class that loops over a set of elements and probabilitistically
    /// selects one based on the utility. Returns StateIfEmpty if the set is empty and
    /// Failure if all the elements return Failure.
    /// </summary>
    abstract class ForEachUtilitySelectorNode<T> : ForEachNode<T>
    {
        /// <summary>
        /// Select returns this when no candidate is left. Analyze maps only Success to Success and
        /// every other value to Failure.
        /// </summary>
        readonly ExecutionState StateIfEmpty;

        /// <summary>
        /// 0 means the chosen candidate was an element run through child 0. Any other value is an
        /// index into ChildList for an extra child. AnalyzeSpecific overwrites this field as well.
        /// </summary>
        int LastSelectedChildIndex;
        /// <summary>
        /// One flag per ChildList index. Slot 0 is not used, because element candidates are tracked
        /// in ConsideredElements.
        /// </summary>
        List<bool> ConsideredChildList;

        public ForEachUtilitySelectorNode(Game game, LazyText name, ICalculationNode utility, string elementToScopeName, IActionTreeNode childNode, ExecutionState stateIfEmpty = ExecutionState.Failure)
            : base(game, name, utility, elementToScopeName, childNode)
        {
            StateIfEmpty = stateIfEmpty;
        }

        public ForEachUtilitySelectorNode(Game game, ICalculationNode utility, string elementToScopeName, IActionTreeNode childNode, ExecutionState stateIfEmpty = ExecutionState.Failure)
            : this(game, (LazyText)null, utility, elementToScopeName, childNode, stateIfEmpty)
        { }

        public ForEachUtilitySelectorNode(Game game, string elementToScopeName, IActionTreeNode childNode, ExecutionState stateIfEmpty = ExecutionState.Failure)
            : this(game, (LazyText)null, (ICalculationNode)null, elementToScopeName, childNode, stateIfEmpty)
        { }

        public ForEachUtilitySelectorNode(Game game, string elementToScopeName, IActionTreeNode childNode = null)
            : this(game, (LazyText)null, (ICalculationNode)null, elementToScopeName, childNode, ExecutionState.Failure)
        { }

        public override LazyText GetName(System.Collections.Generic.Dictionary<string, object> context)
        {
            return LazyText.Get(base.GetName(context), " (OnEmpty=" + StateIfEmpty.ToString() + ")");
        }

        protected override void ResetSpecific()
        {
            base.ResetSpecific();
            ConsideredChildList = null;
        }

        protected override ExecutionState SelectSpecific(System.Collections.Generic.Dictionary<string, object> context, out ICharacterAction chosenAction)
        {
            // Resume previous action
            if (LastExecutionState != ExecutionState.Executing)
            {
                // A fresh run starts with every extra child unmarked.
                ConsideredElements = new HashSet<T>();
                ConsideredChildList = new List<bool>(ChildList.Count);
                for (int i = 0; i < ChildList.Count; i++)
                    ConsideredChildList.Add(false);
            }
            else
            {
                // Only an element candidate needs its element put back into the context. Extra
                // children run with the node's own context.
                if (LastSelectedChildIndex == 0)
                    ModifyContextForSpecificElement(context, LastSelectedElement);
                ExecutionState state = SelectChild(LastSelectedChildIndex, "Continuing Execution", context, /* trackutility= */false, out chosenAction);
                // A failed resume falls through to a new draw. The failed candidate is already
                // marked as considered, so it is not drawn again.
                if (state != ExecutionState.Failure)
                    return state;
            }

            // Calculate the utility of the elements and children not yet considered
            LogMessage(context, "Calculating utility of non-executed children", null);
            // Index layout: unconsidered elements come first, in elementList order, followed by
            // one slot for each ChildList index 1..n. Example: 2 elements and 2 extra children
            // give indexes 0 and 1 for the elements, 2 for child 1 and 3 for child 2. Extra
            // children that were already considered keep a zero-weight slot so the mapping stays
            // aligned.
            List<T> elementList = new List<T>();
            List<float> nodeUtilityList = new List<float>();
            foreach (T t in GetElements(context))
            {
                if (!ConsideredElements.Contains(t))
                {
                    elementList.Add(t);
                    ModifyContextForSpecificElement(context, t);
                    // The utility of child 0 is evaluated with each element in the context. The
                    // context is left holding the last element visited until a candidate is drawn.
                    nodeUtilityList.Add(ChildList[0].Utility.GetValue(context));
                }
            }

            for (int i = 1; i < ChildList.Count; i++)
            {
                if (ConsideredChildList[i])
                    nodeUtilityList.Add(0);
                else
                    nodeUtilityList.Add(ChildList[i].Utility.GetValue(context));
            }

            // Special case: if there aren't elements, return StateIfEmpty
            if (nodeUtilityList.Count == 0)
            {
                chosenAction = null;
                return StateIfEmpty;
            }

            int bestNodeIndex;
            string analysis;
            ExecutionState returnState;
            do
            {
                bestNodeIndex = Game.Probability.WeightedOutcome(nodeUtilityList);
                // A zero-weight draw means no viable candidate is left. The run state is cleared
                // and Failure is returned.
                if (nodeUtilityList[bestNodeIndex] == 0)
                {
                    ConsideredChildList = null;
                    ConsideredElements = null;
                    LastSelectedElement = default(T);
                    chosenAction = null;
                    return ExecutionState.Failure;
                }

                if (IsLogging)
                {
                    // The share is computed before the weight is cleared. For example, weights 3
                    // and 1 with 3 drawn give 3*100/4 = 75.00%.
                    float sum = nodeUtilityList.Sum();
                    analysis = (nodeUtilityList[bestNodeIndex] * 100 / sum).ToString("n2") + "%";
                }
                else
                    analysis = string.Empty;
                // Zeroing the weight stops the candidate from being drawn again.
                nodeUtilityList[bestNodeIndex] = 0; // exclude node from being selected again

                if (bestNodeIndex < elementList.Count)
                {
                    LastSelectedChildIndex = 0;
                    LastSelectedElement = elementList[bestNodeIndex];
                    ConsideredElements.Add(LastSelectedElement);
                    ModifyContextForSpecificElement(context, LastSelectedElement);
                }
                else
                {
                    // Maps the list index back to a child. For example, index 2 with 2 elements
                    // gives ChildList[1].
                    LastSelectedChildIndex = bestNodeIndex - elementList.Count + 1;
                    ConsideredChildList[LastSelectedChildIndex] = true;
                }

                returnState = SelectChild(LastSelectedChildIndex, analysis, context, /* trackutility= */true, out chosenAction);
            }
            while (returnState == ExecutionState.Failure);
            return returnState;
        }

        protected override ExpectedState AnalyzeSpecific(System.Collections.Generic.Dictionary<string, object> context, float branchProb, IList<ICharacterAction> actionList, IList<float> actionProbList)
        {
            // Every element and extra child is included here, whether or not it was considered,
            // and the utilities are normalised into probabilities. Example: utilities 2 and 6 give
            // 0.25 and 0.75, and the 0.75 candidate is analysed first with branchProb*0.75.
            List<T> elements = new List<T>();
            List<float> utilities = new List<float>();
            List<float> utilityProbs = new List<float>();

            float total = 0;
            foreach (T t in GetElements(context))
            {
                elements.Add(t);
                ModifyContextForSpecificElement(context, t);

                float nodeUtility = ChildList[0].Utility.GetValue(context);
                utilities.Add(nodeUtility);
                total += nodeUtility;
            }

            for (int i = 1; i < ChildList.Count; i++)
            {
                float nodeUtility = ChildList[i].Utility.GetValue(context);
                utilities.Add(nodeUtility);
                total += nodeUtility;
            }

            // Special case: if there aren't elements, return Success only if StateIfEmpty is Success
            if (utilities.Count == 0)
            {
                if (StateIfEmpty != ExecutionState.Success)
                    return ExpectedState.Failure;
                return ExpectedState.Success;
            }

            // When the total is zero, every probability is NaN. NaN never compares greater than 0,
            // so the loop below returns Failure straight away.
            for (int i = 0; i < utilities.Count; i++)
                utilityProbs.Add(utilities[i] / total);

            // Analyze the children in order of descending probability
            bool attemptedNode = false;
            while (true)
            {
                // Picks the highest remaining probability. Ties go to the lowest index because the
                // comparison is strict.
                int bestProbIndex = 0;
                float bestProb = 0f;
                for (int i = 0; i < utilityProbs.Count; i++)
                {
                    if (utilityProbs[i] > bestProb)
                    {
                        bestProb = utilityProbs[i];
                        bestProbIndex = i;
                    }
                }

                // All candidates are used up. The result is Success if any analysed candidate did
                // not return Failure, and Failure otherwise. Unlike the other nodes shown, it
                // never returns Indeterminate.
                if (bestProb == 0)
                {
                    if (!attemptedNode)
                        return ExpectedState.Failure;
                    return ExpectedState.Success;
                }

                if (bestProbIndex < elements.Count)
                {
                    LastSelectedChildIndex = 0;
                    ModifyContextForSpecificElement(context, elements[bestProbIndex]);
                }
                else
                    LastSelectedChildIndex = bestProbIndex - elements.Count + 1;

                if (ChildList[LastSelectedChildIndex].Analyze(context, branchProb * utilityProbs[bestProbIndex], actionList, actionProbList)
                    != ExpectedState.Failure)
                    attemptedNode = true;
                // Clearing the probability takes this candidate out of later passes.
                utilityProbs[bestProbIndex] = 0f;
            }
        }

        protected override void AppendAllPossibleSpecific(System.Collections.Generic.Dictionary<string, object> context, IList<ICharacterAction> actionList)
        {
            foreach (T t in GetElements(context))
            {
                ModifyContextForSpecificElement(context, t);
                ChildList[0].AppendAll(context, actionList);
            }

            // Extra children are collected once, with the node's context, after every element has
            // been run through child 0.
            for (int i = 1; i < ChildList.Count; i++)
                ChildList[i].AppendAll(context, actionList);
        }

        protected override IEnumerable<NextActionTreeNode> GetNextNodesSpecific(System.Collections.Generic.Dictionary<string, object> context)
        {
            List<NextActionTreeNode> nextNodes = new List<NextActionTreeNode>();
            List<float> nodeUtilityList = new List<float>();
            foreach (T t in GetElements(context))
            {
                // Each element gets its own copy of the context for its view. Extra children share
                // the node's context.
                System.Collections.Generic.Dictionary<string, object> newContext = new System.Collections.Generic.Dictionary<string, object>(context);
                ModifyContextForSpecificElement(newContext, t);
                nextNodes.Add(new NextActionTreeNode(ChildList[0], newContext, null));
                nodeUtilityList.Add(ChildList[0].Utility.GetValue(newContext));
            }

            nextNodes.AddRange(ChildList.Skip(1).Select(n => new NextActionTreeNode(n, context, null)));
            // A child without a utility gets weight 0 here.
            nodeUtilityList.AddRange(ChildList.Skip(1).Select(n => n.Utility == null ? 0 : n.Utility.GetValue(context)));

            float sum = nodeUtilityList.Sum();
            // When the total weight is zero, every candidate shows 0.00% and the order is left
            // unchanged.
            if (sum == 0)
                foreach (NextActionTreeNode node in nextNodes)
                    node.Analysis = "0.00%";
            else
            {
                for (int i = 0; i < nextNodes.Count; i++)
                    nextNodes[i].Analysis = (nodeUtilityList[i] * 100 / sum).ToString("n2") + "%";
                // Reorders the nodes with the utilities as keys through GetSortedByDescending. The
                // percentages were attached beforehand, so each node keeps its own share.
                nextNodes = nextNodes.GetSortedByDescending(nodeUtilityList).Select(n => n.Item1).ToList();
            }
            return nextNodes;
        }
    }
}
