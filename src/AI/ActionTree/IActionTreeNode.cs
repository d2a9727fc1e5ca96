/*
 * Contract for one action-tree node, where every call takes the same string-keyed context
 * dictionary. Select returns an ExecutionState and passes the chosen action back through an out
 * parameter. Analyze returns an ExpectedState and appends to action and probability lists that the
 * caller owns.
 */
using System.Collections.Generic;

using Telmetra.StarDynasties.Engine.Actions;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;
using Telmetra.StarDynasties.Engine.Text;

namespace Telmetra.StarDynasties.Engine.AI.ActionTree
{
    interface IActionTreeNode
    {
        void Reset();
        ICalculationNode Utility { get; }
        LazyText GetName(Dictionary<string, object> context);
        ExecutionState Select(Dictionary<string, object> context, out ICharacterAction chosenAction);
        ExpectedState Analyze(Dictionary<string, object> context, float branchProb, IList<ICharacterAction> actionList, IList<float> actionProbList);
        void AppendAll(Dictionary<string, object> context, IList<ICharacterAction> actionList);
        IEnumerable<NextActionTreeNode> GetNextNodes(Dictionary<string, object> context);
    }
}
