/*
 * Picks children of an action-tree node in descending utility order and runs them as a sequence,
 * stopping at the first child whose selection does not return Success. SelectSpecific keeps a
 * per-child considered flag and the index of the last chosen child, so a child still Executing is
 * resumed on the next call and children already tried in the pass are skipped. AnalyzeSpecific
 * walks the same order without those flags to estimate the outcome. AppendAllPossibleSpecific
 * gathers actions from every child whatever its utility, and GetNextNodesSpecific lists the
 * children ranked by utility.
 */
using System.Collections.Generic;
using System.Linq;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Utility;

namespace Telmetra.StarDynasties.Engine.AI.ActionTree
{
    class UtilitySequenceNode : ActionTreeNode
    {
        /// <summary>
        /// Index into ChildList of the child most recently passed to SelectChild, or -1 when no
        /// remaining child had a positive utility; the next SelectSpecific call resumes this child
        /// if the node was left Executing.
        /// </summary>
        private int LastSelectedChildIndex;
        /// <summary>
        /// One flag per child, set once that child has been chosen in the current pass; kept
        /// between calls while Executing so a resumed pass does not pick the same child again.
        /// </summary>
        private List<bool> ConsideredChildList;

        public UtilitySequenceNode(Game game, LazyText name, ICalculationNode utility) :
            base(game, name, utility)
        {
        }

        public UtilitySequenceNode(Game game, ICalculationNode utility = null) : this(game, (LazyText)null, utility)
        {
        }

        protected override void ResetSpecific()
        {
            // SelectSpecific rebuilds the flags at the start of any pass that is not continuing
            // from Executing.
            this.ConsideredChildList = null;
        }

        protected override ExecutionState SelectSpecific(Dictionary<string, object> context, out ICharacterAction chosenAction)
        {
            if (this.LastExecutionState != ExecutionState.Executing)
            {
                // A fresh pass starts with every child unconsidered, one entry per child so the
                // list can be indexed by child position.
                this.ConsideredChildList = new List<bool>(this.ChildList.Count);
                for (int i = 0; i < this.ChildList.Count; i++)
                {
                    this.ConsideredChildList.Add(false);
                }
            }
            else
            {
                // Re-enters the child that was running; any result other than Success ends this
                // call with that result, while Success lets the sequence go on to the next untried
                // child.
                ExecutionState result = this.SelectChild(this.LastSelectedChildIndex, "Continuing Execution", context, false, out chosenAction);
                if (result != ExecutionState.Success)
                {
                    return result;
                }
            }

            this.LogMessage(context, "Calculating utility of non-executed children");
            List<float> utilityList = new List<float>();
            for (int i = 0; i < this.ChildList.Count; i++)
            {
                if (this.ConsideredChildList[i])
                {
                    // Children already tried get utility 0, which the strict greater-than test
                    // below never selects.
                    utilityList.Add(0);
                }
                else
                {
                    utilityList.Add(this.ChildList[i].Utility.GetValue(context));
                }
            }

            ExecutionState childResult;
            do
            {
                // Starting at 0 with a strict comparison means a child needs utility above zero to
                // be chosen, and ties go to the lower index. Example: utilities [0.3, 0.7, 0] pick
                // index 1, then 0, then none.
                float maxUtility = 0;
                this.LastSelectedChildIndex = -1;
                for (int i = 0; i < this.ChildList.Count; i++)
                {
                    if (utilityList[i] > maxUtility)
                    {
                        this.LastSelectedChildIndex = i;
                        maxUtility = utilityList[i];
                    }
                }
                // No positive utility left means every eligible child has already run successfully
                // or was never worth running, so the sequence succeeds with no action.
                if (this.LastSelectedChildIndex == -1)
                {
                    chosenAction = null;
                    return ExecutionState.Success;
                }
                // Zeroing the chosen entry stops the next iteration from picking it again; the
                // loop repeats only while the selected child reports Success.
                utilityList[this.LastSelectedChildIndex] = 0;
                this.ConsideredChildList[this.LastSelectedChildIndex] = true;
            } while ((childResult = this.SelectChild(this.LastSelectedChildIndex, "Child with Highest Utility", context, true, out chosenAction)) == ExecutionState.Success);
            return childResult;
        }

        protected override ExpectedState AnalyzeSpecific(Dictionary<string, object> context, float branchProb, IList<ICharacterAction> actionList, IList<float> actionProbList)
        {
            // Utilities are computed for all children with no considered flags, so analysis always
            // models a fresh pass.
            List<float> utilityList = new List<float>();
            for (int i = 0; i < this.ChildList.Count; i++)
            {
                utilityList.Add(this.ChildList[i].Utility.GetValue(context));
            }
            // Same descending-utility walk as SelectSpecific but through Analyze: Failure is
            // returned as soon as a child's expected state is Failure, Success once no positive
            // utility remains. LastSelectedChildIndex is used as the loop index here too.
            do
            {
                float maxUtility = 0;
                this.LastSelectedChildIndex = -1;
                for (int i = 0; i < this.ChildList.Count; i++)
                {
                    if (utilityList[i] > maxUtility)
                    {
                        this.LastSelectedChildIndex = i;
                        maxUtility = utilityList[i];
                    }
                }
                if (this.LastSelectedChildIndex == -1)
                {
                    return ExpectedState.Success;
                }
                utilityList[this.LastSelectedChildIndex] = 0;
            } while (this.ChildList[this.LastSelectedChildIndex].Analyze(context, branchProb, actionList, actionProbList) != ExpectedState.Failure);
            return ExpectedState.Failure;
        }

        protected override void AppendAllPossibleSpecific(Dictionary<string, object> context, IList<ICharacterAction> actionList)
        {
            for (int i = 0; i < this.ChildList.Count; i++)
            {
                this.ChildList[i].AppendAll(context, actionList);
            }
        }

        protected override IEnumerable<NextActionTreeNode> GetNextNodesSpecific(Dictionary<string, object> context)
        {
            List<NextActionTreeNode> childList = this.ChildList.Select(n => new NextActionTreeNode(n, context)).ToList();
            // A child without a utility node is ranked with 0 instead of being evaluated.
            List<float> utilityList = this.ChildList.Select(n => n.Utility == null ? 0 : n.Utility.GetValue(context)).ToList();
            List<Tuple<NextActionTreeNode, float>> sortedList = childList.GetSortedByDescending(utilityList);
            for (int i = 0; i < sortedList.Count; i++)
            {
                // Labels each node with its rank and utility, e.g. the top child with utility 0.7
                // gets "0 - (0.70)"; "n2" formats with two decimals and the current culture's
                // separators.
                sortedList[i].Item1.Analysis = i + " - (" + sortedList[i].Item2.ToString("n2") + ")";
            }
            return sortedList.Select(n => n.Item1);
        }
    }
}
