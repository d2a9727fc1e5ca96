/*
 * Collection node that also reports a maximum number of children.
 */
namespace Telmetra.StarDynasties.Engine.Creator.Editor
{
    public interface IEditorLimitedCollectionNode : IEditorCollectionNode
    {
        int MaxChildren { get; }
    }
}
