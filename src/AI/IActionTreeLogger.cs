/*
 * Logging hooks for action-tree traversal, each given the current context. One records a node's
 * selection result, one records the child a node picks along with an analysis string and a utility
 * node, and one records free-form messages.
 */
using System.Collections.Generic;

using Telmetra.StarDynasties.Engine.AI.ActionTree;
using Telmetra.StarDynasties.Engine.AI.CalculationTree;

namespace Telmetra.StarDynasties.Engine.AI
{
    internal interface IActionTreeLogger
    {
        void SelectionReturns(IActionTreeNode node, Dictionary<string, object> context, ExecutionState LastExecutionState);
        void SelectChild(IActionTreeNode node, IActionTreeNode childNode, Dictionary<string, object> context, string analysis, ICalculationNode utility);
        void LogMessage(IActionTreeNode node, Dictionary<string, object> context, string msg, ICalculationNode utility);
    }
}
