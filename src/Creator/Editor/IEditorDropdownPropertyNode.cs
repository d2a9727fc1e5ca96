/*
 * Editor dropdown node, read as a DropdownState and changed by index.
 */
namespace Telmetra.StarDynasties.Engine.Creator.Editor
{
    public interface IEditorDropdownPropertyNode : IEditorNode
    {
        DropdownState GetState();
        void SetSelectedIndex(int index);
    }
}
