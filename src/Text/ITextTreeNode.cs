/*
 * Describes a tree of text, where each node carries LazyText and enumerates its child nodes.
 */
using System.Collections.Generic;

namespace Telmetra.StarDynasties.Engine.Text
{
  public interface ITextTreeNode
  {
    LazyText Text { get; }
    IEnumerable<ITextTreeNode> ChildNodes { get; }
  }
}
