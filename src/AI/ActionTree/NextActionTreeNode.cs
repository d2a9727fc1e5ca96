/*
 * Holds one candidate node for the next step, together with the context it should run under and a
 * display text.
 */
using System;
using System.Collections.Generic;

namespace Telmetra.StarDynasties.Engine.AI.ActionTree
{
    internal class NextActionTreeNode
    {
        public IActionTreeNode Node;
        public Dictionary<string, object> ModifiedContext;
        public string Analysis;

        public NextActionTreeNode(IActionTreeNode node, Dictionary<string, object> modifiedContext = null, string analysis = null)
        {
            Node = node;
            ModifiedContext = modifiedContext;
            // A null analysis becomes an empty string, so readers need no null check.
            Analysis = (analysis == null) ? String.Empty : analysis;
        }
    }
}
