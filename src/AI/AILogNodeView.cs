/*
 * Read-only wrapper over an AILogNode; every ChildNodes enumeration creates new wrappers. ToString
 * removes anything between angle brackets, such as markup tags, and appends each child's text
 * depth-first on its own line, without indentation. Equality and hashing follow the wrapped node,
 * so separate wrappers of one node compare equal.
 */
using Telmetra.StarDynasties.Engine.Text;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Telmetra.StarDynasties.Engine.AI {
    public class AILogNodeView {

        private AILogNode Node;

        internal AILogNodeView(AILogNode node) {
            Node = node;
        }

        public LazyText Text { get { return Node.Message; } }

        public IEnumerable<AILogNodeView> ChildNodes { get { return Node.Children.Select(n => new AILogNodeView(n)); } }

        public ITextTreeNode UtilityTextTree { get { return Node.UtilityTextTree; } }

        public override string ToString() {
            StringBuilder builder = new StringBuilder();
            builder.Append(System.Text.RegularExpressions.Regex.Replace(Text.ToString(), "<[^>]*>", String.Empty));
            foreach (AILogNodeView child in ChildNodes) {
                builder.Append(Environment.NewLine);
                builder.Append(child.ToString());
            }
            return builder.ToString();
        }

        public override bool Equals(object obj) {
            AILogNodeView other = obj as AILogNodeView;
            return other != null && this.Node == other.Node;
        }

        public override int GetHashCode() {
            return Node.GetHashCode();
        }
    }
}
