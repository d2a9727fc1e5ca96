/*
 * Editor node whose children are read by index, counted by NumChildren.
 */
namespace Telmetra.StarDynasties.Engine.Creator.Editor
{
    public interface IEditorParentNode : IEditorNode
    {
        int NumChildren { get; }

        IEditorNode GetChild(int index);
    }
}
