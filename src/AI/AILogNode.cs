/*
 * Holds one entry of the AI execution log as a node in a tree of entries. The message is composed
 * once, in the constructor. When both a node and a context are given, the node's name and a
 * colored separator come before the inner message; otherwise only the inner message is used. A
 * non-empty analysis follows in colored parentheses. A node joins its parent's children only
 * through AddChild; passing a parent to the constructor does not register it.
 */
using Telmetra.StarDynasties.Engine.AI.ActionTree;
using Telmetra.StarDynasties.Engine.Text;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Telmetra.StarDynasties.Engine.AI {
    internal class AILogNode {

        public readonly LazyText Message;
        public readonly AILogNode ParentNode;
        public readonly IActionTreeNode ActionTreeNode;
        public readonly ITextTreeNode UtilityTextTree;
        private readonly List<AILogNode> ChildList = new List<AILogNode>();

        public AILogNode(AILogNode parentNode, IActionTreeNode actionTreeNode, Dictionary<string, object> context, LazyText innerMessage, string analysis = null, ITextTreeNode utilityTextTree = null) {
            ParentNode = parentNode;
            ActionTreeNode = actionTreeNode;
            UtilityTextTree = utilityTextTree;
            Message = LazyText.Get();
            if (actionTreeNode == null || context == null) {
                Message.Append(innerMessage);
            } else {
                Message.Append(ActionTreeNode.GetName(context));
                Message.AppendInColor(ActionTreeLogger.LogMsgColor, ": ");
                Message.Append(innerMessage);
            }
            if (!String.IsNullOrEmpty(analysis)) {
                Message.AppendInColor(ActionTreeLogger.LogMsgColor, " (");
                Message.AppendInColor(ActionTreeLogger.LogAnalysisColor, analysis);
                Message.AppendInColor(ActionTreeLogger.LogMsgColor, ")");
            }
        }

        public IEnumerable<AILogNode> Children { get { return ChildList; } }

        public void AddChild(AILogNode child) {
            ChildList.Add(child);
        }
    }
}
