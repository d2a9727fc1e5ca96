/*
 * Leaf node that always reports Failure, both when selecting and when analysing, and never chooses
 * an action. It still carries a name and an optional utility, so a utility-weighted parent can
 * draw it like any other child.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.AI.ActionTree
{
    /// <summary>
    /// Executes no actions and always returns Failure.
    /// </summary>
    class FailureNode : ActionTreeNode
    {
        public FailureNode(Game game, LazyText name, ICalculationNode utility = null)
            : base(game, name, utility)
        {
        }

        public FailureNode(Game game, string name, ICalculationNode utility = null)
            : this(game, LazyText.Get(name), utility) { }

        protected override ExecutionState SelectSpecific(System.Collections.Generic.Dictionary<string, object> context, out ICharacterAction chosenAction)
        {
            // With no action and a Failure result, a parent selector moves on to its next
            // candidate.
            chosenAction = null;
            return ExecutionState.Failure;
        }

        protected override ExpectedState AnalyzeSpecific(System.Collections.Generic.Dictionary<string, object> context, float branchProb, System.Collections.Generic.IList<ICharacterAction> actionList, IList<float> actionProbList)
        {
            return ExpectedState.Failure;
        }
    }
}
