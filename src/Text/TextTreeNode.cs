/*
 * A node of a text tree, holding one LazyText and an ordered list of child nodes added through
 * AddChild; it does not dispose its text.
 */
using System.Collections.Generic;

namespace Telmetra.StarDynasties.Engine.Text
{
    internal class TextTreeNode : ITextTreeNode
    {
        public LazyText Text {
            get;
            private set;
        }

        public TextTreeNode(LazyText text)
        {
            this.Text = text;
        }

        public IEnumerable<ITextTreeNode> ChildNodes { get { return childList; } }
        private List<ITextTreeNode> childList = new List<ITextTreeNode>();

        public void AddChild(ITextTreeNode node)
        {
            this.childList.Add(node);
        }
    }
}
