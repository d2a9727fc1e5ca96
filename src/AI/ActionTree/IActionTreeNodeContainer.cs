/*
 * Holds child nodes, adds one at a time, and looks up a child by type, limited to class node
 * types.
 */
using System.Collections.Generic;

namespace Telmetra.StarDynasties.Engine.AI.ActionTree
{
    interface IActionTreeNodeContainer
    {
        IEnumerable<IActionTreeNode> Children { get; }

        void AddChildNode(IActionTreeNode child);

        T Get<T>()
            where T : class, IActionTreeNode;
    }
}
