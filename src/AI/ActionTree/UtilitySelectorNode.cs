/*
 * Picks among its children by utility and tries the picked child; on Failure it picks again among
 * the rest until a child does not fail or no positive utility remains. Picks go through
 * Game.Probability.WeightedOutcome on the current utility list, and ConsideredChildList remembers
 * which children were already tried during an attempt that spans several calls. Analysis instead
 * walks the children from the largest share of total utility down, and GetNextNodes ranks them the
 * same way.
 */
using System.Linq;
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.AI.ActionTree
{
    internal class UtilitySelectorNode : ActionTreeNode
    {
        /// <summary>
        /// Index of the child picked last, which a continuation reselects.
        /// </summary>
        private int LastSelectedChild;
        /// <summary>
        /// One flag per child marking those already tried in the current attempt; it is cleared by
        /// ResetSpecific and when the attempt runs out of candidates.
        /// </summary>
        private List<bool> ConsideredChildList;

        public UtilitySelectorNode(Game game, LazyText name, ICalculationNode utility)
            : base(game, name, utility)
        { }

        public UtilitySelectorNode(Game game, ICalculationNode utility = null)
            : this(game, null, utility)
        { }

        protected override void ResetSpecific()
        {
            ConsideredChildList = null;
        }

        protected override ExecutionState SelectSpecific(Dictionary<string, object> context, out ICharacterAction chosenAction)
        {
            if (LastExecutionState != ExecutionState.Executing)
            {
                // New Attempt - reset state
                ConsideredChildList = new List<bool>(ChildList.Count);

                for (int i = 0; i < ChildList.Count; i++)
                {
                    ConsideredChildList.Add(false);
                }
            }
            else
            {
                // Reselect last child which returned Running
                ExecutionState result = SelectChild(LastSelectedChild, "Continuing Execution", context, false, out chosenAction);

                // A continued child that fails does not end the node; the code falls through and
                // picks again among the untried children.
                if (result != ExecutionState.Failure)
                {
                    return result;
                }
            }

            // Find Highest Utility Child
            LogMessage(context, "Calculating utility of non-executed children");
            List<float> utilities = new List<float>();
            for (int i = 0; i < ChildList.Count; i++)
            {
                if (ConsideredChildList[i])
                {
                    // Tried children stay in the list at utility 0, which keeps list indexes equal
                    // to child indexes.
                    utilities.Add(0);
                }
                else
                {
                    utilities.Add(ChildList[i].Utility.GetValue(context));
                }
            }

            ExecutionState lastResult;
            do
            {
                LastSelectedChild = Game.Probability.WeightedOutcome(utilities);

                // A pick that lands on a zero-utility entry ends the attempt with Failure and
                // clears the tried flags.
                if (utilities[LastSelectedChild] == 0)
                {
                    ConsideredChildList = null;
                    chosenAction = null;
                    return ExecutionState.Failure;
                }

                string select;
                if (IsLogging)
                {
                    float total = utilities.Sum();
                    // The log label is the picked child's share of the utilities still in play;
                    // e.g. with utilities 1 and 3 and index 1 picked, it shows 75.00%.
                    select = ((utilities[LastSelectedChild] * 100) / total).ToString("n2") + "%";
                }
                else
                {
                    select = string.Empty;
                }

                // Zeroing and marking before running means a failed child is not picked again in
                // this attempt, including on later calls while the attempt stays open.
                utilities[LastSelectedChild] = 0;
                ConsideredChildList[LastSelectedChild] = true;
                lastResult = SelectChild(LastSelectedChild, select, context, true, out chosenAction);
            }
            while (lastResult == ExecutionState.Failure);

            return lastResult;
        }

        protected override ExpectedState AnalyzeSpecific(Dictionary<string, object> context, float branchProb, IList<ICharacterAction> actionList, IList<float> actionProbList)
        {
            List<float> utility = new List<float>();
            List<float> probability = new List<float>();

            float sumUtility = 0f;

            for (int i = 0; i < ChildList.Count; i++)
            {
                float childUtility = ChildList[i].Utility.GetValue(context);
                utility.Add(childUtility);
                sumUtility += childUtility;
            }
            for (int i = 0; i < utility.Count; i++)
            {
                // Each utility becomes its share of the sum. For example, 1, 3 gives 0.25, 0.75.
                // If the sum is 0, every share is 0.
                probability.Add(sumUtility == 0f ? 0f : utility[i] / sumUtility);
            }

            bool successFound = false;
            while (true)
            {
                // Starting from index 0 with a strict comparison makes ties go to the lowest
                // index; once every share is 0 the probe stays at index 0 and the check below ends
                // the loop.
                LastSelectedChild = 0;
                float highestUtility = 0f;
                for (int i = 0; i < probability.Count; i++)
                {
                    if (probability[i] > highestUtility)
                    {
                        LastSelectedChild = i;
                        highestUtility = probability[i];
                    }
                }

                if (probability[LastSelectedChild] == 0f)
                {
                    // The analysis succeeds if any analysed child was not a certain Failure; e.g.
                    // shares 0.25 and 0.75 analyse child 1 first with branchProb times 0.75, then
                    // child 0 with branchProb times 0.25.
                    if (successFound)
                    {
                        return ExpectedState.Success;
                    }
                    else
                    {
                        return ExpectedState.Failure;
                    }
                }

                if (ChildList[LastSelectedChild].Analyze(context, branchProb * probability[LastSelectedChild], actionList, actionProbList) != ExpectedState.Failure)
                {
                    successFound = true;
                }

                // Zeroing the share moves the walk on to the next largest.
                probability[LastSelectedChild] = 0f;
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
            var result = ChildList.Select(n => new NextActionTreeNode(n, context)).ToList();
            // A child without a utility counts as 0 here.
            var utility = ChildList.Select(n => (n.Utility == null) ? 0 : n.Utility.GetValue(context)).ToList();
            float sum = utility.Sum();

            // With a zero total every child is labelled 0.00% and the list keeps child order;
            // otherwise each child gets its percentage share and the list is sorted by utility,
            // largest first.
            if (sum == 0)
            {
                foreach (var r in result)
                {
                    r.Analysis = "0.00%";
                }
            }
            else
            {
                for (int i = 0; i < result.Count; i++)
                {
                    result[i].Analysis = ((utility[i] * 100) / sum).ToString("n2") + "%";
                }
                var sortedList = result.GetSortedByDescending(utility).Select(n => n.Item1);
                result = sortedList.ToList();
            }

            return result;
        }
    }
}
