/*
 * Text that an editor node offers for display while it is collapsed.
 */
namespace Telmetra.StarDynasties.Engine.Creator.Editor
{
    public interface IEditorPeekableNode
    {
        string ShowIfCollapsed { get; }
    }
}
