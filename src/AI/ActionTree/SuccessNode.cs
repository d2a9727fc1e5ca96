/*
 * Always reports Success without choosing an action; the code here never runs or inspects a child,
 * either when selecting or when analysing.
 */
using System.Collections.Generic;
using Telmetra.StarDynasties.Engine.Utility;
using Telmetra.StarDynasties.Engine.Text;
using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;

namespace Telmetra.StarDynasties.Engine.AI.ActionTree
{
    /// <summary>
    /// A success node is a decorator node that always returns a successful result, regardless of the output of the child.
    /// </summary>
    internal class SuccessNode : ActionTreeNode
    {
        public SuccessNode(Game game, LazyText name, ICalculationNode utility = null)
            : base(game, name, utility)
        { }

        /// <summary>
        /// A plain string name is wrapped through LazyText.Get before it reaches the main
        /// constructor.
        /// </summary>
        public SuccessNode(Game game, string name, ICalculationNode utility = null)
            : this(game, LazyText.Get(name), utility)
        { }

        public SuccessNode(Game game)
            : base(game, null, null)
        { }

        protected override ExecutionState SelectSpecific(Dictionary<string, object> context, out ICharacterAction chosenAction)
        {
            // With no action chosen, a parent sequence moves straight on to its next child and a
            // parent selector stops here.
            chosenAction = null;
            return ExecutionState.Success;
        }

        protected override ExpectedState AnalyzeSpecific(Dictionary<string, object> context, float branchProb, IList<ICharacterAction> actionList, IList<float> actionProbList)
        {
            return ExpectedState.Success;
        }
    }
}
