/*
 * A StoryNode that the editor treats as a parent, grouping child nodes under one heading.
 */
namespace Telmetra.StarDynasties.Engine.Creator.Story
{
    using Telmetra.StarDynasties.Engine.Creator.Editor;

    internal class StoryParentNode : StoryNode, IEditorParentNode
    {
        public StoryParentNode(string name = null, string helpInfo = null)
            : base(name, helpInfo)
        {
        }
    }
}
