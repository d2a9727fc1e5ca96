/*
 * Runs a utility-ordered sequence over a list of elements plus a set of extra children. Child 0 is
 * tried once per element, with the context scoped to that element, and children 1 onward are tried
 * once each. All candidates share one utility list, with the element entries first and the extra
 * children after it, and the highest positive utility is tried next. Progress within an attempt
 * lives in ConsideredElements, ConsideredChildList, LastSelectedElement and
 * LastSelectedChildIndex, which carry across calls while a child keeps returning Executing.
 * Analysis walks the same order without that state, and GetNextNodes lists the candidates ranked
 * by utility.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.AI.ActionTree
{
    internal abstract class ForEachUtilitySequenceNode<T> : ForEachNode<T>
    {
        /// <summary>
        /// Index of the child selected last; 0 means the per-element child, in which case
        /// LastSelectedElement names the element whose scope it ran in.
        /// </summary>
        private int LastSelectedChildIndex;
        /// <summary>
        /// One flag per child marking children 1 onward that were already tried this attempt; entry
        /// 0 is never set here, since elements are tracked in ConsideredElements instead.
        /// </summary>
        private List<bool> ConsideredChildList;

        public ForEachUtilitySequenceNode(Game game, LazyText name, ICalculationNode utility, string elementToScopeName, IActionTreeNode childNode)
            : base(game, name, utility, elementToScopeName, childNode)
        {
        }

        public ForEachUtilitySequenceNode(Game game, string elementToScopeName, ICalculationNode utility, IActionTreeNode childNode = null)
            : this(game, null, utility, elementToScopeName, childNode)
        {
        }

        public ForEachUtilitySequenceNode(Game game, string elementToScopeName, IActionTreeNode childNode = null)
            : this(game, null, null, elementToScopeName, childNode)
        {
        }

        protected override void ResetSpecific()
        {
            // Clears the per-attempt child flags after the base reset; they are rebuilt when the
            // next attempt starts that is not a continuation.
            base.ResetSpecific();
            ConsideredChildList = null;
        }

        protected override ExecutionState SelectSpecific(Dictionary<string, object> context, out ICharacterAction chosenAction)
        {
            // A fresh attempt forgets every element and child tried before, while a continuation
            // keeps them so that tried candidates get no second turn.
            if (LastExecutionState != ExecutionState.Executing)
            {
                // New Attempt - reset state
                ConsideredElements = new HashSet<T>();
                ConsideredChildList = new List<bool>(ChildList.Count);
                for (int i = 0; i < ChildList.Count; i++)
                {
                    ConsideredChildList.Add(false);
                }
            }
            else
            {
                // The executing child was the per-element child, so its element scope is put back
                // into the context before it is reselected.
                if (LastSelectedChildIndex == 0)
                {
                    ModifyContextForSpecificElement(context, LastSelectedElement);
                }
                ExecutionState result = SelectChild(LastSelectedChildIndex, "Continuing Execution", context, false, out chosenAction);
                // Any result other than Success, Failure included, ends this call; on Success the
                // node goes on to pick the next candidate below.
                if (result != ExecutionState.Success)
                {
                    return result;
                }
            }

            // Find Highest Utility Element
            LogMessage(context, "Calculating utility of non-executed children");
            // elementList and the first part of utilities are index-aligned; e.g. with 3 untried
            // elements and 3 children, utilities holds 5 entries: indexes 0 to 2 for the elements
            // and 3 to 4 for children 1 and 2.
            List<T> elementList = new List<T>();
            List<float> utilities = new List<float>();
            foreach (T element in GetElements(context))
            {
                if (ConsideredElements.Contains(element))
                {
                    continue;
                }
                elementList.Add(element);
                // Each call rescopes the shared context, so after this loop it still holds the
                // last enumerated element when the utilities of children 1 onward are computed.
                ModifyContextForSpecificElement(context, element);
                utilities.Add(ChildList[0].Utility.GetValue(context));
            }
            for (int i = 1; i < ChildList.Count; i++)
            {
                if (ConsideredChildList[i])
                {
                    // A child already tried this attempt stays in the list at utility 0, which
                    // keeps the index mapping intact while making sure it cannot be picked.
                    utilities.Add(0);
                }
                else
                {
                    utilities.Add(ChildList[i].Utility.GetValue(context));
                }
            }

            // No Children Have Utility
            if (utilities.Count == 0)
            {
                // The list is empty only when no untried element remains and child 0 is the only
                // child; the sequence then counts as finished.
                chosenAction = null;
                return ExecutionState.Success;
            }

            // At Least One Child Can Be Selected
            ExecutionState lastResult;
            do
            {
                // Starting at 0 with a strict comparison means only positive utilities can win and
                // ties go to the lowest index; e.g. 0.4, 0.7, 0.7 picks index 1.
                float highestUtility = 0f;
                int selectedChildIndex = -1;
                for (int i = 0; i < utilities.Count; i++)
                {
                    if (utilities[i] > highestUtility)
                    {
                        selectedChildIndex = i;
                        highestUtility = utilities[i];
                    }
                }

                // Nothing positive is left, so every candidate has been tried or has no utility:
                // attempt state is cleared and the sequence reports Success.
                if (selectedChildIndex == -1)
                {
                    ConsideredChildList = null;
                    ConsideredElements = null;
                    LastSelectedElement = default(T);
                    chosenAction = null;
                    return ExecutionState.Success;
                }

                // Zeroed so that, if this candidate fails, the next pass of the loop picks the
                // next best one.
                utilities[selectedChildIndex] = 0;

                // In the 5-entry example, index 2 is an element, while index 4 maps to child 4 - 3
                // + 1 = 2.
                if (selectedChildIndex < elementList.Count)
                {
                    LastSelectedChildIndex = 0;
                    LastSelectedElement = elementList[selectedChildIndex];
                    ConsideredElements.Add(LastSelectedElement);
                    // Needed because the utility loop left the context scoped to the last
                    // enumerated element, not the chosen one.
                    ModifyContextForSpecificElement(context, LastSelectedElement);
                }
                else
                {
                    LastSelectedChildIndex = (selectedChildIndex - elementList.Count) + 1;
                    ConsideredChildList[LastSelectedChildIndex] = true;
                }

                // The loop retries only on Failure; Success or Executing from the chosen child is
                // returned, and the considered sets remember the choice for the next call.
                lastResult = SelectChild(LastSelectedChildIndex, "Child with Highest Utility", context, true, out chosenAction);
            }
            while (lastResult == ExecutionState.Failure);

            return lastResult;
        }

        protected override ExpectedState AnalyzeSpecific(Dictionary<string, object> context, float branchProb, IList<ICharacterAction> actionList, IList<float> actionProbList)
        {
            // Find Highest Utility Element
            List<T> elementList = new List<T>();
            // Analysis ignores the considered sets and ranks every element and child afresh, using
            // the same index layout as selection.
            List<float> utilities = new List<float>();
            foreach (T element in GetElements(context))
            {
                elementList.Add(element);
                ModifyContextForSpecificElement(context, element);
                utilities.Add(ChildList[0].Utility.GetValue(context));
            }
            for (int i = 1; i < ChildList.Count; i++)
            {
                utilities.Add(ChildList[i].Utility.GetValue(context));
            }

            // No Children Have Utility
            if (utilities.Count == 0)
            {
                return ExpectedState.Success;
            }

            // At Least One Child Can Be Selected
            ExpectedState lastResult;
            do
            {
                float highestUtility = 0f;
                int selectedChildIndex = -1;
                for (int i = 0; i < utilities.Count; i++)
                {
                    if (utilities[i] > highestUtility)
                    {
                        selectedChildIndex = i;
                        highestUtility = utilities[i];
                    }
                }

                if (selectedChildIndex == -1)
                {
                    return ExpectedState.Success;
                }

                utilities[selectedChildIndex] = 0;

                if (selectedChildIndex < elementList.Count)
                {
                    LastSelectedChildIndex = 0;
                    ModifyContextForSpecificElement(context, elementList[selectedChildIndex]);
                }
                else
                {
                    LastSelectedChildIndex = (selectedChildIndex - elementList.Count) + 1;
                }

                // Candidates are analysed in descending utility as long as each result is not
                // Failure; the first Failure ends the loop and is returned, and Success is
                // returned once no positive utility is left.
                lastResult = ChildList[LastSelectedChildIndex].Analyze(context, branchProb, actionList, actionProbList);
            }
            while (lastResult != ExpectedState.Failure);

            return lastResult;
        }

        protected override void AppendAllPossibleSpecific(Dictionary<string, object> context, IList<ICharacterAction> actionList)
        {
            // Each element is scoped in turn and child 0 appends its possible actions under it,
            // followed by children 1 onward under the context as it stands after the last element.
            foreach (T element in GetElements(context))
            {
                ModifyContextForSpecificElement(context, element);
                ChildList[0].AppendAll(context, actionList);
            }
            for (int i = 1; i < ChildList.Count; i++)
            {
                ChildList[i].AppendAll(context, actionList);
            }
        }


        protected override IEnumerable<NextActionTreeNode> GetNextNodesSpecific(Dictionary<string, object> context)
        {
            var result = new List<NextActionTreeNode>();
            var utilityList = new List<float>();

            foreach (T element in GetElements(context))
            {
                // Each element gets its own copy of the context so the returned entries keep
                // distinct scopes, unlike the shared context that selection mutates.
                var elementContext = new Dictionary<string, object>(context);
                ModifyContextForSpecificElement(elementContext, element);
                result.Add(new NextActionTreeNode(ChildList[0], elementContext));
                utilityList.Add(ChildList[0].Utility.GetValue(elementContext));
            }

            result.AddRange(ChildList.Skip(1).Select(n => new NextActionTreeNode(n, context)));
            // Children 1 onward use the caller's context unchanged, and a child without a utility
            // counts as 0 here.
            utilityList.AddRange(ChildList.Skip(1).Select(n => { return (n.Utility == null) ? 0 : n.Utility.GetValue(context); }));

            var sortedList = result.GetSortedByDescending(utilityList);

            for (int i = 0; i < sortedList.Count; i++)
            {
                // Labels each entry with its rank and its utility to two decimals; e.g. the top
                // entry with utility 2.5 becomes "0 - (2.50)".
                sortedList[i].Item1.Analysis = i.ToString() + " - (" + sortedList[i].Item2.ToString("n2") + ")";
            }

            return sortedList.Select(n => n.Item1);
        }
    }
}
