/*
 * Editor node with a checked state and an enabled flag, both settable.
 */
namespace Telmetra.StarDynasties.Engine.Creator.Editor
{
    public interface IEditorCheckboxNode : IEditorNode
    {
        bool IsChecked { get; set; }
        bool IsEnabled { get; set; }
    }
}
